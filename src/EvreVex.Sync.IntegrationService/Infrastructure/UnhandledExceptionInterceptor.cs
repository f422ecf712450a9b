using System.Reflection;
using System.Threading.Tasks;
using log4net;
using Microsoft.ServiceBus.Messaging;
using Nimbus;
using Nimbus.Configuration.Settings;
using Nimbus.Interceptors.Inbound;
using Nimbus.MessageContracts;
using Nimbus.PropertyInjection;
using Newtonsoft.Json;
using EvreVex.Sync.Common.Logging;
using EvreVex.Sync.Messages.Interfaces;

namespace EvreVex.Sync.IntegrationService.Infrastructure
{
    /// <summary>
    /// Logs every handler failure as a warning; once the delivery count reaches the configured
    /// maximum it also logs an error and publishes the message's failure event, if it supplies one.
    /// </summary>
    public class UnhandledExceptionInterceptor : InboundInterceptor, IRequireBus
    {
        private static readonly ILog Log = LogManager.GetLogger(MethodBase.GetCurrentMethod().DeclaringType);

        private readonly MaxDeliveryAttemptSetting _maxDeliveryAttempts;

        public UnhandledExceptionInterceptor(MaxDeliveryAttemptSetting maxDeliveryAttempts)
        {
            _maxDeliveryAttempts = maxDeliveryAttempts;
        }

        public IBus Bus { get; set; }

        public override async Task OnCommandHandlerError<TBusCommand>(TBusCommand busCommand, BrokeredMessage brokeredMessage, System.Exception exception)
        {
            Log.Warn(GetUnhandledExceptionMessage(busCommand, brokeredMessage),  exception);
            // DeliveryCount counts the current attempt, so with a maximum of 5 the failure event
            // goes out on the fifth failed delivery.
            if (brokeredMessage.DeliveryCount >= _maxDeliveryAttempts.Value)
            {
                Log.ErrorFormat("Exceeded max delivery attempts: {0}={1}", GetTypeName(busCommand), ToJson(busCommand));

                var commandWithFailure = busCommand as ISupportsFailurePublication;
                // Messages without the interface, or returning a null event, publish nothing; the
                // error log is still written.
                var failureEvent = commandWithFailure?.CreateFailureEvent(exception);
                if (failureEvent != null)
                {
                    Log.Publishing(failureEvent);
                    // Runs inside the error hook, so an exception from Publish propagates out of
                    // this interceptor.
                    await Bus.Publish(failureEvent).ConfigureAwait(false);
                }
            }
        }

        public override async Task OnEventHandlerError<TBusEvent>(TBusEvent busEvent, BrokeredMessage brokeredMessage, System.Exception exception)
        {
            Log.Warn(GetUnhandledExceptionMessage(busEvent, brokeredMessage), exception);
            // Same threshold rule as for commands.
            if (brokeredMessage.DeliveryCount >= _maxDeliveryAttempts.Value)
            {
                Log.ErrorFormat("Exceeded max delivery attempts: {0}={1}", GetTypeName(busEvent), ToJson(busEvent));

                var eventWithFailure = busEvent as ISupportsFailurePublication;
                var failureEvent = eventWithFailure?.CreateFailureEvent(exception);
                if (failureEvent != null)
                {
                    Log.Publishing(failureEvent);
                    await Bus.Publish(failureEvent).ConfigureAwait(false);
                }
            }
        }

        private string GetUnhandledExceptionMessage(object message, BrokeredMessage brokeredMessage)
        {
            return $"Unhandled exception ({brokeredMessage.DeliveryCount}/{_maxDeliveryAttempts}) while handling {GetTypeName(message)}={ToJson(message)}";
        }

        private static string GetTypeName(object obj)
        {
            // Tolerates null so that building the log text cannot itself throw.
            string typeName = "(null)";
            if (obj != null)
            {
                typeName = obj.GetType().Name;
            }
            return typeName;
        }

        private static string ToJson(object obj)
        {
            return JsonConvert.SerializeObject(obj, Formatting.Indented);
        }
    }
}

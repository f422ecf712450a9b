using System.Threading.Tasks;
using Microsoft.ServiceBus.Messaging;
using Nimbus.Interceptors.Inbound;
using Nimbus.PropertyInjection;
using System;
using EvreVex.Sync.Messages.Interfaces;

namespace EvreVex.Sync.IntegrationService.Infrastructure
{
    /// <summary>
    /// This interceptor takes a command on the wire and calculates an absolute expiry date that
    /// ServiceBus can use to ensure that messages do not get held around for too long.
    /// </summary>
    public class PollingExpirationAssigner : InboundInterceptor, IRequireDateTime
    {
        /// <summary>
        /// Injected clock; it is called without a null check, so it must be set before a polling
        /// command arrives.
        /// </summary>
        public Func<DateTimeOffset> UtcNow { get; set; }

        public override Task OnCommandHandlerExecuting<TBusCommand>(TBusCommand busCommand, BrokeredMessage brokeredMessage)
        {
            var pollingMessage = busCommand as ISupportsPollingExpiration;
            if (pollingMessage == null)
            {
                // Commands without polling expiration pass through untouched.
                return Task.Delay(0);
            }

            // Only a missing expiry is filled; one already on the command is kept. Handled at
            // 10:00 with a 5-minute time to live gives 10:05.
            if (!pollingMessage.PollingExpiresOnUtc.HasValue)
            {
                pollingMessage.PollingExpiresOnUtc = UtcNow() + pollingMessage.PollingTimeToLive;
            }

            return Task.Delay(0);
        }
    }
}

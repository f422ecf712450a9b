// Stand-in for the Nimbus message bus (not served by NuGet): global inbound interceptors, run by the bus
// around each handler, and the interceptor that deletes a large message's body once it has been handled.
using System;
using System.Threading.Tasks;
using Microsoft.ServiceBus.Messaging;
using Nimbus.MessageContracts;

namespace Nimbus.Interceptors.Inbound
{
    public abstract class InboundInterceptor
    {
        public virtual Task OnCommandHandlerExecuting<TBusCommand>(TBusCommand busCommand, BrokeredMessage brokeredMessage) where TBusCommand : IBusCommand
        {
            return Task.FromResult(0);
        }

        public virtual Task OnCommandHandlerSuccess<TBusCommand>(TBusCommand busCommand, BrokeredMessage brokeredMessage) where TBusCommand : IBusCommand
        {
            return Task.FromResult(0);
        }

        public virtual Task OnCommandHandlerError<TBusCommand>(TBusCommand busCommand, BrokeredMessage brokeredMessage, Exception exception) where TBusCommand : IBusCommand
        {
            return Task.FromResult(0);
        }

        public virtual Task OnEventHandlerExecuting<TBusEvent>(TBusEvent busEvent, BrokeredMessage brokeredMessage) where TBusEvent : IBusEvent
        {
            return Task.FromResult(0);
        }

        public virtual Task OnEventHandlerSuccess<TBusEvent>(TBusEvent busEvent, BrokeredMessage brokeredMessage) where TBusEvent : IBusEvent
        {
            return Task.FromResult(0);
        }

        public virtual Task OnEventHandlerError<TBusEvent>(TBusEvent busEvent, BrokeredMessage brokeredMessage, Exception exception) where TBusEvent : IBusEvent
        {
            return Task.FromResult(0);
        }
    }
}

namespace Nimbus.Interceptors
{
    using Nimbus.Interceptors.Inbound;

    public class LargeMessageBodyCleanupInterceptor : InboundInterceptor
    {
        public const string BodyIdProperty = "LargeMessageBodyId";

        private readonly ILargeMessageBodyStore _store;

        public LargeMessageBodyCleanupInterceptor(ILargeMessageBodyStore store)
        {
            _store = store;
        }

        public override Task OnCommandHandlerSuccess<TBusCommand>(TBusCommand busCommand, BrokeredMessage brokeredMessage)
        {
            return Delete(brokeredMessage);
        }

        public override Task OnEventHandlerSuccess<TBusEvent>(TBusEvent busEvent, BrokeredMessage brokeredMessage)
        {
            return Delete(brokeredMessage);
        }

        private Task Delete(BrokeredMessage brokeredMessage)
        {
            object bodyId;
            return brokeredMessage.Properties.TryGetValue(BodyIdProperty, out bodyId) ? _store.Delete((string)bodyId) : Task.FromResult(0);
        }
    }
}

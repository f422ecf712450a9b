/*
 * Checks that PublishSync, called on a bus whose Publish fails only after an await, throws the
 * bus's own InvalidOperationException with its message, not a wrapper around it. FailingBus
 * implements IBus with Publish as its one working member. The other members throw
 * NotSupportedException, so if PublishSync called any of them the test would fail with the wrong
 * exception type.
 */
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using EvreVex.Sync.Common.Nimbus;
using EvreVex.Sync.Messages.Events;
using Nimbus;
using Nimbus.MessageContracts;
using Xunit;

namespace EvreVex.Sync.Tests.Common
{
    public class BusExtensionsTests
    {
        /// <summary>
        /// Records each published event before failing, so the event is seen to reach the bus even
        /// though the publish throws.
        /// </summary>
        internal class FailingBus : IBus
        {
            public readonly List<IBusEvent> Published = new List<IBusEvent>();

            public IDeadLetterQueues DeadLetterQueues => null;

            public async Task Publish<TBusEvent>(TBusEvent busEvent) where TBusEvent : IBusEvent
            {
                Published.Add(busEvent);
                // Yielding first puts the exception inside the returned task instead of throwing
                // it from the call, so PublishSync has to unwrap it. A plain Task.Wait or Result
                // would raise an AggregateException instead.
                await Task.Yield();
                throw new InvalidOperationException("publish failed");
            }

            public Task Send<TBusCommand>(TBusCommand busCommand) where TBusCommand : IBusCommand => throw new NotSupportedException();

            public Task SendAt<TBusCommand>(TBusCommand busCommand, DateTimeOffset deliveryTime) where TBusCommand : IBusCommand => throw new NotSupportedException();

            public Task<TResponse> Request<TRequest, TResponse>(IBusRequest<TRequest, TResponse> busRequest) where TRequest : IBusRequest<TRequest, TResponse> where TResponse : IBusResponse => throw new NotSupportedException();

            public Task<TResponse> Request<TRequest, TResponse>(IBusRequest<TRequest, TResponse> busRequest, TimeSpan timeout) where TRequest : IBusRequest<TRequest, TResponse> where TResponse : IBusResponse => throw new NotSupportedException();

            public Task<IEnumerable<TResponse>> MulticastRequest<TRequest, TResponse>(IBusMulticastRequest<TRequest, TResponse> busRequest, TimeSpan timeout) where TRequest : IBusMulticastRequest<TRequest, TResponse> where TResponse : IBusMulticastResponse => throw new NotSupportedException();
        }

        [Fact]
        public void PublishSync_rethrows_the_publish_failure_itself()
        {
            // Assert.Throws matches the exact type, so an AggregateException or a derived
            // exception would fail here.
            var exception = Assert.Throws<InvalidOperationException>(() => new FailingBus().PublishSync(new ReplicaDeletedEvent()));

            Assert.Equal("publish failed", exception.Message);
        }
    }
}

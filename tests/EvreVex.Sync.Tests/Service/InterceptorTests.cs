/*
 * Checks two bus interceptors with fakes. The error interceptor publishes a ReplicaFailedEvent
 * only when the message's delivery count reaches the configured maximum. The polling assigner
 * stamps an expiry from its injected clock only on the first call.
 */
using System;
using System.Threading.Tasks;
using EvreVex.Sync.IntegrationService.Infrastructure;
using EvreVex.Sync.Messages.Commands;
using EvreVex.Sync.Messages.Events;
using EvreVex.Sync.Tests.Common;
using Microsoft.ServiceBus.Messaging;
using Nimbus.Configuration.Settings;
using Xunit;

namespace EvreVex.Sync.Tests.Service
{
    public class InterceptorTests
    {
        [Fact]
        public async Task A_failure_event_is_published_only_at_the_last_delivery_attempt()
        {
            var bus = new BusExtensionsTests.FailingBus();
            var interceptor = new UnhandledExceptionInterceptor(new MaxDeliveryAttemptSetting { Value = 3 }) { Bus = bus };
            var command = new TransferReplicaCommand { StorageId = Guid.NewGuid() };

            // Delivery 2 of a maximum of 3 is not the last attempt, so nothing is published.
            await interceptor.OnCommandHandlerError(command, new BrokeredMessage { DeliveryCount = 2 }, new Exception("failed"));
            Assert.Empty(bus.Published);

            // At delivery 3 the call throws InvalidOperationException, yet the failure event for
            // the command's StorageId has already been recorded on the bus.
            await Assert.ThrowsAsync<InvalidOperationException>(() => interceptor.OnCommandHandlerError(command, new BrokeredMessage { DeliveryCount = 3 }, new Exception("failed")));
            Assert.Equal(command.StorageId, Assert.IsType<ReplicaFailedEvent>(Assert.Single(bus.Published)).StorageId);
        }

        [Fact]
        public async Task The_polling_expiry_is_stamped_once()
        {
            var now = new DateTimeOffset(2026, 1, 2, 3, 4, 5, TimeSpan.Zero);
            var assigner = new PollingExpirationAssigner { UtcNow = () => now };
            var command = new AwaitReplicaCommand();

            await assigner.OnCommandHandlerExecuting(command, new BrokeredMessage());
            now = now.AddHours(1);
            await assigner.OnCommandHandlerExecuting(command, new BrokeredMessage());

            // The expected expiry is one day after the first stamp, so the second call, made an
            // hour later, must leave it unchanged.
            Assert.Equal(new DateTimeOffset(2026, 1, 3, 3, 4, 5, TimeSpan.Zero), command.PollingExpiresOnUtc);
        }
    }
}

/*
 * Checks failure publication for the sync messages. Each message that supports it builds the
 * failure event for its job kind (replica, delta or consolidation) carrying its storage id, its
 * Jwt and the exception text. ToDisplayableString writes one "► " line per exception, walking
 * inner and aggregated exceptions depth first.
 */
using System;
using EvreVex.Sync.Messages;
using EvreVex.Sync.Messages.Commands;
using EvreVex.Sync.Messages.Events;
using EvreVex.Sync.Messages.Interfaces;
using Xunit;

namespace EvreVex.Sync.Tests.Messages
{
    public class FailurePublicationTests
    {
        [Fact]
        public void Each_failing_message_names_its_own_failure_event_with_the_storage_id_error_and_jwt()
        {
            var storageId = Guid.NewGuid();
            // Replica messages map to ReplicaFailedEvent, delta messages to DeltaFailedEvent, and
            // consolidation to ConsolidationFailedEvent.
            var cases = new (ISupportsFailurePublication Message, Type FailureType)[]
            {
                (new CreateReplicaCommand { StorageId = storageId, Jwt = "t" }, typeof(ReplicaFailedEvent)),
                (new AwaitReplicaCommand { StorageId = storageId, Jwt = "t" }, typeof(ReplicaFailedEvent)),
                (new TransferReplicaCommand { StorageId = storageId, Jwt = "t" }, typeof(ReplicaFailedEvent)),
                (new ReplicaTransferredEvent { StorageId = storageId, Jwt = "t" }, typeof(ReplicaFailedEvent)),
                (new CreateDeltaCommand { StorageId = storageId, Jwt = "t" }, typeof(DeltaFailedEvent)),
                (new AwaitDeltaCommand { StorageId = storageId, Jwt = "t" }, typeof(DeltaFailedEvent)),
                (new TransferDeltaCommand { StorageId = storageId, Jwt = "t" }, typeof(DeltaFailedEvent)),
                (new DeltaTransferredEvent { StorageId = storageId, Jwt = "t" }, typeof(DeltaFailedEvent)),
                (new ConsolidateReplicaCommand { StorageId = storageId, Jwt = "t" }, typeof(ConsolidationFailedEvent)),
            };

            foreach (var c in cases)
            {
                // Read through dynamic so one loop can check StorageId, Error and Jwt on all three
                // event types.
                dynamic failure = c.Message.CreateFailureEvent(new InvalidOperationException("job failed"));

                Assert.IsType(c.FailureType, failure);
                Assert.Equal(storageId, (Guid)failure.StorageId);
                // A lone exception with no inner ones gives a single marked line ending in a
                // newline.
                Assert.Equal("► job failed" + Environment.NewLine, (string)failure.Error);
                Assert.Equal("t", (string)failure.Jwt);
            }
        }

        [Fact]
        public void ToDisplayableString_walks_inner_and_aggregated_exceptions()
        {
            var e = new Exception("outer", new AggregateException("all",
                new Exception("first", new Exception("deepest")),
                new Exception("second")));

            var lines = e.ToDisplayableString().Split(new[] { Environment.NewLine }, StringSplitOptions.RemoveEmptyEntries);

            // The aggregate's line lists its inner messages in parentheses; then each inner
            // exception is followed by its own chain, so "deepest" comes before "second".
            Assert.Equal(new[] { "► outer", "► all (first) (second)", "► first", "► deepest", "► second" }, lines);
        }
    }
}

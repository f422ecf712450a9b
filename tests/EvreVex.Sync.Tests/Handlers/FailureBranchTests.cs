/*
 * Drives the polling, transfer and creation handlers into their failure branches and checks which
 * event, or which dead-letter file, each one ends in. Polling cases choose the job status that the
 * fake server reports, or set an expiry in the past. Transfer cases rely on ArcGisServer answering
 * 404 while no ResultFile is set. The dead-letter cases block folders that a handler or the bus
 * needs by putting plain files where those directories would go.
 */
using System;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using Nimbus.MessageContracts;
using EvreVex.Sync.Messages.Commands;
using EvreVex.Sync.Messages.Events;
using Xunit;

namespace EvreVex.Sync.Tests.Handlers
{
    public class FailureBranchTests
    {
        /// <summary>
        /// Both command kinds point at j1.geodatabase, which answers 404 unless a test sets
        /// ResultFile; the delta command reuses storageId as its replica storage id.
        /// </summary>
        private static IBusCommand Transfer(bool delta, Guid storageId)
        {
            var resultUrl = new Uri("http://127.0.0.1:5100/arcgis/rest/directories/arcgisoutput/j1.geodatabase");
            return delta
                ? (IBusCommand)new TransferDeltaCommand { StorageId = storageId, ReplicaStorageId = storageId, JobResultUrl = resultUrl, Jwt = BusHarness.Jwt() }
                : new TransferReplicaCommand { StorageId = storageId, JobResultUrl = resultUrl, Jwt = BusHarness.Jwt() };
        }

        [Theory]
        [InlineData(false, "Failed", typeof(ReplicaFailedEvent), "Create replica job failed")]
        [InlineData(false, null, typeof(ReplicaFailedEvent), "Exceeded timeout")]
        [InlineData(true, "Failed", typeof(DeltaFailedEvent), "Create delta job failed")]
        [InlineData(true, null, typeof(DeltaFailedEvent), "Exceeded timeout")]
        [InlineData(true, "Completed", typeof(EmptyDeltaEvent), null)]
        public async Task Polling_a_job_ends_in_the_event_its_status_or_expiry_calls_for(bool delta, string jobStatus, Type eventType, string error)
        {
            using (var h = new BusHarness())
            {
                var storageId = Guid.NewGuid();
                var jobStatusUri = new Uri(BusHarness.Service + "/jobs/j1");
                // A null status means an expired poll: the expiry is set a minute back, and the
                // status reply then holds an empty status string.
                var expires = jobStatus == null ? DateTimeOffset.UtcNow.AddMinutes(-1) : (DateTimeOffset?)null;
                h.Server.Reply("j1", "{\"replicaName\":\"r1\",\"status\":\"" + jobStatus + "\"}");

                await h.Bus.Send<IBusCommand>(delta
                    ? (IBusCommand)new AwaitDeltaCommand { StorageId = storageId, JobStatusUri = jobStatusUri, PollingExpiresOnUtc = expires, Jwt = BusHarness.Jwt() }
                    : new AwaitReplicaCommand { StorageId = storageId, JobStatusUri = jobStatusUri, PollingExpiresOnUtc = expires, Jwt = BusHarness.Jwt() });
                var evt = await h.Event(eventType);

                Assert.Equal(storageId, (Guid)evt["StorageId"]);
                // A null expected error becomes an empty prefix, which every string starts with,
                // so for the empty-delta case only the event type and storage id are checked.
                Assert.StartsWith(error ?? "", (string)evt["Error"] ?? "");
                // An expired poll must make no HTTP request at all, while a status-driven case
                // must make at least one.
                Assert.Equal(jobStatus == null, !h.Server.Requests.Any());
            }
        }

        [Theory]
        [InlineData(false, typeof(ReplicaFailedEvent), typeof(ReplicaTransferredEvent))]
        [InlineData(true, typeof(DeltaFailedEvent), typeof(DeltaTransferredEvent))]
        public async Task A_transfer_whose_result_answers_an_error_status_ends_in_its_failure_event(bool delta, Type failedType, Type transferredType)
        {
            using (var h = new BusHarness())
            {
                var storageId = Guid.NewGuid();

                await h.Bus.Send(Transfer(delta, storageId));
                var evt = await h.Event(failedType);

                // The 404 comes from downloading the result, and no transferred event may appear
                // anywhere under the bus folder.
                Assert.Contains("404", (string)evt["Error"]);
                Assert.DoesNotContain(Directory.GetFiles(h.BusFolder, "*.json", SearchOption.AllDirectories), f => f.Contains(transferredType.FullName));
            }
        }

        [Theory]
        [InlineData(false, typeof(ReplicaFailedEvent), typeof(TransferReplicaCommand))]
        [InlineData(true, typeof(DeltaFailedEvent), typeof(TransferDeltaCommand))]
        public async Task A_transfer_that_can_make_neither_its_folder_nor_its_failure_event_is_retried_then_dead_lettered(bool delta, Type failedType, Type commandType)
        {
            using (var h = new BusHarness())
            {
                var storageId = Guid.NewGuid();
                // A file with the storage folder's name stops the handler from creating that
                // folder.
                File.WriteAllText(Path.Combine(h.Storage, storageId.ToString("D")), "");
                // A file where the failure event's queue folder would go stops the failure event
                // from being published, so the command itself keeps failing.
                File.WriteAllText(Path.Combine(h.BusFolder, failedType.FullName), "");

                await h.Bus.Send(Transfer(delta, storageId));

                // The wait ends once exactly one dead-lettered file for this command type exists.
                await BusHarness.Until(() => Directory.GetFiles(Path.Combine(h.BusFolder, "deadletter"), "*.json", SearchOption.AllDirectories).SingleOrDefault(f => f.Contains(commandType.FullName)));
            }
        }

        [Fact]
        public async Task A_command_whose_handler_keeps_throwing_is_retried_then_ends_in_its_failure_event()
        {
            using (var h = new BusHarness())
            {
                var replicaStorageId = Guid.NewGuid();
                var deltaStorageId = Guid.NewGuid();
                var replicaId = Guid.NewGuid();
                h.Server.Reply(replicaId.ToString("D"), "{\"replicaID\":\"" + replicaId.ToString("B") + "\",\"syncModel\":\"perReplica\",\"replicaServerGen\":12}");
                // Every createReplica post gets the same error answer, so each retry fails the
                // same way.
                h.Server.Reply("createReplica", "{\"error\":{\"code\":400,\"message\":\"Invalid geometry\",\"details\":[]}}");

                await h.Bus.Send(new CreateReplicaCommand { StorageId = replicaStorageId, FeatureServiceUri = BusHarness.Service, GeometryJson = "{\"x\":1}", Jwt = BusHarness.Jwt() });
                // Without GenInfo, the delta handler is expected to fail before it sends any
                // synchronize request.
                await h.Bus.Send(new CreateDeltaCommand { StorageId = deltaStorageId, FeatureServiceUri = BusHarness.Service, ReplicaId = replicaId, Jwt = BusHarness.Jwt() });
                var replicaFailed = await h.Event<ReplicaFailedEvent>();
                var deltaFailed = await h.Event<DeltaFailedEvent>();

                Assert.Equal(replicaStorageId, replicaFailed.StorageId);
                Assert.Contains("Invalid geometry", replicaFailed.Error);
                // Five posts in all: each delivery of the create command reached the server before
                // the failure event was published.
                Assert.Equal(5, h.Server.Posted("createReplica").Count());
                Assert.Equal(deltaStorageId, deltaFailed.StorageId);
                Assert.Contains("CreateDeltaCommand requires generation info", deltaFailed.Error);
                Assert.Empty(h.Server.Posted("synchronizeReplica"));
                // Both commands still end in the dead-letter folder, even though their failure
                // events were published.
                await BusHarness.Until(() => Directory.GetFiles(Path.Combine(h.BusFolder, "deadletter"), "*.json", SearchOption.AllDirectories).Length == 2 ? "both dead-lettered" : null);
            }
        }
    }
}

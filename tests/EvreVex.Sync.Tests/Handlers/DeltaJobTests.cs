/*
 * Runs delta and consolidation commands through a full BusHarness and checks what they leave
 * behind: the requests sent to the fake server, the events published and the files in storage.
 * Each test seeds the server replies or the stored gzipped geodatabases it needs, then sends one
 * command. It then waits on the bus folders and uses Due to release any delayed follow-up command
 * early.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using SolreTro.Contracts.Replication;
using EvreVex.Sync.Messages.Commands;
using EvreVex.Sync.Messages.Events;
using Xunit;

namespace EvreVex.Sync.Tests.Handlers
{
    public class DeltaJobTests
    {
        [Theory]
        [InlineData("perReplica", "replicaServerGen=7")]
        [InlineData("perLayer", "syncLayers=[{\"id\":0,\"serverGen\":7,")]
        public async Task CreateDelta_syncs_from_the_command_generation_and_ends_in_DeltaCreatedEvent(string syncModel, string generationAsked)
        {
            using (var h = new BusHarness())
            {
                var replicaStorageId = Guid.NewGuid();
                var replicaId = Guid.NewGuid();
                // The downloaded result is a delta to generation 9, which should become both the
                // event's generation and the stored file name.
                h.Server.ResultFile = h.Delta(9);
                // Registered under the replica id in its plain "D" form, because the server
                // matches a request by the last segment of its path.
                h.Server.Reply(replicaId.ToString("D"), "{\"replicaID\":\"" + replicaId.ToString("B") + "\",\"syncModel\":\"" + syncModel +
                    "\",\"replicaServerGen\":12,\"layerServerGens\":[{\"id\":0,\"serverGen\":12}]}");

                await h.Bus.Send(new CreateDeltaCommand
                {
                    StorageId = Guid.NewGuid(),
                    ReplicaStorageId = replicaStorageId,
                    FeatureServiceUri = BusHarness.Service,
                    ReplicaId = replicaId,
                    GenInfo = new SyncGenerationInfo { ServerGen = 7, Layers = new[] { new SyncLayerGenerationInfo { LayerID = 0, Name = "Hydrants", ServerGen = 7 } } },
                    Jwt = BusHarness.Jwt()
                });
                // The handler schedules the job poll 30 s ahead; Due checks that delay and
                // releases the poll at once, and j1 then answers Completed with the result URL.
                await h.Due<AwaitDeltaCommand>(TimeSpan.FromSeconds(30));
                var created = await h.Event<DeltaCreatedEvent>();

                // Single also requires exactly one synchronize call; the recorded body is
                // URL-decoded, so the braces in the replica id match literally.
                var sync = h.Server.Posted("synchronizeReplica").Single();
                Assert.Contains(generationAsked, sync);
                Assert.Contains($"replicaID={replicaId:B}", sync);
                Assert.Equal(9, created.GenInfo.ServerGen);
                Assert.Equal(9, created.GenInfo.Layers.Single().ServerGen);
                Assert.Equal(h.Server.ResultFile.Length, created.Size);
                Assert.Equal(new Uri($"{BusHarness.Website}api/replicas/{replicaStorageId:D}/deltas/9"), created.ContentLocation);
                // The delta folder is expected to hold only the gzipped delta, named after its
                // generation.
                Assert.Equal(new[] { "9.geodatabase.gz" }, Directory.GetFiles(Path.GetDirectoryName(h.StorageHelper.BuildFullDeltaPath(replicaStorageId, 9))).Select(Path.GetFileName));
            }
        }

        [Fact]
        public async Task ConsolidateReplica_applies_the_deltas_redirects_to_the_new_generation_and_deletes_the_old_file()
        {
            using (var h = new BusHarness())
            {
                var storageId = Guid.NewGuid();
                var oldReplica = h.StorageHelper.BuildFullZippedReplicaPath(storageId, 7);
                // A replica at generation 7 plus one stored delta at 9, so consolidation should
                // bring the replica to generation 9.
                BusHarness.StoreZipped(oldReplica, h.Replica(Guid.NewGuid(), 7));
                BusHarness.StoreZipped(h.StorageHelper.BuildFullZippedDeltaPath(storageId, 9), h.Delta(9));

                await h.Bus.Send(new ConsolidateReplicaCommand { StorageId = storageId, GenerationId = 7, DeltaGenIdList = new List<long> { 9 }, Jwt = BusHarness.Jwt() });
                var completed = await h.Event<ConsolidationCompletedEvent>();
                // Deleting the old file is scheduled 3 s ahead; Handled then waits until the
                // command's queue folder is empty, so the delete has run before the file checks.
                var deleteOld = await h.Due<DeleteFileCommand>(TimeSpan.FromSeconds(3));
                await h.Handled<DeleteFileCommand>();

                Assert.Equal(9, completed.GenerationInfo.ServerGen);
                Assert.Equal(new Uri($"{BusHarness.Website}api/replicas/{storageId:D}/9"), completed.ContentLocation);
                Assert.True(completed.ReplicaSize > 0);
                Assert.Equal(9, h.StorageHelper.GetReplicaRedirect(h.StorageHelper.BuildReplicaDirectoryPath(storageId)).LatestReplicaGenId);
                Assert.Equal(oldReplica, deleteOld.FileLocation);
                Assert.False(File.Exists(oldReplica));
                // Ordinal order puts "9.geodatabase.gz" before "redirect.json"; any old or
                // uncompressed file left in the folder would break this equality.
                Assert.Equal(new[] { "9.geodatabase.gz", "redirect.json" },
                    Directory.GetFiles(h.StorageHelper.BuildReplicaDirectoryPath(storageId)).Select(Path.GetFileName).OrderBy(n => n, StringComparer.Ordinal));
            }
        }

        [Fact]
        public async Task ConsolidateReplica_with_a_missing_delta_ends_in_ConsolidationFailedEvent_and_leaves_no_uncompressed_file()
        {
            using (var h = new BusHarness())
            {
                var storageId = Guid.NewGuid();
                var replica = h.StorageHelper.BuildFullZippedReplicaPath(storageId, 7);
                BusHarness.StoreZipped(replica, h.Replica(Guid.NewGuid(), 7));
                BusHarness.StoreZipped(h.StorageHelper.BuildFullZippedDeltaPath(storageId, 9), h.Delta(9));

                // Delta 11 is listed but never stored, so consolidation has to fail after it finds
                // delta 9.
                await h.Bus.Send(new ConsolidateReplicaCommand { StorageId = storageId, GenerationId = 7, DeltaGenIdList = new List<long> { 9, 11 }, Jwt = BusHarness.Jwt() });
                var failed = await h.Event<ConsolidationFailedEvent>();

                Assert.Equal(storageId, failed.StorageId);
                Assert.Contains("11.geodatabase.gz not found", failed.Error);
                Assert.True(File.Exists(replica));
                // No uncompressed .geodatabase may remain anywhere under the replica directory
                // after the failure, while the stored replica at 7 must still exist.
                Assert.Empty(Directory.GetFiles(h.StorageHelper.BuildReplicaDirectoryPath(storageId), "*.geodatabase", SearchOption.AllDirectories));
            }
        }

        [Fact]
        public async Task DeleteFile_past_its_polling_expiry_leaves_the_file()
        {
            using (var h = new BusHarness())
            {
                var file = Path.Combine(h.Storage, "old.geodatabase.gz");
                File.WriteAllText(file, "old");

                // The expiry lies one minute in the past, and the command is expected to be
                // dropped without touching the file.
                await h.Bus.Send(new DeleteFileCommand { FileLocation = file, PollingExpiresOnUtc = DateTimeOffset.UtcNow.AddMinutes(-1), Jwt = BusHarness.Jwt() });
                await h.Handled<DeleteFileCommand>();

                Assert.True(File.Exists(file));
            }
        }
    }
}

/*
 * Drives the replica job through a harness's message bus against a scripted feature service.
 * Creating a replica polls the job until it completes, stores the result as a zipped file under
 * the storage folder and publishes ReplicaCreatedEvent. Deleting one removes that folder, posts an
 * unregister request and publishes ReplicaDeletedEvent. Each test awaits the scheduled or
 * published messages in order, then checks the event and the requests the service recorded.
 */
using System;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using SolreTro.Contracts.Replication;
using EvreVex.Sync.Messages.Commands;
using EvreVex.Sync.Messages.Events;
using Xunit;

namespace EvreVex.Sync.Tests.Handlers
{
    public class ReplicaJobTests
    {
        /// <summary>
        /// Runs once with a refresh token and once without, to cover both ways the service calls
        /// are authorized.
        /// </summary>
        [Theory]
        [InlineData("rt-1")]
        [InlineData(null)]
        public async Task CreateReplica_ends_in_ReplicaCreatedEvent_with_the_stored_replica(string refreshToken)
        {
            using (var h = new BusHarness())
            {
                var storageId = Guid.NewGuid();
                var replicaId = Guid.NewGuid();
                // The bytes the service hands back as the finished replica; their length is later
                // compared with the event's Size.
                h.Server.ResultFile = h.Replica(replicaId, 7);
                // The job status is scripted to answer Pending and then the harness's completed
                // answer, which is why two polls are awaited below.
                h.Server.Reply("j1", "{\"status\":\"Pending\"}", BusHarness.ArcGisServer.Completed);

                await h.Bus.Send(new CreateReplicaCommand
                {
                    StorageId = storageId,
                    FeatureServiceUri = BusHarness.Service,
                    GeometryJson = "{\"xmin\":-9760000,\"ymin\":5130000,\"xmax\":-9750000,\"ymax\":5140000,\"spatialReference\":{\"wkid\":102100}}",
                    Jwt = BusHarness.Jwt(refreshToken)
                });
                // The polls are taken in order: the first is scheduled 30 seconds ahead, the retry
                // one minute ahead.
                var firstPoll = await h.Due<AwaitReplicaCommand>(TimeSpan.FromSeconds(30));
                var secondPoll = await h.Due<AwaitReplicaCommand>(TimeSpan.FromMinutes(1));
                var created = await h.Event<ReplicaCreatedEvent>();

                Assert.Equal(new Uri(BusHarness.Service + "/jobs/j1"), firstPoll.JobStatusUri);
                // Only the retry carries an expiry; it must fall between 23 and 24 hours from now.
                Assert.Null(firstPoll.PollingExpiresOnUtc);
                Assert.InRange(secondPoll.PollingExpiresOnUtc.Value - DateTimeOffset.UtcNow, TimeSpan.FromHours(23), TimeSpan.FromHours(24));
                Assert.Contains("dataFormat=sqlite", h.Server.Posted("createReplica").Single());
                Assert.Equal(storageId, created.StorageId);
                Assert.Equal(replicaId, created.ReplicaId);
                Assert.Equal(7, created.GenInfo.ServerGen);
                Assert.Equal(h.Server.ResultFile.Length, created.Size);
                // The location joins the website base, the storage id in "D" form and the server
                // generation, 7 here.
                Assert.Equal(new Uri($"{BusHarness.Website}api/replicas/{storageId:D}/7"), created.ContentLocation);
                // Exactly one file remains in the replica directory, named after generation 7.
                Assert.Equal(new[] { "7.geodatabase.gz" }, Directory.GetFiles(h.StorageHelper.BuildReplicaDirectoryPath(storageId)).Select(Path.GetFileName));

                // ArcGIS calls carry the portal token got for the user's refresh token, or none
                var arcGisCalls = h.Server.Requests.Where(r => r.Key != "token" && r.Key != "j1.geodatabase").Select(r => r.Value).ToList();
                // Four service calls remain once the token request and the download of the result
                // file are left out.
                Assert.Equal(4, arcGisCalls.Count);
                Assert.All(arcGisCalls, body => Assert.Equal(refreshToken != null, body.Contains("token=portal-token")));
                Assert.Equal(refreshToken != null, h.Server.Posted("token").Any());
                // With no refresh token, Posted("token") is empty, so this check passes without
                // running.
                Assert.All(h.Server.Posted("token"), body => Assert.Contains("refresh_token=rt-1", body));
            }
        }

        /// <summary>
        /// One success answer and one error answer to the unregister call; both must still end in
        /// ReplicaDeletedEvent.
        /// </summary>
        [Theory]
        [InlineData("{\"success\":true}")]
        [InlineData("{\"error\":{\"code\":400,\"message\":\"Replica not found\",\"details\":[]}}")]
        public async Task DeleteReplica_deletes_the_folder_unregisters_and_ends_in_ReplicaDeletedEvent(string unregisterAnswer)
        {
            using (var h = new BusHarness())
            {
                var storageId = Guid.NewGuid();
                var replicaId = Guid.NewGuid();
                // Stores a zipped replica for generation 7 so there is a folder to delete.
                BusHarness.StoreZipped(h.StorageHelper.BuildFullZippedReplicaPath(storageId, 7), h.Replica(replicaId, 7));
                h.Server.Reply("unregisterReplica", unregisterAnswer);

                await h.Bus.Send(new DeleteReplicaCommand
                {
                    StorageId = storageId,
                    ReplicaId = replicaId,
                    GenInfo = new SyncGenerationInfo { ServerGen = 7 },
                    FeatureServiceUri = BusHarness.Service,
                    Jwt = BusHarness.Jwt()
                });
                var deleted = await h.Event<ReplicaDeletedEvent>();

                Assert.Equal(storageId, deleted.StorageId);
                // The whole replica directory is gone, not only the file inside it.
                Assert.False(Directory.Exists(h.StorageHelper.BuildReplicaDirectoryPath(storageId)));
                // The replica id is posted in "B" form, wrapped in braces.
                Assert.Contains($"replicaID={replicaId:B}", h.Server.Posted("unregisterReplica").Single());
            }
        }
    }
}

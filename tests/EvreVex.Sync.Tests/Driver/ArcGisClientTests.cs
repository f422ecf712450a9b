/*
 * Runs ArcGisClient's feature-service calls against ArcGisServer, an HttpMessageHandler that
 * answers from a function of the request URI. No request leaves the process, and each request's
 * URI and body are kept in Posted for the assertions. Tests cover job status mapping, result URLs,
 * the portal refresh-token exchange and token reuse, replica and service info parsing, and ArcGIS
 * error bodies becoming ArcGisException. Tenant supplies the client id and portal address the
 * authenticator uses.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net;
using System.Net.Http;
using System.Threading;
using System.Threading.Tasks;
using PelsaVik.Services.Common.ResourceObjects;
using PelsaVik.Services.Common.Security;
using SolreTro.Driver;
using SolreTro.Driver.Authentication;
using SolreTro.Driver.ResourceObjects;
using SolreTro.Driver.ResourceObjects.Replication;
using Xunit;

namespace EvreVex.Sync.Tests.Driver
{
    public class ArcGisClientTests
    {
        /// <summary>
        /// These addresses name the local stub server's port, but ArcGisServer answers every
        /// request, so nothing is sent there.
        /// </summary>
        static readonly Uri Service = new Uri("http://127.0.0.1:5100/arcgis/rest/services/Water/FeatureServer");
        static readonly Uri JobStatus = new Uri("http://127.0.0.1:5100/arcgis/rest/services/Water/FeatureServer/jobs/j1");

        /// <summary>Answers each request with the JSON the test gives for it and keeps what was posted.</summary>
        class ArcGisServer : HttpMessageHandler
        {
            readonly Func<Uri, string> _answer;
            public readonly List<KeyValuePair<Uri, string>> Posted = new List<KeyValuePair<Uri, string>>();

            public ArcGisServer(Func<Uri, string> answer)
            {
                _answer = answer;
            }

            /// <summary>
            /// Records the URI and body before answering. Every answer is HTTP 200, so any failure
            /// the client reports comes from the JSON itself.
            /// </summary>
            protected override async Task<HttpResponseMessage> SendAsync(HttpRequestMessage request, CancellationToken cancellationToken)
            {
                Posted.Add(new KeyValuePair<Uri, string>(request.RequestUri, await request.Content.ReadAsStringAsync()));
                return new HttpResponseMessage(HttpStatusCode.OK) { Content = new StringContent(_answer(request.RequestUri)) };
            }
        }

        /// <summary>
        /// Gives the authenticator its client id, arcfm, from the app named ArcFM Services, and the
        /// portal address; the token request is expected at that address plus oauth2/token.
        /// </summary>
        class Tenant : ITenantInfo
        {
            public string TenantId => "evrevex";
            public string Auth0Domain => "http://127.0.0.1:5100/auth0/";
            public IEnumerable<Auth0AppInfoResource> Auth0Apps => new[] { new Auth0AppInfoResource { Name = "ArcFM Services", ClientId = "arcfm" } };
            public IEnumerable<ServiceResource> Services => new[] { new ServiceResource { Name = "Portal", Url = new Uri("http://127.0.0.1:5100/portal/sharing/rest/") } };
        }

        [Theory]
        [InlineData("Pending", ReplicaSyncStatus.GeodatabasePreparing)]
        [InlineData("InProgress", ReplicaSyncStatus.GeodatabaseProcessing)]
        [InlineData("ExportingData", ReplicaSyncStatus.GeodatabaseProcessing)]
        [InlineData("Completed", ReplicaSyncStatus.Complete)]
        [InlineData("CompletedWithErrors", ReplicaSyncStatus.CompletedWithErrors)]
        [InlineData("Failed", ReplicaSyncStatus.Failed)]
        public async Task CheckJobStatus_maps_ArcGIS_status_words(string word, ReplicaSyncStatus status)
        {
            // The answer ignores the URI, and r => { } adds no request options. Both InProgress
            // and ExportingData map to GeodatabaseProcessing.
            var client = new ArcGisClient(new HttpClient(new ArcGisServer(u => "{\"replicaName\":\"r1\",\"status\":\"" + word + "\"}")));

            var job = await client.FeatureService.CheckJobStatusAsync(JobStatus, r => { });

            Assert.Equal(status, job.Status);
            Assert.Equal("r1", job.ReplicaName);
        }

        [Theory]
        [InlineData(",\"resultUrl\":\"http://127.0.0.1:5100/arcgis/rest/directories/arcgisoutput/j1.geodatabase\"", true)]
        [InlineData(",\"resultUrl\":\"\"", false)]
        [InlineData("", false)]
        public async Task CheckJobStatus_gives_the_result_url_only_when_there_is_one(string resultUrl, bool hasResult)
        {
            // A resultUrl that is empty is treated like one that is missing: both leave ResultUrl
            // null.
            var client = new ArcGisClient(new HttpClient(new ArcGisServer(u => "{\"status\":\"Completed\"" + resultUrl + "}")));

            var job = await client.FeatureService.CheckJobStatusAsync(JobStatus, r => { });

            Assert.Equal(hasResult, job.ResultUrl != null);
        }

        [Fact]
        public async Task The_portal_authenticator_exchanges_the_refresh_token_once_and_sends_the_token_with_each_request()
        {
            // The token endpoint answers with an access token valid for 1800 seconds; every other
            // URI gets a job answer carrying a statusUrl.
            var server = new ArcGisServer(u => u.AbsolutePath.EndsWith("oauth2/token") ? "{\"access_token\":\"at-1\",\"expires_in\":1800}" : "{\"statusUrl\":\"http://x/jobs/j2\"}");
            var client = new ArcGisClient(new HttpClient(server));
            var authenticator = new EsriPortalAuthenticator(client, new Tenant(), "rt-1");

            // Both synchronizations share one authenticator. The first triggers the refresh-token
            // exchange, and the second reuses the access token it got, so only one token request
            // is posted.
            await client.FeatureService.SynchronizeReplicaAsync(Service, r => r.UseAuthenticator(authenticator));
            var job = await client.FeatureService.SynchronizeReplicaAsync(Service, r => r.UseAuthenticator(authenticator));

            Assert.True(authenticator.HasRefreshToken);
            Assert.False(new EsriPortalAuthenticator(client, new Tenant(), null).HasRefreshToken);
            Assert.Equal(new Uri("http://x/jobs/j2"), job.JobStatusUrl);
            // The posted order is the token request, then both synchronizeReplica calls, so the
            // exchange happens before the first call and is not repeated.
            Assert.Equal(new[] { "http://127.0.0.1:5100/portal/sharing/rest/oauth2/token", Service + "/synchronizeReplica", Service + "/synchronizeReplica" },
                server.Posted.Select(p => p.Key.ToString()));
            // The exchange is a refresh_token grant posting the tenant's client id and the refresh
            // token given to the constructor.
            Assert.Contains("grant_type=refresh_token", server.Posted[0].Value);
            Assert.Contains("client_id=arcfm", server.Posted[0].Value);
            Assert.Contains("refresh_token=rt-1", server.Posted[0].Value);
            // The access token is appended to the synchronizeReplica body as its last form field,
            // token=at-1.
            Assert.EndsWith("&token=at-1", server.Posted[2].Value);
        }

        /// <summary>
        /// perReplica maps to SyncModel.None and perLayer to SyncModel.PerLayer.
        /// </summary>
        [Theory]
        [InlineData("perReplica", SyncModel.None)]
        [InlineData("perLayer", SyncModel.PerLayer)]
        public async Task GetReplicaInfo_reads_the_sync_model_and_generations(string syncModel, SyncModel expected)
        {
            // The answer gives the replica id upper-case in braces while the request uses it
            // lower-case without them; parsing makes both the same Guid.
            var server = new ArcGisServer(u => "{\"replicaID\":\"{8D3C7D1E-5D0B-4A63-9F0E-2B1F6A0C9E41}\",\"syncModel\":\"" + syncModel +
                "\",\"replicaServerGen\":9,\"layerServerGens\":[{\"id\":1,\"serverGen\":8}]}");
            var client = new ArcGisClient(new HttpClient(server));

            var info = await client.FeatureService.GetReplicaInfoAsync(Service, Guid.Parse("8d3c7d1e-5d0b-4a63-9f0e-2b1f6a0c9e41"), r => { });

            // The replica is fetched from replicas/{id} under the service, with the id written
            // lower-case and without braces.
            Assert.Equal(Service + "/replicas/8d3c7d1e-5d0b-4a63-9f0e-2b1f6a0c9e41", server.Posted[0].Key.ToString());
            Assert.Equal(expected, info.SyncModel);
            Assert.Equal(Guid.Parse("8d3c7d1e-5d0b-4a63-9f0e-2b1f6a0c9e41"), info.ReplicaId);
            Assert.Equal(9, info.ReplicaServerGen);
            Assert.Equal(8, info.LayerServerGenerations.Single(l => l.LayerId == 1).ServerGen);
        }

        [Fact]
        public async Task GetServiceInfo_reads_the_capabilities_list()
        {
            var client = new ArcGisClient(new HttpClient(new ArcGisServer(u =>
                "{\"capabilities\":\"Create,Query,Editing,Sync\",\"syncCapabilities\":{\"supportsPerReplicaSync\":true},\"layers\":[{\"id\":0}]}")));

            // Capabilities arrive as one comma-separated string and come back as a list of
            // FeatureServiceCapability values.
            var info = await client.FeatureService.GetServiceInfoAsync(Service, r => { });

            Assert.Contains(FeatureServiceCapability.Editing, info.Capabilities);
            Assert.True(info.SyncCapabilities.SupportsPerReplicaSync);
        }

        [Fact]
        public async Task An_ArcGIS_error_answer_raises_ArcGisException()
        {
            // The error arrives in a 200 response, so the client raises ArcGisException from the
            // error object in the body; its code and message are carried on Error.
            var client = new ArcGisClient(new HttpClient(new ArcGisServer(u =>
                "{\"error\":{\"code\":400,\"message\":\"Replica not found\",\"details\":[]}}")));

            var ex = await Assert.ThrowsAsync<ArcGisException>(() => client.FeatureService.UnregisterReplicaAsync(Service, r => r.ReplicaId(Guid.NewGuid())));

            Assert.Equal(400, ex.Error.Code);
            Assert.Equal("Replica not found", ex.Error.Message);
        }
    }
}

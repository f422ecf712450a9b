using System;
using System.Threading.Tasks;
using Newtonsoft.Json.Linq;
using SolreTro.Contracts.Replication;
using SolreTro.Driver.ResourceObjects;
using SolreTro.Driver.ResourceObjects.Replication;

namespace SolreTro.Driver.FeatureService
{
    /// <summary>
    /// The operations of an ArcGIS feature service (<c>.../FeatureServer</c>) used to create and sync replicas.
    /// </summary>
    public class FeatureServiceClient
    {
        private readonly ArcGisClient _client;

        /// <summary>
        /// Created only by ArcGisClient.
        /// </summary>
        internal FeatureServiceClient(ArcGisClient client)
        {
            _client = client;
        }

        /// <summary>
        /// Gets the service's description.
        /// </summary>
        public async Task<FeatureServiceInfo> GetServiceInfoAsync(Uri featureServiceUri, Action<Request> configure)
        {
            // Posts to the service URL itself with only f=json, unless configure adds more.
            return (await SendAsync(featureServiceUri, new Request(), configure).ConfigureAwait(false)).ToObject<FeatureServiceInfo>();
        }

        /// <summary>
        /// Starts a createReplica job.
        /// </summary>
        public async Task<JobResponse> CreateReplicaJobAsync(Uri featureServiceUri, Action<CreateReplicaRequest> configure)
        {
            // "…/FeatureServer/" and "…/FeatureServer" both give "…/FeatureServer/createReplica".
            var uri = Resource(featureServiceUri, "createReplica");
            return (await SendAsync(uri, new CreateReplicaRequest(), configure).ConfigureAwait(false)).ToObject<JobResponse>();
        }

        /// <summary>
        /// Gets the status of a createReplica or synchronizeReplica job from its status URL.
        /// </summary>
        public async Task<ReplicaJobStatus> CheckJobStatusAsync(Uri jobStatusUri, Action<Request> configure)
        {
            // The status URL is used as given, not joined to a service URL.
            return (await SendAsync(jobStatusUri, new Request(), configure).ConfigureAwait(false)).ToObject<ReplicaJobStatus>();
        }

        /// <summary>
        /// Gets what the service holds about a replica.
        /// </summary>
        public async Task<ReplicaInfo> GetReplicaInfoAsync(Uri featureServiceUri, Guid replicaId, Action<Request> configure)
        {
            // The "D" format gives the 36-character hyphenated form.
            var uri = Resource(featureServiceUri, $"replicas/{replicaId:D}");
            return (await SendAsync(uri, new Request(), configure).ConfigureAwait(false)).ToObject<ReplicaInfo>();
        }

        /// <summary>
        /// Starts a synchronizeReplica job.
        /// </summary>
        public async Task<JobResponse> SynchronizeReplicaAsync(Uri featureServiceUri, Action<SynchronizeReplicaRequest> configure)
        {
            var uri = Resource(featureServiceUri, "synchronizeReplica");
            return (await SendAsync(uri, new SynchronizeReplicaRequest(), configure).ConfigureAwait(false)).ToObject<JobResponse>();
        }

        /// <summary>
        /// Unregisters a replica from the service.
        /// </summary>
        public async Task<UnregisterResponse> UnregisterReplicaAsync(Uri featureServiceUri, Action<UnregisterReplicaRequest> configure)
        {
            var uri = Resource(featureServiceUri, "unregisterReplica");
            return (await SendAsync(uri, new UnregisterReplicaRequest(), configure).ConfigureAwait(false)).ToObject<UnregisterResponse>();
        }

        private Task<JToken> SendAsync<TRequest>(Uri uri, TRequest request, Action<TRequest> configure) where TRequest : Request
        {
            // configure must not be null. It runs before sending and is where the caller sets the
            // authenticator and parameters.
            configure(request);
            return request.SendAsync(_client, uri);
        }

        private static Uri Resource(Uri featureServiceUri, string path)
        {
            // Any trailing slash is trimmed so the path is joined with exactly one slash.
            return new Uri($"{featureServiceUri.ToString().TrimEnd('/')}/{path}");
        }
    }
}

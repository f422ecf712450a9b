/*
 * Deserialized by FeatureServiceClient.GetReplicaInfoAsync from the service's replicas/{id}
 * answer.
 */
using System;
using Newtonsoft.Json;
using Newtonsoft.Json.Converters;

namespace SolreTro.Driver.ResourceObjects.Replication
{
    /// <summary>
    /// The information a feature service holds about one of its replicas.
    /// </summary>
    public class ReplicaInfo
    {
        [JsonProperty("replicaID")]
        public Guid ReplicaId { get; set; }

        /// <summary>
        /// Read by EnumMember name, so "perReplica" becomes None and "perLayer" becomes PerLayer.
        /// </summary>
        [JsonProperty("syncModel")]
        [JsonConverter(typeof(StringEnumConverter))]
        public SyncModel SyncModel { get; set; }

        [JsonProperty("replicaServerGen")]
        public long ReplicaServerGen { get; set; }

        [JsonProperty("layerServerGens", NullValueHandling = NullValueHandling.Ignore)]
        public LayerServerGeneration[] LayerServerGenerations { get; set; }
    }
}

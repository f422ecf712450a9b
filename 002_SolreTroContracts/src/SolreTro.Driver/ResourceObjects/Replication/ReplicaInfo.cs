using System;
using Newtonsoft.Json;

namespace SolreTro.Driver.ResourceObjects.Replication
{
    /// <summary>
    /// The information a feature service holds about one of its replicas.
    /// </summary>
    public class ReplicaInfo
    {
        [JsonProperty("replicaServerGen")]
        public long ReplicaServerGen { get; set; }

        [JsonProperty("layerServerGens", NullValueHandling = NullValueHandling.Ignore)]
        public LayerServerGeneration[] LayerServerGenerations { get; set; }
    }
}

using Newtonsoft.Json;

namespace SolreTro.Driver.ResourceObjects.Replication
{
    /// <summary>
    /// The server generation of one layer of a replica.
    /// </summary>
    public class LayerServerGeneration
    {
        /// <summary>
        /// Only id and serverGen go on the wire. SyncDirection is ignored by Json.NET, so it is
        /// neither written nor read.
        /// </summary>
        [JsonProperty("id")]
        public long LayerId { get; set; }

        [JsonProperty("serverGen")]
        public long ServerGen { get; set; }

        /// <summary>
        /// The direction to sync this layer in; unset, the request's direction.
        /// </summary>
        [JsonIgnore]
        public ReplicaSyncDirection? SyncDirection { get; set; }
    }
}

using System.Diagnostics;
using Newtonsoft.Json;
using Newtonsoft.Json.Converters;

namespace SolreTro.Contracts.Replication
{
    // NOTE: This class is used directly in Gdb_ReplicaDescriptors deserialization/serialization, changing the property names will break serialization!
    [DebuggerDisplay("LayerID={LayerID}, ServerGen={ServerGen}")]
    public class EsriLayerServerGeneration
    {
        /// <summary>
        /// The JSON names "id" and "serverGen" are fixed by the wire format.
        /// </summary>
        [JsonProperty("id")]
        public long LayerID { get; set; }

        [JsonProperty("serverGen")]
        public long ServerGen { get; set; }

        /// <summary>
        /// Written as the EnumMember value, for example "bidirectional".
        /// </summary>
        [JsonProperty("syncDirection")]
        [JsonConverter(typeof (StringEnumConverter))]
        public EsriSyncDirection SyncDirection { get; set; }
    }
}

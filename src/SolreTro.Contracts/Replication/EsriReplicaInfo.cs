/*
 * Replica description bound to the service's JSON keys. creationDate and lastSyncDate arrive as
 * millisecond counts and pass through UnixTimestampMillisConverter into DateTimeOffset. syncModel
 * is read from its EnumMember string. ReplicaServerGen is a single value for the replica, while
 * layerServerGens holds per-layer generations and is left out when written if null. Geometry stays
 * an untyped JObject.
 */
using System;
using Newtonsoft.Json;
using Newtonsoft.Json.Converters;
using Newtonsoft.Json.Linq;
using SolreTro.Contracts.Converters;
using SolreTro.Contracts.Spatial;

namespace SolreTro.Contracts.Replication
{
    /// <summary>
    /// Represents a replica information schema for the ArcGIS Query operation.
    /// </summary>
    /// <see cref="http://resources.arcgis.com/en/help/arcgis-rest-api/#/Query_Feature_Service_Layer/02r3000001t1000000/"/>
    public class EsriReplicaInfo
    {
        [JsonProperty("replicaId")]
        public Guid ReplicaId { get; set; }

        [JsonProperty("replicaName")]
        public string ReplicaName { get; set; }

        [JsonProperty("replicaOwner")]
        public string ReplicaOwner { get; set; }

        [JsonProperty("syncModel")]
        [JsonConverter(typeof (StringEnumConverter))]
        public EsriSyncModel SyncModel { get; set; }
        
        [JsonProperty("replicaServerGen")]
        public long ReplicaServerGen { get; set; }

        [JsonProperty("layerServerGens", NullValueHandling = NullValueHandling.Ignore)]
        public EsriLayerServerGeneration[] LayerServerGenerations { get; set; }

        /// <summary>
        /// This property is not nullable, so a JSON null here makes the converter throw, while 0
        /// yields the epoch.
        /// </summary>
        [JsonProperty("creationDate")]
        [JsonConverter(typeof (UnixTimestampMillisConverter))]
        public DateTimeOffset CreationDate { get; set; }

        [JsonProperty("lastSyncDate")]
        [JsonConverter(typeof (UnixTimestampMillisConverter))]
        public DateTimeOffset LastSyncDate { get; set; }

        [JsonProperty("returnAttachments")]
        public bool ReturnAttachments { get; set; }

        [JsonProperty("spatialReference")]
        public EsriSpatialReference SpatialReference { get; set; }

        [JsonProperty("geometry")]
        public JObject Geometry { get; set; }

        [JsonProperty("layers")]
        public EsriReplicaLayerInfo[] Layers { get; set; }
    }
}

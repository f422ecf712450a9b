using Newtonsoft.Json;
using Newtonsoft.Json.Converters;

namespace SolreTro.Contracts.Replication
{
    /// <see cref="http://resources.arcgis.com/en/help/arcgis-rest-api/#/Query_Feature_Service_Layer/02r3000001t1000000/"/>
    public class EsriReplicaLayerInfo
    {
        /// <summary>
        /// Layer ID in the service.
        /// </summary>
        [JsonProperty("id")]
        public int LayerId { get; set; }

        /// <summary>
        /// A String indicating whether to apply filters defined by the layerQueries parameter.
        /// </summary>
        [JsonProperty("queryOption")]
        [JsonConverter(typeof (StringEnumConverter))]
        public EsriQueryOption QueryOption { get; set; }

        /// <summary>
        /// Set to true if extent of the replica should be used to filter the features.
        /// </summary>
        [JsonProperty("useGeometry")]
        public bool UseGeometry { get; set; }

        /// <summary>
        /// Indicates whether to include related feature classes in the replica.
        /// </summary>
        [JsonProperty("includeRelated")]
        public bool IncludeRelated { get; set; }

        /// <summary>
        /// An SQL 92 clause to filter features in the layer.
        /// </summary>
        [JsonProperty("where")]
        public string Where { get; set; }
    }
}

/*
 * Parameters for unregistering a replica: the response format, set to JSON by the constructor, and
 * replicaID, which GetRequestParameters sends in braced Guid form.
 */
using System;
using Newtonsoft.Json;
using Newtonsoft.Json.Converters;

namespace SolreTro.Contracts.Replication
{
    public class UnregisterReplicaOptions : RequestParameters
    {
        public UnregisterReplicaOptions()
        {
            ResponseFormat = EsriResponseFormat.Json;
        }

        [JsonProperty("f")]
        [JsonConverter(typeof (StringEnumConverter))]
        public EsriResponseFormat ResponseFormat { get; set; }

        [JsonProperty("replicaID")]
        public Guid ReplicaId { get; set; }
    }
}

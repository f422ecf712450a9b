/*
 * Unregister result: a success flag and an optional error that is skipped when written if null.
 */
using Newtonsoft.Json;

namespace SolreTro.Contracts.Replication
{
    public class UnregisterResponse
    {
        [JsonProperty("success")]
        public bool Success { get; set; }

        [JsonProperty("error", NullValueHandling = NullValueHandling.Ignore)]
        public EsriError Error { get; set; }
    }
}

/*
 * Error payload holding a numeric code, a message and detail strings, bound from the JSON keys
 * code, message and details.
 */
using Newtonsoft.Json;


namespace SolreTro.Contracts
{
    public class EsriError
    {
        [JsonProperty("code")]
        public int Code { get; set; }

        [JsonProperty("message")]
        public string Message { get; set; }

        [JsonProperty("details")]
        public string[] Details { get; set; }
    }
}

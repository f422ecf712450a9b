using Newtonsoft.Json;

namespace PelsaVik.Services.Common.ResourceObjects
{
    /// <summary>
    ///  An Auth0 application of a tenant: the audience of its tokens and the certificate (PEM) that signs them.
    /// </summary>
    public class Auth0AppInfoResource
    {
        /// <summary>
        /// Matched exactly and case-sensitively against the app name when a token is validated.
        /// </summary>
        [JsonProperty("name")]
        public string Name { get; set; }

        /// <summary>
        /// A token's audience must equal this id.
        /// </summary>
        [JsonProperty("clientId")]
        public string ClientId { get; set; }

        /// <summary>
        /// Certificate text, read as UTF-8 bytes.
        /// </summary>
        [JsonProperty("publicKey")]
        public string PublicKey { get; set; }
    }
}

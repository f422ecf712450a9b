using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using Newtonsoft.Json;
using Newtonsoft.Json.Converters;
using Newtonsoft.Json.Linq;
using SolreTro.Driver.Authentication;

namespace SolreTro.Driver
{
    /// <summary>
    /// A request to an ArcGIS REST resource: its parameters and the authenticator that signs it.
    /// </summary>
    public class Request
    {
        /// <summary>
        /// Null means no token is added, and the client falls back to its portal credentials if any
        /// are set.
        /// </summary>
        private EsriPortalAuthenticator _authenticator;

        /// <summary>
        /// Sends the authenticator's token with this request.
        /// </summary>
        public void UseAuthenticator(EsriPortalAuthenticator authenticator)
        {
            _authenticator = authenticator;
        }

        /// <summary>
        /// The request's parameters.
        /// </summary>
        internal virtual IEnumerable<KeyValuePair<string, string>> GetParameters()
        {
            // Subclasses replace this whole list, so each must add f=json itself.
            yield return new KeyValuePair<string, string>("f", "json");
        }

        internal Task<JToken> SendAsync(ArcGisClient client, Uri uri)
        {
            // The parameters are enumerated only when the client builds the form.
            return client.SendAsync(uri, GetParameters(), _authenticator);
        }

        /// <summary>
        /// A parameter value as ArcGIS spells it: JSON, with enums by their <c>EnumMember</c> names and strings unquoted.
        /// </summary>
        internal static string ToParameter(object value)
        {
            var json = JsonConvert.SerializeObject(value, new StringEnumConverter());
            // True gives true, the string "a b" gives a b without quotes, and an object gives its
            // JSON, such as {"x":1}.
            return json.StartsWith("\"") ? JsonConvert.DeserializeObject<string>(json) : json;
        }
    }
}

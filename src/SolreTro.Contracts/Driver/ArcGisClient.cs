using System;
using System.Collections.Generic;
using System.Linq;
using System.Net;
using System.Net.Http;
using System.Net.Http.Headers;
using System.Text;
using System.Threading.Tasks;
using Newtonsoft.Json.Linq;
using SolreTro.Contracts;
using SolreTro.Driver.Authentication;
using SolreTro.Driver.FeatureService;

namespace SolreTro.Driver
{
    /// <summary>
    /// Client of the ArcGIS REST API (ArcGIS Server feature services and the ArcGIS portal).
    /// </summary>
    public class ArcGisClient
    {
        /// <summary>
        /// Used only for requests sent without an authenticator.
        /// </summary>
        private NetworkCredential _portalCredentials;

        public ArcGisClient(HttpClient http)
        {
            Http = http;
            FeatureService = new FeatureServiceClient(this);
        }

        /// <summary>
        /// The HTTP client every request goes through (also used to download job results).
        /// </summary>
        public HttpClient Http { get; }

        /// <summary>
        /// The feature service operations.
        /// </summary>
        public FeatureServiceClient FeatureService { get; }

        /// <summary>
        /// Signs requests that carry no token of their own in with the given service account (HTTP basic authentication).
        /// </summary>
        public void UsePortalCredentials(NetworkCredential credentials)
        {
            _portalCredentials = credentials;
        }

        /// <summary>
        /// Posts the parameters (with the authenticator's token, when there is one) and reads the JSON answer.
        /// </summary>
        /// <exception cref="ArcGisException">ArcGIS answered with an error.</exception>
        internal async Task<JToken> SendAsync(Uri uri, IEnumerable<KeyValuePair<string, string>> parameters, EsriPortalAuthenticator authenticator)
        {
            // Copied so the token can be appended without touching the caller's sequence.
            var form = parameters.ToList();
            var message = new HttpRequestMessage(HttpMethod.Post, uri);
            // A token takes precedence. Basic authentication is used only when there is no
            // authenticator, as for the portal's own token request.
            if (authenticator != null)
            {
                form.Add(new KeyValuePair<string, string>("token", await authenticator.GetTokenAsync().ConfigureAwait(false)));
            }
            else if (_portalCredentials != null)
            {
                // User "a" with password "b" gives the header value "Basic YTpi".
                var basic = Encoding.UTF8.GetBytes($"{_portalCredentials.UserName}:{_portalCredentials.Password}");
                message.Headers.Authorization = new AuthenticationHeaderValue("Basic", Convert.ToBase64String(basic));
            }

            // UrlEncode turns a space into "+", as form encoding expects.
            var body = string.Join("&", form.Select(p => $"{WebUtility.UrlEncode(p.Key)}={WebUtility.UrlEncode(p.Value)}"));
            message.Content = new StringContent(body, Encoding.UTF8, "application/x-www-form-urlencoded");

            var response = await Http.SendAsync(message).ConfigureAwait(false);
            var json = await response.Content.ReadAsStringAsync().ConfigureAwait(false);
            // The error object is checked before the status, so an ArcGIS error becomes
            // ArcGisException whatever the HTTP status. An answer that is not a JSON object skips
            // this check.
            var error = json.TrimStart().StartsWith("{") ? JObject.Parse(json)["error"] : null;
            if (error != null)
            {
                throw new ArcGisException(error.ToObject<EsriError>());
            }

            // A failing status without an error object surfaces as HttpRequestException.
            response.EnsureSuccessStatusCode();
            return JToken.Parse(json);
        }
    }
}

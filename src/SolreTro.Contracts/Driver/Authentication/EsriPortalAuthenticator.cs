using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using PelsaVik.Services.Common.Security;

namespace SolreTro.Driver.Authentication
{
    /// <summary>
    /// Authenticates requests as an ArcGIS portal user: exchanges the user's refresh token at the tenant's portal
    /// (service "Portal", <c>oauth2/token</c>) for an access token, sent with each request.
    /// </summary>
    public class EsriPortalAuthenticator
    {
        private readonly ArcGisClient _client;
        private readonly ITenantInfo _tenantInfo;
        private readonly string _refreshToken;
        /// <summary>
        /// Once fetched, the token is reused for every later request of this instance; nothing here
        /// clears it.
        /// </summary>
        private string _token;

        public EsriPortalAuthenticator(ArcGisClient client, ITenantInfo tenantInfo, string refreshToken)
        {
            _client = client;
            _tenantInfo = tenantInfo;
            _refreshToken = refreshToken;
        }

        public bool HasRefreshToken
        {
            get { return !string.IsNullOrEmpty(_refreshToken); }
        }

        /// <summary>
        /// The access token, got from the portal on first use. The portal app is the tenant's "ArcFM Services".
        /// </summary>
        internal async Task<string> GetTokenAsync()
        {
            if (_token == null)
            {
                // First throws InvalidOperationException when the tenant lists no "Portal" service
                // or no "ArcFM Services" app.
                var portal = _tenantInfo.Services.First(s => s.Name == "Portal").Url;
                var parameters = new Dictionary<string, string>
                {
                    ["f"] = "json",
                    ["grant_type"] = "refresh_token",
                    ["client_id"] = _tenantInfo.Auth0Apps.First(a => a.Name == "ArcFM Services").ClientId,
                    ["refresh_token"] = _refreshToken
                };
                // Sent without an authenticator, so the token request cannot recurse here. The Uri
                // is resolved relatively: a portal URL ending in "rest/" gives
                // "rest/oauth2/token", while one without the trailing slash has "rest" replaced.
                var response = await _client.SendAsync(new Uri(portal, "oauth2/token"), parameters, null).ConfigureAwait(false);
                // An answer without access_token leaves the token null, so the next call asks
                // again.
                _token = (string)response["access_token"];
            }

            return _token;
        }
    }
}

/*
 * Gets an id token with the caller's email and password and reuses it until shortly before it
 * expires. The token, its expiry and a private HttpClient live in the instance, so one
 * authenticator should be kept per user rather than built per request. A failed sign-in surfaces
 * as the ServiceResponseException thrown by ReadContentAsync, and the request is then sent no
 * further.
 */
using System;
using System.Collections.Generic;
using System.Net.Http;
using System.Net.Http.Formatting;
using System.Net.Http.Headers;
using System.Threading;
using System.Threading.Tasks;
using Newtonsoft.Json.Linq;
using PelsaVik.Services.Common.SDK.Extensions;

namespace PelsaVik.Services.Common.SDK.Authentication
{
    /// <summary>
    ///  Signs a user in with the Auth0 password grant at {auth0Domain}oauth/token and sends the id token it gets
    ///  (audience: the Auth0 app's client id) as the bearer token, asking for a new one once it has expired.
    /// </summary>
    public class UsernamePasswordAuthenticator : IAuthenticator
    {
        private static readonly MediaTypeFormatter[] Formatters = { new JsonMediaTypeFormatter() };
        /// <summary>
        /// Kept apart from the service client's pipeline, so the token call does not pass through
        /// its authenticating or retry handlers.
        /// </summary>
        private readonly HttpClient _http = new HttpClient();
        private readonly string _email;
        private readonly string _password;
        private readonly string _auth0ClientId;
        private readonly string _auth0Domain;
        private string _token;
        private DateTimeOffset _expiresOn;

        public UsernamePasswordAuthenticator(string email, string password, string auth0ClientId, string auth0Domain)
        {
            _email = email;
            _password = password;
            _auth0ClientId = auth0ClientId;
            _auth0Domain = auth0Domain;
        }

        public async Task AuthenticateAsync(HttpRequestMessage request, CancellationToken cancellationToken)
        {
            // A new token is fetched on the first call and whenever the saved expiry time has been
            // reached.
            if (_token == null || DateTimeOffset.UtcNow >= _expiresOn)
            {
                var form = new FormUrlEncodedContent(new Dictionary<string, string>
                {
                    { "grant_type", "password" },
                    { "username", _email },
                    { "password", _password },
                    { "client_id", _auth0ClientId },
                    { "scope", "openid" }
                });
                var answer = await _http.PostAsync(new Uri(new Uri(_auth0Domain), "oauth/token"), form, cancellationToken)
                    .ReadContentAsync<JObject>(Formatters).ConfigureAwait(false);
                _token = (string)answer["id_token"];
                // One minute is taken off, so for expires_in 36000 the token is renewed after
                // 35940 seconds; a missing expires_in makes the cast throw.
                _expiresOn = DateTimeOffset.UtcNow.AddSeconds((double)answer["expires_in"] - 60);
            }
            request.Headers.Authorization = new AuthenticationHeaderValue("Bearer", _token);
        }
    }
}

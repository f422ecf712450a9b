using System.Net.Http;
using System.Net.Http.Headers;
using System.Threading;
using System.Threading.Tasks;

namespace PelsaVik.Services.Common.SDK.Authentication
{
    /// <summary>
    ///  Sends a token the caller already holds as the bearer token.
    /// </summary>
    public class JWTAuthenticator : IAuthenticator
    {
        /// <summary>
        /// The token is sent exactly as given and is never renewed here.
        /// </summary>
        private readonly string _jwt;

        public JWTAuthenticator(string jwt)
        {
            _jwt = jwt;
        }

        public Task AuthenticateAsync(HttpRequestMessage request, CancellationToken cancellationToken)
        {
            request.Headers.Authorization = new AuthenticationHeaderValue("Bearer", _jwt);
            return Task.CompletedTask;
        }
    }
}

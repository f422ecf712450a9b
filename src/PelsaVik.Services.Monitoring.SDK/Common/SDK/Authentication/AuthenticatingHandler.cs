/*
 * A message handler that holds one replaceable authenticator and lets it modify each outgoing
 * request before passing it to the inner handler. The authenticator can be swapped or cleared at
 * any time, and the change applies to the next request sent.
 */
using System.Net.Http;
using System.Threading;
using System.Threading.Tasks;

namespace PelsaVik.Services.Common.SDK.Authentication
{
    /// <summary>
    ///  Lets the authenticator set (anonymous when none is set) put its credentials on each request.
    /// </summary>
    public class AuthenticatingHandler : DelegatingHandler
    {
        private IAuthenticator _authenticator;

        public void SetAuthenticator(IAuthenticator authenticator)
        {
            _authenticator = authenticator;
        }

        protected override async Task<HttpResponseMessage> SendAsync(HttpRequestMessage request, CancellationToken cancellationToken)
        {
            if (_authenticator != null)
            {
                // Credentials are set before the request goes inward, so inner handlers such as a
                // retry handler resend it already authenticated.
                await _authenticator.AuthenticateAsync(request, cancellationToken).ConfigureAwait(false);
            }
            return await base.SendAsync(request, cancellationToken).ConfigureAwait(false);
        }
    }
}

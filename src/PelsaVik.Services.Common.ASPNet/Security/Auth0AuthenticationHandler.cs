/*
 * Runs as a Web API message handler that attaches a caller identity to each request before it
 * reaches the controllers. OPTIONS preflight requests pass straight through. If the HttpContext
 * user is already authenticated, the thread principal is recorded under the Federated scheme.
 * Otherwise the Authorization header's scheme and parameter go to
 * Authentication.CreateClaimsPrincipal, and the result is stored in the request properties and on
 * HttpContext. Any exception is caught and its message stored under the error key, so the request
 * always continues down the pipeline and rejection is left to the authorization attributes.
 */
using System;
using System.Net.Http;
using System.Net.Http.Headers;
using System.Security.Claims;
using System.Threading;
using System.Threading.Tasks;
using System.Web;

namespace PelsaVik.Services.Common.ASPNet.Security
{
        public class Auth0AuthenticationHandler : DelegatingHandler
        {
            readonly Authentication _authenticator;

            public Auth0AuthenticationHandler(SecurityConfiguration config)
            {
                _authenticator = new Authentication(config);
            }

            protected override Task<HttpResponseMessage> SendAsync(HttpRequestMessage request, CancellationToken cancellationToken)
            {
                //allows preflight test through
                if (request.Method == HttpMethod.Options)
                    return base.SendAsync(request, cancellationToken);

                try
                {
                    ClaimsPrincipal principal;
                    var httpContext = HttpContext.Current;
                    var authenticated = httpContext.User?.Identity?.IsAuthenticated;

                    if (authenticated != true)
                    {
                        var authorization = request.Headers.Authorization;
                        if (authorization != null)
                        {
                            var scheme = authorization.Scheme; //"Bearer" or "Basic"
                            var credentials = authorization.Parameter; //base64 credentials

                            // Only a Bearer scheme yields a principal. For a Basic header the
                            // principal is null, so the property is set to null and
                            // HttpContext.User is cleared, which later makes
                            // AuthorizePrivilegeAttribute answer 401.
                            principal = _authenticator.CreateClaimsPrincipal(scheme, credentials);
                            request.Properties[Authentication.MessagePrincipalKeyScheme] = scheme;
                            request.Properties[Authentication.MessagePrincipalKey] = principal;
                            httpContext.User = principal;    //this is required for the AuthorizeAttribute
                        }
                        else
                        {
                            // Without an Authorization header the request continues
                            // unauthenticated.
                            httpContext.User = null; // host not authenticated, let the browser take care
                            return base.SendAsync(request, cancellationToken);
                        }
                    }
                    else
                    {
                        request.Properties[Authentication.MessagePrincipalKey] = Thread.CurrentPrincipal;
                        request.Properties[Authentication.MessagePrincipalKeyScheme] = Authentication.Federated;
                    }
                }
                catch (Exception e)
                {
                    var httpContext = HttpContext.Current;
                    httpContext.User = null; //just in case
                    request.Properties[Authentication.MessagePrincipalKey] = null;
                    request.Properties[Authentication.MessagePrincipalKeyError] = e.Message;
                }

                return base.SendAsync(request, cancellationToken);
            }
        }
}

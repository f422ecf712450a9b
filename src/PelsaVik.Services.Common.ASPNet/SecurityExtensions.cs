/*
 * Reads the caller's claims for a Web API controller from the principal that the authentication
 * handler stored in the request properties.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Security.Claims;
using System.Security.Principal;
using System.Threading;
using System.Web;
using System.Web.Http;

namespace PelsaVik.Services.Common.ASPNet
{
    public static class SecurityExtensions
    {
        public static IEnumerable<Claim> GetClaims(this ApiController controller)
        {
            if (controller == null)
                throw new ArgumentNullException("controller");

            IEnumerable<Claim> claims = null;

            object principalObject;

            // Without the stored key the result is an empty sequence, not null. A key holding null
            // or a non-ClaimsPrincipal, as after a failed or non-Bearer authentication, falls back
            // to the thread principal and throws only if that is not a ClaimsPrincipal either.
            if (controller.Request.Properties.TryGetValue(Security.Authentication.MessagePrincipalKey, out principalObject))
            {
                var principal = principalObject as ClaimsPrincipal;

                if (principal == null)
                {
                    principal = Thread.CurrentPrincipal as ClaimsPrincipal;
                    if (principal == null)
                    {
                        throw new InvalidOperationException(
                            $"Make sure the {nameof(Security.Auth0AuthenticationHandler)} is configured");
                    }
                }

                claims = ((ClaimsIdentity) principal.Identity).Claims;
                
            }

            return claims ?? Enumerable.Empty<Claim>();
        }
    }
}

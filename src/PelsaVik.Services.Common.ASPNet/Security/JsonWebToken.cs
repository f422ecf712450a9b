/*
 * Turns a raw JWT into a ClaimsPrincipal for one named application. The token is first parsed only
 * to read its tenantId claim, which picks the tenant settings and, by appName, the app whose
 * certificate, client id and tenant domain are then used for full validation. The validated claims
 * get name, tenant and UPN copies, lose the registered JWT claims, are reissued under the tenant
 * domain and are joined by a claim holding the raw token.
 */
namespace PelsaVik.Services.Common.ASPNet.Security
{
    using System;
    using System.IdentityModel.Tokens.Jwt;
    using System.Linq;
    using System.Net.Http;
    using System.Security.Claims;
    using System.Security.Cryptography.X509Certificates;
    using System.Text;
    using Microsoft.IdentityModel.Tokens;
    using PelsaVik.Services.Common.Security;

    public static class JsonWebToken
    {
        private const string DefaultIssuer = "LOCAL AUTHORITY";
        /// <summary>
        /// Checked in this order; the first type present supplies the Name claim, so a token with
        /// both email and sub gets its Name from email.
        /// </summary>
        private static readonly string[] ClaimTypesForUserName = new[] { "name", "email", "user_id", "sub" };

        private const string ClaimTypeForTenantId = "tenantId";
        private const string ClaimTypeForUpn = "upn";
        /// <summary>
        /// Removed only after the copies are made, so sub can still feed the Name claim before it
        /// is dropped.
        /// </summary>
        private static readonly string[] ClaimsToExclude = { "iss", "sub", "aud", "exp", "iat" };

        public static ClaimsPrincipal ValidateToken(string token, ITenantInfoProvider tenantInfoProvider, string appName)
        {
            // This parse does not check the signature; it only exposes the claims needed for the
            // tenant lookup.
            JwtSecurityToken jwt = new JwtSecurityToken(token);
            var claim = jwt.Claims.FirstOrDefault(c => c.Type == ClaimTypeForTenantId);
            if (claim == null)
            {
                throw new TokenValidationException("No tenantid provided");
            }
            else
            {
                ITenantInfo info = tenantInfoProvider.GetTenantInfo(claim.Value);
                if (info == null)
                {
                    throw new TokenValidationException("Not configured to use this application");
                }
                else
                {
                    var app = info.Auth0Apps.FirstOrDefault(a => a.Name == appName);
                    if (app == null)
                    {
                        throw new TokenValidationException("Not authorized or unknown app: " + appName);
                    }
                    else
                    {
                        // The app's PublicKey text is passed as UTF-8 bytes, so it must be a
                        // certificate encoding that X509Certificate2 accepts.
                        X509Certificate2 publicKeyCer = new X509Certificate2(Encoding.UTF8.GetBytes(app.PublicKey));

                        var listOfCerts = new System.Collections.ObjectModel.ReadOnlyCollection<SecurityKey>(
                            new[] { new X509SecurityKey(publicKeyCer) });

                        // The token must come from the tenant's domain, target the app's client id
                        // and be signed by this one certificate; the resolver returns the same key
                        // whatever key id the token names.
                        var validationParameters = new TokenValidationParameters()
                        {
                            ValidIssuer = info.Auth0Domain,
                            ValidAudience = app.ClientId,
                            IssuerSigningKeys = listOfCerts,
                            IssuerSigningKeyResolver = (tt, securityToken, keyIdentifier, tokenParameters) => { return listOfCerts; }
                        };

                        SecurityToken validatedToken;
                        // A token failing these checks throws from the handler instead of
                        // returning a principal.
                        return new ClaimsPrincipal(ClaimsIdentityFromJwtPrincipal(new JwtSecurityTokenHandler().ValidateToken(token, validationParameters,out validatedToken), info.Auth0Domain, token));
                    }
                }
            }
        }

        private static System.Collections.Generic.List<Claim> ClaimsFromJwt(ClaimsPrincipal principal, string issuer)
        {
            // A null issuer falls back to the fixed local issuer for the claims added here.
            issuer = issuer ?? DefaultIssuer;
            var claims = principal.Claims.ToList();

            foreach (var claimType in ClaimTypesForUserName)
            {
                if (claims.Any(c => c.Type == claimType))
                {
                    Claim username = new Claim(ClaimTypes.Name, claims.First(c => c.Type == claimType).Value, ClaimValueTypes.String, issuer, issuer);
                    claims.Add(username);
                    break;
                }
            }
            if (claims.Any(c => c.Type == ClaimTypeForTenantId))
            {
                Claim tenant = new Claim("http://schemas.miner.com/claims/TenantID", claims.First(c => c.Type == ClaimTypeForTenantId).Value, ClaimValueTypes.String, issuer, issuer);
                claims.Add(tenant);
            }

            if (claims.Any(c => c.Type == ClaimTypeForUpn))
            {
                Claim upn = new Claim(ClaimTypes.Upn, claims.First(c => c.Type == ClaimTypeForUpn).Value, ClaimValueTypes.String, issuer, issuer);
                claims.Add(upn);
            }

            // Example: claims email=a, sub=b, tenantId=t come out as email, tenantId, a Name claim
            // a and a tenant-id URI claim t, with sub removed.
            return claims.Where(c => ClaimsToExclude.All(t => t != c.Type)).ToList();
        }

        internal static ClaimsIdentity ClaimsIdentityFromJwtPrincipal(ClaimsPrincipal principal, string issuer, string rawToken)
        {
            // Setting the name claim type makes Identity.Name read the Name claim added by
            // ClaimsFromJwt.
            ClaimsIdentity claimsIdentity = new ClaimsIdentity("Federation", ClaimTypes.Name, ClaimTypes.Role);
            var claims = ClaimsFromJwt(principal, issuer);

            foreach (Claim claim in claims)
            {
                string type = claim.Type;

                if (type == ClaimTypes.Actor)
                {
                    if (claimsIdentity.Actor != null)
                        throw new InvalidOperationException(string.Format("Jwt10401: Only a single 'Actor' is supported. Found second claim of type: '{0}', value: '{1}'", "actor", claim.Value));
                    Claim actor = new Claim(type, claim.Value, claim.ValueType, issuer, issuer, claimsIdentity);
                    claimsIdentity.AddClaim(actor);
                }
                else
                {
                    // Each claim is recreated with the given issuer as both issuer and original
                    // issuer, replacing the issuer it had in the validated token.
                    Claim reissuedClaim = new Claim(type, claim.Value, claim.ValueType, issuer, issuer, claimsIdentity);
                    claimsIdentity.AddClaim(reissuedClaim);
                }
            }

            // Added after ClaimsFromJwt ran, so the exclusion filter never removes the raw token
            // string.
            claimsIdentity.AddClaim(new Claim("http://schemas.miner.com/claims/id_token", rawToken, ClaimValueTypes.String, issuer, issuer));

            return claimsIdentity;
        }

    }
}

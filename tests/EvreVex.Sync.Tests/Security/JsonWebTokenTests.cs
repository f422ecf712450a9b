/*
 * Checks JsonWebToken.ValidateToken against tenants held in memory. Tokens are signed here with a
 * certificate's key, and the tenant's app entry publishes that certificate as PEM. A token passes
 * only when its audience is the app's client id, its issuer is the tenant's sign-in domain, its
 * signature matches and its tenantId claim names a known tenant. The resulting principal carries
 * the name, groups, tenant and raw token, but not aud or iss.
 */
using System;
using System.Collections.Generic;
using System.IdentityModel.Tokens.Jwt;
using System.IO;
using System.Linq;
using System.Security.Claims;
using System.Security.Cryptography;
using System.Security.Cryptography.X509Certificates;
using Microsoft.IdentityModel.Tokens;
using PelsaVik.Services.Common.ASPNet.Security;
using PelsaVik.Services.Common.ResourceObjects;
using PelsaVik.Services.Common.Security;
using Xunit;

namespace EvreVex.Sync.Tests.Security
{
    public class JsonWebTokenTests
    {
        private const string Domain = "https://signin.test/";
        private const string App = "ArcFM Services";

        // The sign-in stand-in's certificate and key.
        private static readonly X509Certificate2 Certificate = new X509Certificate2(
            Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "Security", "auth0.pfx"), "", X509KeyStorageFlags.Exportable);

        /// <summary>
        /// Internal so other tests can validate against the same tenant.
        /// </summary>
        internal static readonly ITenantInfoProvider _tenants = new InMemoryTenantInfoProvider(new[]
        {
            new Tenant
            {
                TenantId = "evrevex",
                Auth0Domain = Domain,
                Auth0Apps = new[]
                {
                    new Auth0AppInfoResource
                    {
                        Name = App,
                        ClientId = "arcfm",
                        PublicKey = "-----BEGIN CERTIFICATE-----\n" + Convert.ToBase64String(Certificate.RawData, Base64FormattingOptions.InsertLineBreaks) + "\n-----END CERTIFICATE-----\n"
                    }
                }
            }
        });

        /// <summary>
        /// The defaults make a valid token; each parameter changes one thing for the refusal tests.
        /// Every token also carries a Portal.Viewer group.
        /// </summary>
        internal static string Token(string audience = "arcfm", string issuer = Domain, string tenantId = "evrevex", SecurityKey key = null, string group = "Mobile.Sync.User")
        {
            var claims = new List<Claim> { new Claim("name", "Sync User"), new Claim("groups", group), new Claim("groups", "Portal.Viewer") };
            if (tenantId != null)
            {
                claims.Add(new Claim("tenantId", tenantId));
            }
            // Signed with the certificate's key unless another key is given.
            var credentials = new SigningCredentials(key ?? new X509SecurityKey(Certificate), SecurityAlgorithms.RsaSha256);
            // Valid from now for one hour.
            return new JwtSecurityTokenHandler().WriteToken(new JwtSecurityToken(issuer, audience, claims, DateTime.UtcNow, DateTime.UtcNow.AddHours(1), credentials));
        }

        [Fact]
        public void A_good_token_gives_the_callers_name_groups_and_tenant()
        {
            var token = Token();

            var principal = JsonWebToken.ValidateToken(token, _tenants, App);

            Assert.Equal("Sync User", principal.Identity.Name);
            // Groups come back in claim order.
            Assert.Equal(new[] { "Mobile.Sync.User", "Portal.Viewer" }, principal.Claims.GetGroupNames().ToArray());
            Assert.True(principal.Claims.TryGetTenantId(out var tenantId));
            Assert.Equal("evrevex", tenantId);
            // The raw token is kept under the id_token claim.
            Assert.Equal(token, principal.FindFirst("http://schemas.miner.com/claims/id_token").Value);
            Assert.DoesNotContain(principal.Claims, c => c.Type == "aud" || c.Type == "iss");
        }

        [Fact]
        public void Tokens_not_issued_by_the_tenants_sign_in_for_the_app_are_refused()
        {
            // Each check throws its own exception type; ThrowsAny also accepts subclasses.
            Assert.ThrowsAny<SecurityTokenInvalidAudienceException>(() => JsonWebToken.ValidateToken(Token(audience: "other"), _tenants, App));
            Assert.ThrowsAny<SecurityTokenInvalidIssuerException>(() => JsonWebToken.ValidateToken(Token(issuer: "https://elsewhere.test/"), _tenants, App));
            // A new 2048-bit key the tenant does not publish, so the signature fails.
            Assert.ThrowsAny<SecurityTokenInvalidSignatureException>(() => JsonWebToken.ValidateToken(Token(key: new RsaSecurityKey(new RSACryptoServiceProvider(2048))), _tenants, App));
        }

        [Fact]
        public void Tokens_without_a_known_tenant_or_app_are_refused()
        {
            // A missing tenant claim, an unknown tenant and an unknown app name each raise
            // TokenValidationException.
            Assert.Throws<TokenValidationException>(() => JsonWebToken.ValidateToken(Token(tenantId: null), _tenants, App));
            Assert.Throws<TokenValidationException>(() => JsonWebToken.ValidateToken(Token(tenantId: "other"), _tenants, App));
            Assert.Throws<TokenValidationException>(() => JsonWebToken.ValidateToken(Token(), _tenants, "Unknown App"));
        }

        /// <summary>
        /// Minimal ITenantInfo with settable properties; Services is left null here.
        /// </summary>
        private class Tenant : ITenantInfo
        {
            public string TenantId { get; set; }
            public string Auth0Domain { get; set; }
            public IEnumerable<Auth0AppInfoResource> Auth0Apps { get; set; }
            public IEnumerable<ServiceResource> Services { get; set; }
        }
    }
}

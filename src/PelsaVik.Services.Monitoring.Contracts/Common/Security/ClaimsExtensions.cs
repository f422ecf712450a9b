/*
 * Picks claims by their type: group names come from every "groups" claim, and the tenant id comes
 * from the first claim of the tenant type. HasTenantId only asks TryGetTenantId.
 */
using System.Collections.Generic;
using System.Linq;
using System.Security.Claims;

namespace PelsaVik.Services.Common.Security
{
    /// <summary>
    ///  Reads the claims that a validated token (JsonWebToken) gives: the caller's group names and tenant id.
    /// </summary>
    public static class ClaimsExtensions
    {
        private const string ClaimTypeForGroups = "groups";
        private const string ClaimTypeForTenantId = "http://schemas.miner.com/claims/TenantID";

        public static IEnumerable<string> GetGroupNames(this IEnumerable<Claim> claims)
        {
            // Deferred query: the claims are read only when the result is enumerated.
            return claims.Where(c => c.Type == ClaimTypeForGroups).Select(c => c.Value);
        }

        public static bool TryGetTenantId(this IEnumerable<Claim> claims, out string tenantId)
        {
            tenantId = claims.FirstOrDefault(c => c.Type == ClaimTypeForTenantId)?.Value;
            // An empty tenant claim counts as absent, even though tenantId is then "".
            return !string.IsNullOrEmpty(tenantId);
        }

        public static bool HasTenantId(this IEnumerable<Claim> claims)
        {
            return claims.TryGetTenantId(out _);
        }
    }
}

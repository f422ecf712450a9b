using System.Collections.Generic;
using PelsaVik.Services.Common.ResourceObjects;

namespace PelsaVik.Services.Common.Security
{
    /// <summary>
    ///  What a service trusts of a tenant: its Auth0 domain and apps, and the services it uses.
    /// </summary>
    public interface ITenantInfo
    {
        string TenantId { get; }
        /// <summary>
        /// Used as the exact issuer a token must carry and as the issuer of the reissued claims.
        /// </summary>
        string Auth0Domain { get; }
        /// <summary>
        /// An app is found by its exact Name.
        /// </summary>
        IEnumerable<Auth0AppInfoResource> Auth0Apps { get; }
        IEnumerable<ServiceResource> Services { get; }
    }
}

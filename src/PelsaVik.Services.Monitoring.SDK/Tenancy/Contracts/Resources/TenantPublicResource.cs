using System.Collections.Generic;
using Newtonsoft.Json;
using PelsaVik.Services.Common.ResourceObjects;

namespace PelsaVik.Services.Tenancy.Contracts.Resources
{
    /// <summary>
    ///  What the Tenancy service tells anyone of a tenant: who it is, where its users sign in and which services it uses.
    /// </summary>
    public class TenantPublicResource
    {
        /// <summary>
        /// The JsonProperty names fix the wire names, so renaming a property leaves the JSON
        /// unchanged.
        /// </summary>
        [JsonProperty("tenantId")]
        public string TenantId { get; set; }

        [JsonProperty("tenantAlias")]
        public string TenantAlias { get; set; }

        /// <summary>
        /// Reads as false when the JSON omits it.
        /// </summary>
        [JsonProperty("isProductionTenant")]
        public bool IsProductionTenant { get; set; }

        [JsonProperty("auth0Domain")]
        public string Auth0Domain { get; set; }

        /// <summary>
        /// Null when the JSON omits the list.
        /// </summary>
        [JsonProperty("auth0Apps")]
        public IEnumerable<Auth0AppInfoResource> Auth0Apps { get; set; }

        [JsonProperty("services")]
        public IEnumerable<ServiceResource> Services { get; set; }
    }
}

/*
 * Mutable data holder for a tenant's metadata, filled by CacheAsideTenantInfoProvider from the
 * tenancy service's public tenant resource.
 */
using PelsaVik.Services.Common;
using PelsaVik.Services.Common.ResourceObjects;
using PelsaVik.Services.Common.Security;
using System.Collections.Generic;

namespace EvreVex.Sync.IntegrationService.Security
{
    public class TenantInfo : ITenantInfo, ITenantAware
    {
        public bool IsProductionTenant { get; set; }
        public string TenantAlias { get; set; }
        public string TenantId { get; set; }
        public string Auth0Domain { get; set; }
        public IEnumerable<Auth0AppInfoResource> Auth0Apps { get; set; }
        public IEnumerable<ServiceResource> Services { get; set; }
    }
}

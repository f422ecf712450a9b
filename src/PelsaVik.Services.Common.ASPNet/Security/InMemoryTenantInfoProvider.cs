/*
 * Looks up tenant information in a fixed collection by exact, case-sensitive tenant ID. It scans
 * the collection on each call and returns the first match, or null when none exists.
 */
using System.Collections.Generic;
using System.Linq;
using PelsaVik.Services.Common.Security;

namespace PelsaVik.Services.Common.ASPNet.Security
{
    public class InMemoryTenantInfoProvider : ITenantInfoProvider
    {
        private readonly IEnumerable<ITenantInfo> _tenants;

        public InMemoryTenantInfoProvider(IEnumerable<ITenantInfo> tenants)
        {
            _tenants = tenants;
        }

        public ITenantInfo GetTenantInfo(string tenantId)
        {
            return _tenants.FirstOrDefault(tenant => tenant.TenantId == tenantId);
        }
    }
}

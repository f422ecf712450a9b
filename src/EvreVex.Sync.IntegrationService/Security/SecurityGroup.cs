/*
 * Holds one named security group for a tenant with its privilege set. The values are set once in
 * the constructor, and their setters are private.
 */
using PelsaVik.Services.Common;
using PelsaVik.Services.Common.Security;
using System.Collections.Immutable;

namespace EvreVex.Sync.IntegrationService.Security
{
    public class SecurityGroup : ISecurityGroup, ITenantAware
    {
        public SecurityGroup(
            string tenantId,
            string groupName,
            ImmutableHashSet<Privilege> privileges)
        {
            TenantId = tenantId;
            GroupName = groupName;
            Privileges = privileges;
        }

        public string TenantId { get; private set; }
        public string GroupName { get; private set; }
        public ImmutableHashSet<Privilege> Privileges { get; private set; }
    }
}

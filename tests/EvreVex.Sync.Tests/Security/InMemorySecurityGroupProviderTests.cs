/*
 * Checks how InMemorySecurityGroupProvider matches a user's group names and tenant to configured
 * groups, where "*" stands for any tenant. Names and tenant match regardless of case, and unknown
 * names are dropped. A group configured for the user's tenant is returned instead of the "*" group
 * of the same name.
 */
using System.Collections.Immutable;
using System.Linq;
using PelsaVik.Services.Common.ASPNet.Security;
using PelsaVik.Services.Common.Security;
using Xunit;

namespace EvreVex.Sync.Tests.Security
{
    public class InMemorySecurityGroupProviderTests
    {
        internal class Group : ISecurityGroup
        {
            public Group(string tenantId, string groupName, params string[] privileges)
            {
                TenantId = tenantId;
                GroupName = groupName;
                // Privilege names become an immutable set; the class is internal so other tests
                // can build groups with it.
                Privileges = privileges.Select(p => new Privilege(p)).ToImmutableHashSet();
            }

            public string TenantId { get; }
            public string GroupName { get; }
            public ImmutableHashSet<Privilege> Privileges { get; }
        }

        /// <summary>
        /// Mobile.Sync.User is configured twice: once for evrevex and once for any tenant.
        /// </summary>
        private readonly InMemorySecurityGroupProvider _provider = new InMemorySecurityGroupProvider(new[]
        {
            new Group("evrevex", "Mobile.Sync.User", "DownloadReplica"),
            new Group("*", "Mobile.Sync.User", "DownloadDelta"),
            new Group("*", "Support", "ReadLogs")
        });

        [Fact]
        public void The_tenants_own_group_comes_before_the_any_tenant_one()
        {
            // The names and tenant differ in case from the configured ones, and "Unknown" matches
            // nothing.
            var groups = _provider.GetSecurityGroupsForUser(ImmutableHashSet.Create("mobile.sync.user", "Support", "Unknown"), "EvreVex").ToList();

            // Sorted ordinally so the check does not depend on return order; '*' sorts before
            // letters.
            Assert.Equal(new[] { "*/Support", "evrevex/Mobile.Sync.User" }, groups.Select(g => g.TenantId + "/" + g.GroupName).OrderBy(n => n, System.StringComparer.Ordinal));
        }

        [Fact]
        public void Other_tenants_get_the_any_tenant_groups()
        {
            // For another tenant only the "*" group matches, so only DownloadDelta is granted.
            var groups = _provider.GetSecurityGroupsForUser(ImmutableHashSet.Create("Mobile.Sync.User"), "other").ToList();

            Assert.Equal(new Privilege("DownloadDelta"), Assert.Single(groups).Privileges.Single());
        }
    }
}

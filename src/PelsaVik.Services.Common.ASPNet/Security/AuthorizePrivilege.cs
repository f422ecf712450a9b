using System;
using System.Collections.Generic;
using System.Collections.Immutable;
using System.Linq;
using System.Security.Claims;
using PelsaVik.Services.Common.Security;

namespace PelsaVik.Services.Common.ASPNet.Security
{
    // These are public so that they not have to be Attributes to be used.
    public static class AuthorizePrivilege
    {
        /// <summary>
        /// This becomes true only once Configure receives a non-null provider. Until then every
        /// HasPrivilege call throws.
        /// </summary>
        static bool _configured = false;
        private static ISecurityGroupProvider _groupProvider;

        static AuthorizePrivilege() { }

        /// <summary>
        /// The provider is static, so one provider serves the whole process. Call this before any
        /// privilege check.
        /// </summary>
        public static void Configure(ISecurityGroupProvider groupProvider)
        {
            _groupProvider = groupProvider;
            if (_groupProvider != null)
            {
                _configured = true;
            }
        }

        /// <summary>
        /// Checks the claims against the list of privileges to determine the caller is authorized to
        /// use an API call or program resource.
        /// </summary>
        /// <param name="claims">any array of claims that we check privleges againt.</param>
        /// <param name="privilege">privilege as string in the format 'xxx.yyy.zzz' or as a Privilege</param>
        /// <returns></returns>
        public static bool HasPrivilege(IEnumerable<Claim> claims, string privilege)
        {
            return HasPrivilege(claims, new[] { new Privilege(privilege) });
        }

        public static bool HasPrivilege(IEnumerable<Claim> claims, Privilege privilege)
        {
            return HasPrivilege(claims, new[] { privilege });
        }

        public static bool HasPrivilege(IEnumerable<Claim> claims, IEnumerable<string> privileges)
        {
            return HasPrivilege(claims, from p in privileges select new Privilege(p));
        }

        /// <summary>
        /// Every listed privilege must be held, so an empty list passes once a tenant id is present
        /// and groups come back. A missing or empty tenant id returns false.
        /// </summary>
        public static bool HasPrivilege(IEnumerable<Claim> claims, IEnumerable<Privilege> privileges)
        {
            if (!_configured)
            {
                throw new AuthorizePrivilegeConfigurationException(
                            "Must call configure before this method is used");
            }

            // Group names come from the "groups" claims, and duplicates collapse in the set.
            var userGroupNames = claims.GetGroupNames().ToImmutableHashSet();
            string tenantId;

            if (!claims.TryGetTenantId(out tenantId))
                return false;

            // The provider picks the groups that apply to these names in this tenant.
            var authorities = _groupProvider.GetSecurityGroupsForUser(userGroupNames, tenantId);
            return HasPrivilege(privileges, authorities);
        }

        /// <summary>
        /// The true hasprivilege code that works a collection of authorities
        /// </summary>
        /// <param name="requiredPrivileges"></param>
        /// <param name="securityGroups"></param>
        /// <returns></returns>
        private static bool HasPrivilege(IEnumerable<Privilege> requiredPrivileges, IEnumerable<ISecurityGroup> securityGroups)
        {
            // A null answer from the provider denies every privilege.
            if (securityGroups == null)
                return false;

            // Condense security group privileges into a hash set
            var availablePrivileges = new HashSet<Privilege>();

            foreach (var authority in securityGroups)
            {
                // Privileges are unioned across groups, so a privilege held by any one group is
                // enough. Names match case-insensitively, following Privilege equality.
                availablePrivileges.UnionWith(authority.Privileges);
            }

            // Check if required privileges are a sub-set of available privileges
            return availablePrivileges.IsSupersetOf(requiredPrivileges);
        }
    }

    /// <summary>
    /// Thrown when a privilege is checked before Configure has set a provider.
    /// </summary>
    public class AuthorizePrivilegeConfigurationException : Exception
    {
        public AuthorizePrivilegeConfigurationException(string message) : base(message)
        { }

    }
}

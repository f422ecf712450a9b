/*
 * Serves security groups from a fixed list, keyed by group name and tenant ID. For each of a
 * user's group names, a lookup tries the given tenant first and then the wildcard tenant "*", so a
 * tenant-specific group shadows a shared group of the same name.
 */
using System;
using System.Collections.Generic;
using System.Collections.Immutable;
using System.Linq;
using PelsaVik.Services.Common.Security;

namespace PelsaVik.Services.Common.ASPNet.Security
{
    public class InMemorySecurityGroupProvider : ISecurityGroupProvider
    {
        private class CustomEqualityComparer : IEqualityComparer<Tuple<string, string>>
        {
            public bool Equals(Tuple<string, string> lhs, Tuple<string, string> rhs)
            {
                // Both parts compare case-insensitively under the current culture, so ("Admins",
                // "T1") and ("admins", "t1") are the same key.
                return StringComparer.CurrentCultureIgnoreCase.Equals(lhs.Item1, rhs.Item1) && StringComparer.CurrentCultureIgnoreCase.Equals(lhs.Item2, rhs.Item2);
            }

            public int GetHashCode(Tuple<string, string> obj)
            {
                return StringComparer.CurrentCultureIgnoreCase.GetHashCode(obj.Item1) ^ StringComparer.CurrentCultureIgnoreCase.GetHashCode(obj.Item2);
            }
        }

        private readonly Dictionary<Tuple<string, string>, ISecurityGroup> _securityGroups;
        private readonly CustomEqualityComparer _comparer = new CustomEqualityComparer();

        public InMemorySecurityGroupProvider(IEnumerable<ISecurityGroup> securityGroups)
        {
            // ToDictionary throws ArgumentException if two groups share a name and tenant ID under
            // this comparer.
            _securityGroups = securityGroups.ToDictionary(k => new Tuple<string, string>(k.GroupName, k.TenantId), v => v, _comparer);
        }

        public IEnumerable<ISecurityGroup> GetSecurityGroupsForUser(
            ImmutableHashSet<string> userGroupNames,
            string tenantId)
        {
            var securityGroups = new List<ISecurityGroup>();
            foreach (var groupName in userGroupNames)
            {
                ISecurityGroup sg;
                // At most one group is added per name. For tenant "t1" and name "Ops", ("Ops",
                // "t1") wins, and ("Ops", "*") is used only when it is absent.
                if (_securityGroups.TryGetValue(new Tuple<string, string>(groupName, tenantId), out sg))
                {
                    securityGroups.Add(sg);
                }
                else if (_securityGroups.TryGetValue(new Tuple<string, string>(groupName, "*"), out sg))
                {
                    securityGroups.Add(sg);
                }
            }
            return securityGroups;
        }
    }
}

/*
 * Contract for finding the security groups that match a user's group names within one tenant.
 */
using System.Collections.Generic;
using System.Collections.Immutable;

namespace PelsaVik.Services.Common.Security
{
    public interface ISecurityGroupProvider
    {
        IEnumerable<ISecurityGroup> GetSecurityGroupsForUser(ImmutableHashSet<string> userGroupNames, string tenantId);
    }
}

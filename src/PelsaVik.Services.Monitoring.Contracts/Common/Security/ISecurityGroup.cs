using System.Collections.Immutable;

namespace PelsaVik.Services.Common.Security
{
    /// <summary>
    ///  A group of users of one tenant ("*" for every tenant) and the privileges its members hold.
    /// </summary>
    public interface ISecurityGroup
    {
        string TenantId { get; }
        string GroupName { get; }
        /// <summary>
        /// Privileges compare by name, case-insensitively.
        /// </summary>
        ImmutableHashSet<Privilege> Privileges { get; }
    }
}

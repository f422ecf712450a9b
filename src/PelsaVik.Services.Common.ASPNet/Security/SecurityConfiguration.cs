/*
 * Holds the group provider, tenant provider and application name for security; each is marked
 * Required for data-annotation validation.
 */
namespace PelsaVik.Services.Common.ASPNet.Security
{
    using System.ComponentModel.DataAnnotations;
    using PelsaVik.Services.Common.Security;

    public class SecurityConfiguration
    {
        [Required]
        public ISecurityGroupProvider SecurityGroupProvider { get; set; }
        [Required]
        public ITenantInfoProvider TenantInfoProvider { get; set; }
        [Required]
        public string ApplicationName { get; set; }
    }
}

/*
 * Wires the Web API's authentication to this service's tenant and security-group providers, and
 * defines the fixed set of security groups a tenant gets. Register pulls both providers from the
 * Unity container, so the container must already have them registered when Web API configuration
 * runs. GetSecurityGroups builds four groups for one tenant, pairing an admin and a user role
 * under two name prefixes.
 */
using System;
using System.Collections.Immutable;
using System.Collections.Generic;
using PelsaVik.Services.Common.ASPNet.Security;
using PelsaVik.Services.Common.Security;
using EvreVex.Sync.IntegrationService.App_Start;
using EvreVex.Sync.IntegrationService.Security;
using Unity;
using System.Web.Http;

namespace EvreVex.Sync.IntegrationService
{
    public static class SecurityConfig
    {
        /// <summary>
        /// Configure security within the WebApi
        /// </summary>
        /// <param name="config"></param>
        public static void Register(HttpConfiguration config)
        {
            // Both providers come from the configured container, and resolution fails if either
            // interface has no registration.
            var tenantProvider = UnityConfig.GetConfiguredContainer().Resolve<ITenantInfoProvider>();

            var securityGroupProvider = UnityConfig.GetConfiguredContainer()
                .Resolve<ISecurityGroupProvider>();

            var securityConfig = new SecurityConfiguration()
            {
                ApplicationName = "ArcFM Services",
                SecurityGroupProvider = securityGroupProvider,
                TenantInfoProvider = tenantProvider
            };

            AuthenticationConfiguration.Configure(config, securityConfig);
        }

        /// <summary>
        /// Builds security groups
        /// </summary>
        /// <returns></returns>
        internal static IEnumerable<ISecurityGroup> GetSecurityGroups(string tenantId)
        {
            // Each factory call builds a new set, so every group gets its own instance. The admin
            // and user sets currently hold the same two download privileges.
            Func<ImmutableHashSet<Privilege>> adminPrivileges = () => ImmutableHashSet.Create<Privilege>(
                 new Privilege(MobileSyncIntegrationServicePrivileges.DownloadReplica),
                 new Privilege(MobileSyncIntegrationServicePrivileges.DownloadDelta));

            Func<ImmutableHashSet<Privilege>> userPrivileges = () => ImmutableHashSet.Create<Privilege>(
                 new Privilege(MobileSyncIntegrationServicePrivileges.DownloadReplica),
                 new Privilege(MobileSyncIntegrationServicePrivileges.DownloadDelta));

            // There are four groups per tenant: a prefixed and an unprefixed name for each of
            // admin and user.
            return new List<SecurityGroup>()
            {
                new SecurityGroup(tenantId, "PelsaVik.Mobile.Sync.Admin",adminPrivileges()),
                new SecurityGroup(tenantId, "PelsaVik.Mobile.Sync.User",userPrivileges()),
                new SecurityGroup(tenantId, "Mobile.Sync.Admin", adminPrivileges()),
                new SecurityGroup(tenantId, "Mobile.Sync.User",userPrivileges())
            };
        }

    }
}

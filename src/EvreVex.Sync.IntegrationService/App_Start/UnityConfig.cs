/*
 * Builds the single Unity container that Web API uses to resolve controllers and message handlers.
 * The first call to GetConfiguredContainer creates the container. RegisterTypes then maps
 * interfaces to implementations, and InitializeInstances adds ready-built clients configured from
 * app settings. Those clients depend on tenant info fetched over the network during that first
 * build, so creating the container throws if the lookup fails, the named app is absent or no
 * monitoring service is listed. UnityWebApiActivator installs the container as the Web API
 * resolver at start and disposes it at shutdown.
 */
using System;
using System.Configuration;
using System.Linq;
using System.Net;
using System.Net.Http;
using System.Threading;
using System.Web.Configuration;
using EnsureThat;
using log4net;
using Unity;
using Unity.Lifetime;
using Unity.WebApi;
using Nimbus;
using SolreTro.Driver;
using PelsaVik.Services.Common.ASPNet.Security;
using PelsaVik.Services.Common.SDK;
using PelsaVik.Services.Common.Security;
using PelsaVik.Services.Monitoring.SDK.Authentication;
using PelsaVik.Services.Monitoring.SDK.Shared;
using PelsaVik.Services.Tenancy.SDK;
using PelsaVik.Services.Tenancy.SDK.Shared.Authentication;
using EvreVex.Sync.Common.Operations;
using EvreVex.Sync.Common.Settings;
using EvreVex.Sync.Common.Storage;
using EvreVex.Sync.IntegrationService.Infrastructure;
using EvreVex.Sync.IntegrationService.Operations;
using EvreVex.Sync.IntegrationService.Security;

namespace EvreVex.Sync.IntegrationService.App_Start
{
    /// <summary>
    ///     Specifies the Unity configuration for the main container.
    /// </summary>
    public class UnityConfig
    {
        #region Unity Container

        /// <summary>
        /// Lazy's default thread-safe mode runs the factory once even under concurrent first
        /// access; an exception from the factory is cached and rethrown on every later access.
        /// </summary>
        private static readonly Lazy<IUnityContainer> container = new Lazy<IUnityContainer>(() =>
            {
                var container = new UnityContainer();
                RegisterTypes(container);
                return container;
            });

        /// <summary>
        ///     Specifies the Unity configuration for the main container.
        /// </summary>
        public static IUnityContainer GetConfiguredContainer()
        {
            return container.Value;
        }

        #endregion

        /// <summary>Registers the type mappings with the Unity container.</summary>
        /// <param name="container">The unity container to configure.</param>
        /// <remarks>
        ///     There is no need to register concrete types such as controllers or
        ///     API controllers (unless you want to change the defaults), as Unity
        ///     allows resolving a concrete type even if it was not previously
        ///     registered.
        /// </remarks>
        public static void RegisterTypes(IUnityContainer container)
        {
            container.RegisterInstance(LogManager.GetLogger("EvreVex.Sync.IntegrationService"));

            container.RegisterType<IConfigReader, AppConfigReader>();
            container.RegisterType<IEnvironmentReader, EnvironmentReader>();
            // The container-controlled lifetime makes these settings a singleton for the
            // container's life, while the other mappings here resolve a new instance each time.
            container.RegisterType<NetworkFileStorageSettings>(new ContainerControlledLifetimeManager());

            container.RegisterType<IWebOperations, WebOperations>();

            container.RegisterType<IGeodatabaseOperations, GeodatabaseOperations>();
            container.RegisterType<IStorageHelper, StorageHelper>();
            container.RegisterType<ILargeMessageBodyStore, OnSiteAzureBlobStorageLargeMessageBodyStore>();

            // Runs after the type mappings and adds instances that need configuration values and
            // network calls to build.
            InitializeInstances(container);
        }

        static void InitializeInstances(IUnityContainer container)
        {
            var organizationName =
                WebConfigurationManager.AppSettings["OrganizationName"];
            // Throws when the setting is absent or blank, since the tenant lookup and the security
            // groups are both keyed by it.
            Ensure.That(organizationName, "OrganizationName").IsNotNullOrWhiteSpace();

            var url = WebConfigurationManager.AppSettings["TenancyServiceUrl"] ?? "https://tenancy.platform.example";
            var tenancyConfig = new Config() { BaseUrl = url };
            var tenancyServiceClient = new TenancyServiceClient(null, tenancyConfig);
            // The tenancy client works anonymously; the tenant info it returns supplies the domain
            // and client id used for the monitoring client.
            tenancyServiceClient.UseAnonymous();

            var tenantInfoProvider = new CacheAsideTenantInfoProvider(CancellationToken.None, tenancyServiceClient, organizationName);

            var securityGroups = new InMemorySecurityGroupProvider(SecurityConfig.GetSecurityGroups(organizationName));

            // A synchronous lookup during the container build; its result feeds the identity
            // domain, the client id and the monitoring URL below.
            var info = tenantInfoProvider.GetTenantInfo(organizationName);

            var domain = info.Auth0Domain;
            // First throws InvalidOperationException when no app with this name is listed, which
            // aborts the container build.
            var id = info.Auth0Apps.First(a => a.Name == "MELSALIO Geospatial Services").ClientId;

            var username = WebConfigurationManager.AppSettings["Monitoring.Reporter.Username"];
            var password = WebConfigurationManager.AppSettings["Monitoring.Reporter.Password"];

            // The null-conditional yields null when no service named Monitoring exists, so the
            // check below throws rather than failing later.
            var monitoringUrl = info.Services.FirstOrDefault(s => s.Name == "Monitoring")?.Url.ToString();
            Ensure.That(monitoringUrl, string.Empty).IsNotNullOrWhiteSpace();

            var monitoringConfig = new Config { BaseUrl = monitoringUrl };

            var monitoringClient = new MonitoringServiceClient(null, monitoringConfig);
            monitoringClient.UseUsernamePassword(username, password, id, domain);

            container.RegisterInstance<ITenantInfoProvider>(tenantInfoProvider);
            container.RegisterInstance<ISecurityGroupProvider>(securityGroups);
            container.RegisterInstance<MonitoringServiceClient>(monitoringClient);

            var serviceAccountCredentials = new NetworkCredential(
                ConfigurationManager.AppSettings["ArcGISServer.User.Username"],
                ConfigurationManager.AppSettings["ArcGISServer.User.Password"]
            );

            // ReadWriteTimeout is in milliseconds, giving 7 seconds for stream reads and writes;
            // gzip or deflate responses are decompressed automatically.
            var handler = new WebRequestHandler
            {
                ReadWriteTimeout = 7000,
                AutomaticDecompression = DecompressionMethods.GZip | DecompressionMethods.Deflate,
                UseDefaultCredentials = true
            };

            var http = new HttpClient(handler);

            var arcGisClient = new ArcGisClient(http);

            // Portal credentials are applied only when a service account username is configured.
            if (!string.IsNullOrWhiteSpace(serviceAccountCredentials.UserName))
            {
                arcGisClient.UsePortalCredentials(serviceAccountCredentials);
            }

            // Registered as an instance, so every handler resolving ArcGisClient shares this
            // client and its HttpClient.
            container.RegisterInstance(arcGisClient);
        }
    }

    public static class UnityWebApiActivator
    {
        /// <summary>
        ///     Integrates Unity when the application starts.
        /// </summary>
        public static void Start()
        {
            // Must run before Web API resolves controllers; reading the container here also
            // triggers the lazy build.
            var resolver = new UnityDependencyResolver(UnityConfig.GetConfiguredContainer());

            System.Web.Http.GlobalConfiguration.Configuration.DependencyResolver = resolver;
        }

        /// <summary>
        ///     Disposes the Unity container when the application is shut down.
        /// </summary>
        public static void Shutdown()
        {
            UnityConfig.GetConfiguredContainer().Dispose();
        }
    }
}

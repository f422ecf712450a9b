/*
 * Hosts the integration service under ASP.NET. On start it configures Service Bus connectivity,
 * Web API routes and security, the ArcGIS Runtime location and the Nimbus message bus, then starts
 * the status monitor; on end it stops both and kills the process. Start runs its steps in a fixed
 * order so that the bus exists, and the decorated IBus is registered in the Unity container,
 * before the monitor is resolved. The raw bus is kept in a static field for starting and stopping,
 * and bus start is retried with exponential backoff.
 */
using System;
using System.Configuration;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Threading.Tasks;
using System.Web.Http;
using System.Web.Hosting;

using Microsoft.ServiceBus;
using Nimbus;
using Nimbus.Infrastructure;

using EvreVex.Sync.IntegrationService.App_Start;
using EvreVex.Sync.IntegrationService.Infrastructure;

using Esri.ArcGISRuntime;
using Nimbus.Configuration;
using Nimbus.Unity.Configuration;
using Serilog;
using Nito.AsyncEx;
using Polly;
using Unity;
using EvreVex.Sync.Common.Nimbus;

namespace EvreVex.Sync.IntegrationService
{
    public class WebApiApplication : System.Web.HttpApplication
    {
        private static readonly log4net.ILog Log = log4net.LogManager.GetLogger(System.Reflection.MethodBase.GetCurrentMethod().DeclaringType);
        private static Bus _bus;
        private ServiceStatusMonitor _serviceStatusMonitor;

        protected void Application_Start()
        {
            Log.Info("Service starting");

            var container = UnityConfig.GetConfiguredContainer();

            // Tcp is used when the setting is absent. A present but unparsable value is logged,
            // and the mode is then whatever TryParse left in its out variable.
            var connectivityMode = ConnectivityMode.Tcp;
            var connectivityModeString = ConfigurationManager.AppSettings["Microsoft.ServiceBus.ConnectivityMode"];
            if (connectivityModeString != null && !Enum.TryParse(connectivityModeString, out connectivityMode))
            {
                Log.Warn($"Microsoft.ServiceBus.ConnectivityMode {connectivityModeString} is not a valid mode. Defaulting to Http");
            }

            // This is set globally, before the bus is built below.
            ServiceBusEnvironment.SystemConnectivity.Mode = connectivityMode;

            GlobalConfiguration.Configure(WebApiConfig.Register);
            GlobalConfiguration.Configure(SecurityConfig.Register);

            SetupArcGISRuntimeEnvironment();

            // AsyncContext.Run blocks until bus setup finishes, so start-up continues only with a
            // running bus, or throws the exception from the final retry.
            AsyncContext.Run(async () => await InitializeMessageBusAsync(container));

            _serviceStatusMonitor = container.Resolve<ServiceStatusMonitor>();
            _serviceStatusMonitor.Start();
        }

        protected void Application_End()
        {
            Log.InfoFormat("Service shutting down: {0}", System.Web.Hosting.HostingEnvironment.ShutdownReason);

            // The monitor may be null if start-up failed before it was created.
            _serviceStatusMonitor?.Stop();
            AsyncContext.Run(() => ShutdownAsync());

            Log.Warn("Intentionally fail fast (allow w3wp recycling)!");
            // FailFast ends the process at once, skipping finally blocks and finalizers, so the
            // monitor and the bus are stopped before it.
            Environment.FailFast("Fail fast", new Exception("Yikes"));
        }

        private async Task ShutdownAsync()
        {
            if (_bus != null)
            {
                Log.Debug("Message bus stopping...");
                await _bus.Stop(MessagePumpTypes.All);
                Log.Debug("Message bus stopped.");
            }
        }

        private void SetupArcGISRuntimeEnvironment()
        {
            // This only runs when no install path is set. If the current directory holds no folder
            // matching the runtime pattern, the site's bin folder is used; otherwise the path
            // stays unset.
            if (ArcGISRuntimeEnvironment.InstallPath == null)
            {
                var dirs = Directory.GetDirectories(Environment.CurrentDirectory, "arcgisruntime??.?.?");
                if (!dirs.Any())
                {
                    var binPath = HostingEnvironment.MapPath("~/bin");
                    ArcGISRuntimeEnvironment.InstallPath = binPath;
                }
            }
        }

        private static async Task InitializeMessageBusAsync(IUnityContainer container)
        {
            var conn = ConfigurationManager.AppSettings["Microsoft.ServiceBus.ConnectionString"];
            var assemblies = new[]
            {
                Assembly.GetExecutingAssembly(),
                Assembly.Load("EvreVex.Sync.Messages"),
            };
            var typeProvider = new AssemblyScanningTypeProvider(assemblies);

            // Changes the process-wide working directory to the app's base directory, so later
            // relative paths resolve from there.
            Environment.CurrentDirectory = AppDomain.CurrentDomain.BaseDirectory;
            Serilog.Log.Logger = new LoggerConfiguration()
                .ReadFrom.AppSettings()
                .CreateLogger();

            // With a debugger attached, both the default timeout and the lock duration become five
            // minutes; otherwise they are 10 s and 30 s.
            var timeout = Debugger.IsAttached ? TimeSpan.FromMinutes(5) : TimeSpan.FromSeconds(10);
            Log.DebugFormat("DefaultTimeout={0:g}", timeout);

            var messageLockTimeout = Debugger.IsAttached ? TimeSpan.FromMinutes(5) : TimeSpan.FromSeconds(30);
            Log.DebugFormat("DefaultLockTimeout={0:g}", messageLockTimeout);

            var inboundInterceptors = new[]
            {
                typeof(UnhandledExceptionInterceptor),
                typeof(PollingExpirationAssigner),
                typeof(Nimbus.Interceptors.LargeMessageBodyCleanupInterceptor)
            };

            _bus = new BusBuilder().Configure()
                .WithConnectionString(conn)
                .WithNames("mobile.sync.intsvc", Environment.MachineName)
                .WithTypesFrom(typeProvider)
                .WithDefaultTimeout(timeout)
                .WithDefaultMessageLockDuration(messageLockTimeout)
                .WithUnityDependencyResolver(typeProvider, container)
                .WithSerilogLogger(Serilog.Log.Logger)
                .WithGlobalInboundInterceptorTypes(inboundInterceptors)
                .WithLargeMessageStorage(c =>
                {
                    var largeMessageBodyStore = container.Resolve<ILargeMessageBodyStore>();
                    c.WithLargeMessageBodyStore(largeMessageBodyStore);

                    // 268435456 bytes is 256 MiB (2^28), used as both the small and the large
                    // message size limit.
                    var largeMessageSize = 268435456;
                    c.WithMaxSmallMessageSize(largeMessageSize);
                    c.WithMaxLargeMessageSize(largeMessageSize);
                    })
                .Build();

            // Only the decorator is registered as IBus; _bus itself stays undecorated and is what
            // start and stop act on.
            var bus = new LoggingBusDecorator(_bus, Log);
            container.RegisterInstance<IBus>(bus);

            Log.Debug("Message bus starting...");

            // Up to five retries follow the first attempt, so there are at most six start
            // attempts.
            await CreateRetryPolicyForStartingMessageBus()
                .ExecuteAsync(() => _bus.Start(MessagePumpTypes.All));

            Log.Debug("Message bus started.");
        }

        private static Policy CreateRetryPolicyForStartingMessageBus()
        {
            // Waits 2^attempt seconds between tries: 2, 4, 8, 16 and 32, about 62 s in all before
            // the last failure propagates.
            return Policy
                .Handle<Exception>()
                .WaitAndRetryAsync(
                    retryCount: 5,
                    sleepDurationProvider: attempt => TimeSpan.FromSeconds(Math.Pow(2, attempt)),
                    onRetry: (exception, timeSpan) =>
                    {
                        var message = $"Message bus failed to start (retry in {timeSpan})";
                        Log.Warn(message, exception);
                    }
                );
        }
    }
}

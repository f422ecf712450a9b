// Stand-in for the Nimbus message bus (not served by NuGet): the builder and settings the program calls,
// the Unity dependency resolver hook (Nimbus.Unity) and the Serilog logger hook.
using System;
using System.Linq;
using Nimbus.Configuration.Settings;
using Nimbus.InfrastructureContracts;
using Unity;

namespace Nimbus.Configuration
{
    public class BusBuilder
    {
        public BusBuilderConfiguration Configure()
        {
            return new BusBuilderConfiguration();
        }
    }

    public class BusBuilderConfiguration
    {
        internal string ConnectionString;
        internal string ApplicationName = "nimbus";
        internal string InstanceName = Environment.MachineName;
        internal ITypeProvider TypeProvider;
        internal TimeSpan DefaultTimeout = TimeSpan.FromSeconds(10);
        internal TimeSpan LockDuration = TimeSpan.FromSeconds(30);
        internal IUnityContainer Container;
        internal Serilog.ILogger Logger = Serilog.Log.Logger;
        internal Type[] InterceptorTypes = new Type[0];
        internal LargeMessageStorageConfiguration LargeMessageStorage;
        internal MaxDeliveryAttemptSetting MaxDeliveryAttempts = new MaxDeliveryAttemptSetting();

        public BusBuilderConfiguration WithConnectionString(string connectionString)
        {
            ConnectionString = connectionString;
            return this;
        }

        public BusBuilderConfiguration WithNames(string applicationName, string instanceName)
        {
            ApplicationName = applicationName;
            InstanceName = instanceName;
            return this;
        }

        public BusBuilderConfiguration WithTypesFrom(ITypeProvider typeProvider)
        {
            TypeProvider = typeProvider;
            return this;
        }

        public BusBuilderConfiguration WithDefaultTimeout(TimeSpan timeout)
        {
            DefaultTimeout = timeout;
            return this;
        }

        public BusBuilderConfiguration WithDefaultMessageLockDuration(TimeSpan lockDuration)
        {
            LockDuration = lockDuration;
            return this;
        }

        public BusBuilderConfiguration WithSerilogLogger(Serilog.ILogger logger)
        {
            Logger = logger;
            return this;
        }

        public BusBuilderConfiguration WithGlobalInboundInterceptorTypes(params Type[] interceptorTypes)
        {
            InterceptorTypes = interceptorTypes;
            return this;
        }

        public BusBuilderConfiguration WithLargeMessageStorage(Action<LargeMessageStorageConfiguration> configure)
        {
            LargeMessageStorage = new LargeMessageStorageConfiguration();
            configure(LargeMessageStorage);
            return this;
        }

        public Bus Build()
        {
            var endpoint = (ConnectionString ?? string.Empty).Split(';')
                .Select(p => p.Split(new[] { '=' }, 2))
                .Where(p => p.Length == 2 && p[0].Trim().Equals("Endpoint", StringComparison.OrdinalIgnoreCase))
                .Select(p => p[1].Trim())
                .FirstOrDefault();
            if (string.IsNullOrEmpty(endpoint))
            {
                throw new ArgumentException("The connection string holds no Endpoint=", nameof(ConnectionString));
            }

            Uri uri;
            // Only the Endpoint value is read, as a file URI or a plain folder path, and the rest
            // of the connection string is ignored; Nimbus connects to the Service Bus namespace it
            // names.
            var folder = Uri.TryCreate(endpoint, UriKind.Absolute, out uri) && uri.IsFile ? uri.LocalPath : endpoint;
            return new Bus(this, System.IO.Path.GetFullPath(folder));
        }
    }

    public class LargeMessageStorageConfiguration
    {
        internal ILargeMessageBodyStore Store;
        internal int MaxSmallMessageSize = 64 * 1024;
        internal int MaxLargeMessageSize = 10 * 1024 * 1024;

        public LargeMessageStorageConfiguration WithLargeMessageBodyStore(ILargeMessageBodyStore store)
        {
            Store = store;
            return this;
        }

        public LargeMessageStorageConfiguration WithMaxSmallMessageSize(int size)
        {
            MaxSmallMessageSize = size;
            return this;
        }

        public LargeMessageStorageConfiguration WithMaxLargeMessageSize(int size)
        {
            MaxLargeMessageSize = size;
            return this;
        }
    }
}

namespace Nimbus.Configuration.Settings
{
    /// <summary>How many times a message is delivered before it goes to the dead-letter folder.</summary>
    public class MaxDeliveryAttemptSetting
    {
        public int Value { get; set; } = 5;

        public override string ToString()
        {
            return Value.ToString();
        }
    }
}

namespace Nimbus.Unity.Configuration
{
    using Nimbus.Configuration;

    public static class UnityBusBuilderConfigurationExtensions
    {
        /// <summary>Handlers and interceptors are built through <paramref name="container"/>, one per message.</summary>
        public static BusBuilderConfiguration WithUnityDependencyResolver(this BusBuilderConfiguration configuration, ITypeProvider typeProvider, IUnityContainer container)
        {
            foreach (var type in typeProvider.CommandHandlerTypes.Concat(typeProvider.CompetingEventHandlerTypes))
            {
                container.RegisterType(type);
            }

            configuration.Container = container;
            return configuration;
        }
    }
}

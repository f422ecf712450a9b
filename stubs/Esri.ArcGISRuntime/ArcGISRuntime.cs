// Stand-in for Esri.ArcGISRuntime (ArcGIS Runtime SDK for .NET): the environment, HTTP client, service info and
// job status types that EvreVex.Sync.Common and the integration service call; nothing of the native engine.
using System.Net.Http;
using System.Runtime.Serialization;

namespace Esri.ArcGISRuntime
{
    /// <summary>
    /// Where the runtime's deployment lives; this stand-in needs none, so it only keeps what is set.
    /// </summary>
    public static class ArcGISRuntimeEnvironment
    {
        public static string InstallPath { get; set; }
    }
}

namespace Esri.ArcGISRuntime.Http
{
    /// <summary>
    /// The HTTP client the runtime talks to ArcGIS services with.
    /// </summary>
    public class ArcGISHttpClient : HttpClient
    {
    }
}

namespace Esri.ArcGISRuntime.ArcGISServices
{
    /// <summary>
    /// A feature service's description (FeatureServer?f=json), as much of it as is read.
    /// </summary>
    [DataContract]
    public class FeatureServiceInfo
    {
        [DataMember(Name = "syncCapabilities")]
        public SyncCapabilities SyncCapabilities { get; set; }
    }

    /// <summary>
    /// The sync capabilities of a feature service.
    /// </summary>
    [DataContract]
    public class SyncCapabilities
    {
        [DataMember(Name = "supportsRollbackOnFailure")]
        public bool SupportsRollbackOnFailure { get; set; }
    }
}

namespace Esri.ArcGISRuntime.Tasks.Offline
{
    /// <summary>
    /// The status of a createReplica or synchronizeReplica job, read from its status JSON.
    /// </summary>
    [DataContract]
    public class GeodatabaseStatusInfo
    {
        [DataMember(Name = "status")]
        public string Status { get; set; }

        [DataMember(Name = "resultUrl")]
        public string ResultUrl { get; set; }

        [DataMember(Name = "replicaName")]
        public string ReplicaName { get; set; }
    }
}

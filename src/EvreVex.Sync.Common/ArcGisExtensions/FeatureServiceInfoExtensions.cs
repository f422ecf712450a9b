using Esri.ArcGISRuntime.ArcGISServices;

namespace EvreVex.Sync.Common.ArcGisExtensions
{
    /// <summary>
    /// Contains task related FeatureServiceInfo extension methods.
    /// </summary>
    internal static class FeatureServiceInfoExtensions
    {
        /// <summary>
        /// Checks to see if rollback on failure is supported by the service.
        /// </summary>
        /// <param name="fsInfo">The service info to check.</param>
        /// <param name="preferred">Set true to try to use rollback on failure.</param>
        public static bool IsRollbackOnFailureSupported(this FeatureServiceInfo fsInfo, bool preferred)
        {
            // Returns true only when the service supports rollback on failure and the caller
            // prefers it; either being false gives false.
            return fsInfo.SyncCapabilities.SupportsRollbackOnFailure && preferred;
        }
    }
}

/*
 * Privilege name constants, each set by nameof to its own identifier.
 */
namespace EvreVex.Sync.IntegrationService.Security
{
    static class MobileSyncIntegrationServicePrivileges
    {
        public const string DownloadReplica = nameof(DownloadReplica);
        public const string DownloadDelta = nameof(DownloadDelta);
    }
}

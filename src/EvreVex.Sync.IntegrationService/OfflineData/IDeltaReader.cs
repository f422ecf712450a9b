/*
 * Reads sync generation info from a downloaded delta; dispose each reader after use.
 */
using System;
using System.Threading.Tasks;
using SolreTro.Contracts.Replication;

namespace EvreVex.Sync.IntegrationService.OfflineData
{
    public interface IDeltaReader : IDisposable
    {
        Task<SyncGenerationInfo> ReadGenerationInfoAsync();
    }
}

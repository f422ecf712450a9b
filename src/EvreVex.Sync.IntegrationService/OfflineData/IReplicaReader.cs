/*
 * Reads the sync generation and replica id from a downloaded replica; dispose each reader after
 * use.
 */
using System;
using System.Threading.Tasks;
using SolreTro.Contracts.Replication;

namespace EvreVex.Sync.IntegrationService.OfflineData
{
    public interface IReplicaReader : IDisposable
    {
        Task<SyncGenerationInfo> ReadGenerationInfoAsync();
        Task<Guid> ReadReplicaIdAsync();
    }
}

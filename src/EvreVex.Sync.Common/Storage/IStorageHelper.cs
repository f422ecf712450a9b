/*
 * Lays out the storage contract for replica and delta files, each identified by a Guid and a long
 * generation number. It covers full and relative paths, zipped variants, parsing paths back into
 * ids and generations, download links, compression, and a per-directory replica redirect.
 */
using System;
using System.IO;
using System.IO.Compression;
using System.Net.Http;
using System.Threading.Tasks;
using SolreTro.Contracts.Replication;

 
namespace EvreVex.Sync.Common.Storage
{
    public interface IStorageHelper
    {
        /// <summary>
        /// Replica paths take a replica id and a generation; delta paths take a replica id and a
        /// delta generation.
        /// </summary>
        string BuildFullReplicaPath(Guid id, long genId);
        string BuildFullDeltaPath(Guid replicaId, long deltaGenId);        
        string BuildRelativeReplicaPath(Guid id, long genId);
        string BuildRelativeDeltaPath(Guid replicaId, long deltaGenId);
        /// <summary>
        /// These take a relative path, like those the Relative builders return, and make it full.
        /// </summary>
        string BuildFullReplicaPathFromRelativePath(string relativePath);
        string BuildFullDeltaPathFromRelativePath(string relativePath);
        string BuildFullZippedReplicaPath(Guid id, long genId);
        string BuildRelativeZippedReplicaPath(Guid id, long genId);
        string BuildFullZippedDeltaPath(Guid replicaId, long deltaGenId);
        string BuildRelativeZippedDeltaPath(Guid replicaId, long deltaGenId);
        string BuildReplicaDirectoryPath(Guid replicaId); 

        /// <summary>
        /// These parse a relative path back into the generation or Guid it was built from.
        /// </summary>
        long GetReplicaGenFromRelativeReplicaPath(string replicaPath);
        long GetDeltaGenFromRelativeDeltaPath(string deltaPath);
        Guid GetReplicaIdFromRelativeReplicaPath(string replicaPath);
        Guid GetDeltaIdFromRelativeDeltaPath(string deltaPath);
        Guid GetReplicaIdFromRelativeDeltaPath(string deltaPath);

        /// <summary>
        /// The delta link takes a whole SyncGenerationInfo rather than a single generation number.
        /// </summary>
        Uri BuildReplicaHttpLink(Guid replicaStorageId, long serverGenId);
        Uri BuildDeltaHttpLink(Guid replicaStorageId, SyncGenerationInfo syncGenInfo);

        FileStream OpenFile(FileInfo file);

        /// <summary>
        /// Each compress and decompress call completes with the Uri of the file it produced.
        /// </summary>
        Task<Uri> CompressAsync(DirectoryInfo selectedDirectory);
        Task<Uri> CompressAsync(FileInfo fileToCompress);

        Task<Uri> DecompressAsync(FileInfo fileToDecompress);

        Task DeleteAsync(string path);

        /// <summary>
        /// Stores a generation in a replica directory; GetReplicaRedirect reads it back as a
        /// ReplicaRedirect.
        /// </summary>
        void SetupReplicaRedirect(long genId, string replicaDirectory);
        ReplicaRedirect GetReplicaRedirect(string replicaDirectory);
    }
}

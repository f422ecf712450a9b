using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using Esri.ArcGISRuntime.Data;
using EvreVex.Sync.IntegrationService.OfflineData;

namespace EvreVex.Sync.IntegrationService.Operations
{
    /// <summary>
    /// Geodatabase Operations
    /// </summary>
    public interface IGeodatabaseOperations
    {
        /// <summary>
        /// Validates geodatabase path
        /// </summary>
        /// <param name="filePath">File path</param>
        /// <returns>Result validation</returns>
        Task<bool> ValidateGeodatabasePathAsync(string filePath);

        /// <summary>
        /// Open gedatabase
        /// </summary>
        /// <param name="path">File path</param>
        /// <returns>Geodatabase</returns>
        Task<Geodatabase> OpenGeodatabaseAsync(string path);

        /// <summary>
        /// Renames a replica to uniqueFileName
        /// </summary>
        /// <param name="oldFilePath">Original file path</param>
        /// <param name="replicaStorageId">Replica storage identifier</param>
        /// <param name="genId">Generation identifier</param>
        /// <returns>Full path of the moved replica</returns>
        Task<Uri> RenameReplicaAsync(string oldFilePath, Guid replicaStorageId, long genId);

        /// <summary>
        /// Renames a delta to uniqueFileName and saves the server generation id inside
        /// </summary>
        /// <param name="oldFilePath">Original file path</param> 
        /// <param name="replicaStorageId">Replica storage identifier</param>
        /// <param name="genId">Generation identifier</param>
        /// <returns>Full path of the moved delta</returns>
        Task<Uri> RenameDeltaAsync(string oldFilePath, Guid replicaStorageId, long genId);

        /// <summary>
        /// Copies last replica to new replica name to avoid file conflict
        /// </summary>
        /// <param name="oldFilePath">Original file path</param>
        /// <param name="replicaStorageId">Replica storage identifier</param>
        /// <param name="genId">Generation identifier</param>
        /// <returns>Full path of the moved replica</returns>
        Task<Uri> CopyReplicaToNewReplicaNameAsync(string oldFilePath, Guid replicaStorageId, long genId);

        /// <summary>
        /// Applies a list of delta to a replica
        /// </summary>
        /// <param name="replicaStorageId">Replica storage identifier</param>
        /// <param name="deltaGenIdList">List of gen id</param>
        /// <param name="gdb">Geodatabase</param>
        /// <returns>Async Task</returns>
        Task ApplyDeltasToGeodatabaseAsync(Guid replicaStorageId, List<long> deltaGenIdList, Geodatabase gdb);

        /// <summary>
        /// Returns a Uri, like the rename and copy operations, rather than a path string.
        /// </summary>
        Task<Uri> GZipFileAsync(string path);
        /// <summary>
        /// The caller owns the returned reader and must dispose it. Unlike a delta reader, it can
        /// also report the replica id.
        /// </summary>
        IReplicaReader CreateReplicaReader(string path);
        /// <summary>
        /// The caller owns and disposes this reader too. It exposes generation info only, with no
        /// replica id.
        /// </summary>
        IDeltaReader CreateDeltaReader(string path);
    }
}

/*
 * Handles geodatabase replica and delta files in storage: validating and opening them, renaming or
 * copying them to generation-specific paths, compressing them, and applying stored deltas to an
 * open geodatabase. IStorageHelper maps relative paths, or a storage id plus a generation id, to
 * full paths, and this class does the moves and copies itself. Deltas are kept gzip-compressed at
 * the built path plus ".gz"; each is decompressed to a separate file, imported, and that file
 * deleted. The rename methods and the copy validate the source first.
 */
using Esri.ArcGISRuntime.Data;
using log4net;
using EvreVex.Sync.Common.ArcGisExtensions;
using EvreVex.Sync.Common.Storage;
using System;
using System.Collections.Generic;
using System.IO;
using System.Reflection;
using System.Threading.Tasks;

namespace EvreVex.Sync.IntegrationService.Operations
{
    public class GeodatabaseOperations : IGeodatabaseOperations
    {
        private readonly IStorageHelper _storage;
        private static readonly ILog _log = LogManager.GetLogger(MethodBase.GetCurrentMethod().DeclaringType);
        public GeodatabaseOperations(IStorageHelper storage)
        {
            _storage = storage;
        }

        /// <summary>
        /// Returns true or throws. A missing file gives ArgumentException, and a path without
        /// ".geodatabase" anywhere in it gives a plain Exception; the check is case-sensitive and
        /// substring-based, so "a.geodatabase.gz" passes.
        /// </summary>
        public async Task<bool> ValidateGeodatabasePathAsync(string filePath)
        {
            return await Task.Run(() =>
            {
                if (!new FileInfo(filePath).Exists)
                {
                    _log.ErrorFormat("File path not found: {0}", filePath); 
                    throw new ArgumentException($@"File does not exist or cannot be found: {filePath}");
                }
                if (!filePath.Contains(".geodatabase"))
                {
                    throw new Exception($@"Replica is invalid .geodatabase file: {filePath}");
                }

                return true;
            });
        }


        public async Task<Geodatabase> OpenGeodatabaseAsync(string path)
        {
            return await Geodatabase.OpenAsync(path);
        }

        public async Task<Uri> RenameReplicaAsync(string oldRelativePath, Guid storageId, long genId)
        {
            var oldFilePath = _storage.BuildFullReplicaPathFromRelativePath(oldRelativePath);

            var newPath = _storage.BuildFullReplicaPath(storageId, genId);

            return new Uri(await RenameAsync(oldFilePath, newPath));
        }

        public async Task<Uri> RenameDeltaAsync(string oldRelativePath, Guid replicaStorageId, long genId)
        {
            var oldFilePath = _storage.BuildFullDeltaPathFromRelativePath(oldRelativePath);

            var newPath = _storage.BuildFullDeltaPath(replicaStorageId, genId);

            return new Uri(await RenameAsync(oldFilePath, newPath));
        }

        private async Task<string> RenameAsync(string oldFilePath, string newPath)
        {
            if (await ValidateGeodatabasePathAsync(oldFilePath))
            {
                return await Task.Run(() =>
                {
                    // File.Move throws if a file already exists at newPath, unlike the copy below,
                    // which overwrites.
                    File.Move(oldFilePath, newPath);

                    return newPath;
                });
                
            }

            return string.Empty;

        }

        public async Task<Uri> CopyReplicaToNewReplicaNameAsync(string oldRelativePath, Guid storageId, long genId)
        {
            var oldPath = _storage.BuildFullReplicaPathFromRelativePath(oldRelativePath);

            var newPath = _storage.BuildFullReplicaPath(storageId, genId);

            if (await ValidateGeodatabasePathAsync(oldPath))
            {
                return await Task.Run(() =>
                {
                    File.Copy(oldPath, newPath, true);
                    return new Uri(newPath);
                });
            }

            return new Uri(string.Empty);
        }

        public async Task ApplyDeltasToGeodatabaseAsync(IEnumerable<StoredDeltaHelper> deltasList, Geodatabase gdb)
        {
            foreach (var d in deltasList)
            {
                // Deltas are applied in enumeration order, so a missing file throws after earlier
                // deltas have already been imported into gdb.
                var deltaFilePath = _storage.BuildFullDeltaPath(d.ReplicaStorageId, d.GenId) + ".gz";

                if (!File.Exists(deltaFilePath))
                {
                    throw new FileNotFoundException("Delta not found", deltaFilePath);
                }

                var decompressedDeltas = await _storage.DecompressAsync(new FileInfo(deltaFilePath));

                gdb.ImportDeltaFile(decompressedDeltas.LocalPath);

                // Only the decompressed copy is deleted; the stored .gz file stays.
                await _storage.DeleteAsync(decompressedDeltas.LocalPath);
            }
        }

        /// <summary>
        /// Same steps as the overload above, for a list of generation ids of one replica, with
        /// logging around each step.
        /// </summary>
        public async Task ApplyDeltasToGeodatabaseAsync(Guid replicaStorageId, List<long> deltaGenIdList, Geodatabase gdb)
        {
            foreach (var genId in deltaGenIdList)
            {
                var deltaFilePath = _storage.BuildFullDeltaPath(replicaStorageId, genId) + ".gz";

                if (!File.Exists(deltaFilePath))
                {
                    _log.ErrorFormat("Delta path: {0} not found", deltaFilePath);
                    throw new FileNotFoundException($"Delta: {deltaFilePath} not found", deltaFilePath);
                }

                _log.Debug("Decompressing delta");
                var decompressedDeltas = await _storage.DecompressAsync(new FileInfo(deltaFilePath));

                _log.Debug("Importing decompressed Delta with LocalPath");
                gdb.ImportDeltaFile(decompressedDeltas.LocalPath);

                _log.Debug("Delta is applied on replica");

                await _storage.DeleteAsync(decompressedDeltas.LocalPath);
            }
        }

        public async Task<Uri> GZipFileAsync(string path)
        {
            // The original is deleted only after compression succeeds, and the returned Uri points
            // to the compressed file.
            var compressedFile = await _storage.CompressAsync(new FileInfo(path));
            await _storage.DeleteAsync(path);
            return compressedFile;
        }

        /// <summary>
        /// Each call returns a new reader over the given path.
        /// </summary>
        public OfflineData.IReplicaReader CreateReplicaReader(string path)
        {
            return new OfflineData.ReplicaReader(path);
        }

        public OfflineData.IDeltaReader CreateDeltaReader(string path)
        {
            return new OfflineData.DeltaReader(path);
        }
    }
}

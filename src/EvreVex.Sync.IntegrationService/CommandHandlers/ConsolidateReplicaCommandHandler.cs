/*
 * Merges stored deltas into a stored replica geodatabase and republishes it under a new
 * generation. Handle validates and decompresses the zipped replica, then opens it and applies the
 * deltas listed in the command. It then closes the geodatabase and reads the server generation
 * back from the file. The file is renamed to the path for that generation, compressed, and its
 * uncompressed copy deleted. Finally it publishes ConsolidationCompletedEvent, sets up a redirect,
 * and schedules deletion of the old zipped file three seconds later. The fields
 * _uncompressedOriginalReplicaPath and _gdbCopy carry state from the main path into the catch
 * block. That block closes the geodatabase, removes leftover uncompressed files and publishes
 * ConsolidationFailedEvent.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using Esri.ArcGISRuntime.Data;
using log4net;
using Nimbus;
using Nimbus.Handlers;
using SolreTro.Contracts.Replication;
using EvreVex.Sync.Common;
using EvreVex.Sync.Common.ArcGisExtensions;
using EvreVex.Sync.Common.Logging;
using EvreVex.Sync.Common.Storage;
using EvreVex.Sync.IntegrationService.Operations;
using EvreVex.Sync.IntegrationService.OfflineData;
using EvreVex.Sync.Messages.Commands;
using EvreVex.Sync.Messages.Events;

namespace EvreVex.Sync.IntegrationService.CommandHandlers
{
    public class ConsolidateReplicaCommandHandler : IHandleCommand<ConsolidateReplicaCommand>, ILongRunningTask
    {
        private readonly ILog _log;
        private readonly IBus _bus;
        private readonly IGeodatabaseOperations _gdbOps;
        private readonly IStorageHelper _storage;
        /// <summary>
        /// Local path of the decompressed replica, set after decompression and used by the catch
        /// block for cleanup.
        /// </summary>
        private string _uncompressedOriginalReplicaPath;
        /// <summary>
        /// Open handle to the decompressed geodatabase, closed after the deltas are applied and
        /// closed again in the catch block.
        /// </summary>
        private Geodatabase _gdbCopy;


        public ConsolidateReplicaCommandHandler(ILog log, IBus bus, IGeodatabaseOperations gdbOps, IStorageHelper storage)
        {
            _log = log;
            _bus = bus;
            _gdbOps = gdbOps;
            _storage = storage;
        }

        public async Task Handle(ConsolidateReplicaCommand command)
        {
            try
            {
                _log.Handling(command);

                // Zipped replica for the command's current generation; the same path is later
                // handed to DeleteFileCommand.
                var replicaLocation = _storage.BuildFullZippedReplicaPath(command.StorageId, command.GenerationId);
                var replicaLocationUri = new Uri(replicaLocation);

                //Validate present og gdb path 
                await _gdbOps.ValidateGeodatabasePathAsync(replicaLocation);
                _log.Debug("Replica file path is validated");

                //Decompress gdb
                var uncompressedReplica = await _storage.DecompressAsync(new FileInfo(replicaLocation));
                _log.Debug("Replica is decompressed");
                _uncompressedOriginalReplicaPath = uncompressedReplica.LocalPath;

                //Open gdb file
                _gdbCopy = await _gdbOps.OpenGeodatabaseAsync(_uncompressedOriginalReplicaPath);
                _log.DebugFormat("Replica Geodatabase: is opened");

                // Groups the storage location, generation and storage id; only StorageId is read
                // from it below.
                var replica = new StoredReplicaHelper(_storage)
                {
                    ReplicaStorageUri = replicaLocationUri,
                    GenId = command.GenerationId,
                    StorageId = command.StorageId
                };

                //Apply deltas
                List<long> deltalist = command.DeltaGenIdList;
                // Deltas are applied in place to the open copy, which is then closed before the
                // reader opens the same file and before it is moved.
                await _gdbOps.ApplyDeltasToGeodatabaseAsync(replica.StorageId, deltalist, _gdbCopy);
                _gdbCopy.CloseGdb();
                _log.Debug("Deltas are applied");

                //generate new replica genId
                SyncGenerationInfo genInfo;
                // The reader is disposed as soon as the generation info has been read, before the
                // file is renamed.
                using (IReplicaReader reader = _gdbOps.CreateReplicaReader(_uncompressedOriginalReplicaPath))
                {
                    genInfo = await reader.ReadGenerationInfoAsync();
                }
                // The server generation read from the updated geodatabase becomes the id used in
                // every path and link below; if it reads 42, the file is renamed to the full
                // replica path for generation 42.
                long genId = genInfo.ServerGen;
                _log.Debug("New replica genId generated");


                var newReplicaPath = _storage.BuildFullReplicaPath(replica.StorageId, genId);

                //rename gdb file
                await RenameReplica(_uncompressedOriginalReplicaPath, newReplicaPath);

                //compress new replica
                var fileInfo = new FileInfo(newReplicaPath);
                // The length is taken before compression, so ReplicaSize reports the uncompressed
                // geodatabase size.
                long updatedReplicaSize = fileInfo.Length;
                await _storage.CompressAsync(fileInfo);
                _log.Debug("New replica is compressed");

                //delete uncompressed gdb
                await _storage.DeleteAsync(newReplicaPath);

                //send consolidated message
                var consolidationCompletedEvt = command.CopyToNew<ConsolidationCompletedEvent>();
                Uri link = _storage.BuildReplicaHttpLink(replica.StorageId, genId);

                consolidationCompletedEvt.ContentLocation = link;
                consolidationCompletedEvt.GenerationInfo = genInfo;
                consolidationCompletedEvt.ReplicaSize = updatedReplicaSize;
                // The completion event goes out before the redirect is set up and before the old
                // replica is scheduled for deletion.
                await _bus.Publish(consolidationCompletedEvt);

                //send sharepath to be redirected later
                string sharePath = _storage.BuildReplicaDirectoryPath(replica.StorageId);
                // The redirect is set up only when the replica directory path is non-null and
                // exists on disk.
                if (sharePath != null &&
                    System.IO.Directory.Exists(sharePath))
                {
                    _storage.SetupReplicaRedirect(genId, sharePath);
                }

                
                //Cleanup files
                var deleteOldReplica = command.CopyToNew<DeleteFileCommand>();
                deleteOldReplica.FileLocation = replicaLocation;

                // The old zipped replica is removed by a separate DeleteFileCommand three seconds
                // later, and that handler retries when the delete throws.
                await _bus.SendAfter(deleteOldReplica, TimeSpan.FromSeconds(3));

            }
            catch (Exception ex)
            {
                // Any failure in the steps above lands here, and its message is included in the
                // published failure event.
                _log.DebugFormat("Exception message: " + ex.Message);
                _gdbCopy.CloseGdb();
                // Removes the uncompressed replica and any delta geodatabases in a Deltas folder
                // next to it.
                await CleanupFiles(_uncompressedOriginalReplicaPath); 
                var consolidationFailedEvt = command.CopyToNew<ConsolidationFailedEvent>();
                consolidationFailedEvt.Error = "Consolidation on replica failed: " + ex.Message; 
                await _bus.Publish(consolidationFailedEvt);
                return;
            }
           

            return;


        }

        /// <summary>
        /// Runs on a worker thread. Any file already at the new path is deleted first, so File.Move
        /// does not fail on an existing target. If the source file is missing, nothing is moved and
        /// no error is raised.
        /// </summary>
        async Task RenameReplica(string oldReplicaPath, string newReplicaPath)
        {
            await Task.Run(() =>
            {
                if (File.Exists(newReplicaPath))
                {
                    File.Delete(newReplicaPath);
                }
                var orginalFileInfo = new FileInfo(oldReplicaPath);
                if (orginalFileInfo.Exists)
                {
                    _log.DebugFormat("Right before renaming the old Replica");
                    File.Move(oldReplicaPath, newReplicaPath);
                    _log.DebugFormat("Replica renaming done");
                }
                return;
            });

        }

        /// <summary>
        /// Best-effort removal on a worker thread. It deletes the uncompressed replica, then every
        /// *.geodatabase file in the sibling Deltas directory. Each part has its own try/catch, so
        /// a failure is logged and stops neither the other part nor the caller.
        /// </summary>
        async Task CleanupFiles(string uncompressedReplicaLocation)
        {
            await Task.Run(() =>
            {
                //clean up uncompressed replica
                try
                {
                    if (File.Exists(uncompressedReplicaLocation))
                    {
                        File.Delete(uncompressedReplicaLocation);
                    }
                }
                catch (Exception ex)
                {
                    _log.Error("Cannot delete uncompressed replica files: " + ex.Message);
                }
                //clean up uncompressed deltas
                var parentDir = System.IO.Path.GetDirectoryName(uncompressedReplicaLocation);
                try
                {
                    var deltaDir = System.IO.Path.Combine(parentDir, "Deltas");
                    if (Directory.Exists(deltaDir) && Directory.EnumerateFiles(deltaDir, "*.geodatabase").Any())
                    {
                        var gdbFiles = Directory.GetFiles(deltaDir,"*.geodatabase");
                        foreach (var gdb in gdbFiles)
                        {
                            File.Delete(gdb);
                        }
                    }
                }
                catch (Exception ex)
                {
                    _log.Error("Cannot delete uncompressed delta files: " + ex.Message);
                }

            });
        }

        /// <summary>
        /// Returns true whatever state the handler is in.
        /// </summary>
        public bool IsAlive
        {
            get
            {
                return true;
            }
        }
    }
}

using System;
using System.IO;
using System.Threading.Tasks;
using log4net;
using Microsoft.ServiceBus.Messaging;
using Nimbus;
using Nimbus.Handlers;
using SolreTro.Contracts.Replication;
using EvreVex.Sync.Common;
using EvreVex.Sync.Common.Extensions;
using EvreVex.Sync.Common.Logging;
using EvreVex.Sync.Common.Storage;
using EvreVex.Sync.IntegrationService.OfflineData;
using EvreVex.Sync.IntegrationService.Operations;
using EvreVex.Sync.Messages.Events;

namespace EvreVex.Sync.IntegrationService.EventHandlers
{
    /// <summary>
    /// Finishes a downloaded replica: reads generation and replica id, copies and gzips the file
    /// under its generation, deletes the download, then publishes ReplicaCreatedEvent.
    /// </summary>
    public class ReplicaTransferredEventHandler : IHandleCompetingEvent<ReplicaTransferredEvent>, ILongRunningTask
    {
        private readonly ILog _log;
        private readonly IBus _bus;
        private readonly IGeodatabaseOperations _gdbOperations;
        private readonly IStorageHelper _storageHelper;
        /// <summary>
        /// Compared with the low 16 bits of IOException.HResult, where HRESULT_FROM_WIN32 keeps the
        /// Win32 code.
        /// </summary>
        private const long ERROR_SHARING_VIOLATION = 0x20; //__HRESULT_FROM_WIN32(ERROR_SHARING_VIOLATION)

        public ReplicaTransferredEventHandler(ILog log, IBus bus, IGeodatabaseOperations gdbOperations, IStorageHelper storageHelper)
        {
            _log = log;
            _bus = bus;
            _gdbOperations = gdbOperations;
            _storageHelper = storageHelper;
        }

        public bool IsAlive => true;
        public async Task Handle(ReplicaTransferredEvent busEvent)
        {
            _log.Handling(busEvent);

            try
            {
                var gdbPath = busEvent.StoragePath;
                var oldFilePath = gdbPath.LocalPath;
                SyncGenerationInfo genInfo;
                Guid replicaId;
                using (var reader = _gdbOperations.CreateReplicaReader(oldFilePath))
                {
                    // Both values are read while the reader is open, so it is disposed before the
                    // file is copied or deleted.
                    genInfo = await reader.ReadGenerationInfoAsync().ConfigureAwait(false);
                    replicaId = await reader.ReadReplicaIdAsync().ConfigureAwait(false);
                }

                // Copied, not renamed. The original is deleted below, only after the zip step
                // returned.
                gdbPath = await _gdbOperations.CopyReplicaToNewReplicaNameAsync(oldFilePath, busEvent.StorageId, genInfo.ServerGen).ConfigureAwait(false);
                gdbPath = await _gdbOperations.GZipFileAsync(gdbPath.LocalPath).ConfigureAwait(false);

                var contentLocation = _storageHelper.BuildReplicaHttpLink(busEvent.StorageId, genInfo.ServerGen);

                if (File.Exists(oldFilePath))
                {
                    File.Delete(oldFilePath);
                }

                var eventArgs = busEvent.CopyTo(new ReplicaCreatedEvent()
                {
                    ReplicaId = replicaId,
                    ContentLocation = contentLocation,
                    GenInfo = genInfo,
                    Size = busEvent.BytesTotal
                });
                await _bus.Publish(eventArgs).ConfigureAwait(false);
            }
            catch (IOException ex)
            {
                // A sharing violation is taken to mean another delivery of this event is already
                // working on the same file. It is logged and the message is dropped without retry.
                // Other IO errors are rethrown.
                if ((ex.HResult & 0xFFFF) == ERROR_SHARING_VIOLATION)
                {
                    _log.Error("Process tried to copy and zip replica gdb multiple times", ex);
                    return;
                }

                throw;
            }
        }
    }
}

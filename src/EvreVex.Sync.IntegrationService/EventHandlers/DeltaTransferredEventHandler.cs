using System;
using System.Threading.Tasks;
using log4net;
using Nimbus;
using Nimbus.Handlers;
using SolreTro.Contracts.GeodatabaseEntities;
using SolreTro.Contracts.Replication;
using EvreVex.Sync.Common;
using EvreVex.Sync.Common.Extensions;
using EvreVex.Sync.Common.Logging;
using EvreVex.Sync.Common.Storage;
using EvreVex.Sync.IntegrationService.OfflineData;
using EvreVex.Sync.IntegrationService.Operations;
using EvreVex.Sync.Messages.Commands;
using EvreVex.Sync.Messages.Events;

namespace EvreVex.Sync.IntegrationService.EventHandlers
{
    /// <summary>
    /// Finishes a downloaded delta: reads its generation, renames the file to that generation,
    /// gzips it, then publishes DeltaCreatedEvent.
    /// </summary>
    public class DeltaTransferredEventHandler : IHandleCompetingEvent<DeltaTransferredEvent>, ILongRunningTask
    {
        private readonly ILog _log;
        private readonly IBus _bus;
        private readonly IGeodatabaseOperations _gdbOperations;
        private readonly IStorageHelper _storageHelper;

        public DeltaTransferredEventHandler(ILog log, IBus bus, IGeodatabaseOperations gdbOperations, IStorageHelper storageHelper)
        {
            _log = log;
            _bus = bus;
            _gdbOperations = gdbOperations;
            _storageHelper = storageHelper;
        }

        /// <summary>
        /// Always reports alive.
        /// </summary>
        public bool IsAlive => true;

        public async Task Handle(DeltaTransferredEvent busEvent)
        {
            _log.Handling(busEvent);

            var gdbPath = busEvent.StoragePath;

            SyncGenerationInfo genInfo;
            // The reader is disposed before the rename, so the file is no longer open through it.
            using (var reader = _gdbOperations.CreateDeltaReader(gdbPath.LocalPath))
            {
                genInfo = await reader.ReadGenerationInfoAsync().ConfigureAwait(false);
            }

            // Each step returns the file's new location, so gdbPath is replaced in order: renamed
            // path, then zipped path.
            gdbPath = await _gdbOperations.RenameDeltaAsync(gdbPath.LocalPath, busEvent.ReplicaStorageId, genInfo.ServerGen).ConfigureAwait(false);
            gdbPath = await _gdbOperations.GZipFileAsync(gdbPath.LocalPath).ConfigureAwait(false);

            // The link is built from the generation read from the file, not from the placeholder
            // name it was downloaded under.
            var contentLocation = _storageHelper.BuildDeltaHttpLink(busEvent.ReplicaStorageId, genInfo);

            var eventArgs = busEvent.CopyTo(new DeltaCreatedEvent()
            {
                StorageId = busEvent.StorageId,
                ContentLocation = contentLocation,
                GenInfo = genInfo,
                Size = busEvent.BytesTotal
            });
            await _bus.Publish(eventArgs).ConfigureAwait(false);
        }
    }
}

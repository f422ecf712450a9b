/*
 * Downloads a replica package from the job result URL into local storage and reports the result on
 * the bus. Handle creates the target folder and the transferred event synchronously, then launches
 * the download on a background task and returns immediately without awaiting it. The background
 * task writes the response to disk and publishes either the transferred event with the file length
 * or a failure event built from that event. Exceptions raised before the task starts produce a
 * failure event published via the Bus property.
 */
using System;
using System.IO;
using System.Net.Http;
using System.Threading.Tasks;
using log4net;
using Nimbus;
using Nimbus.Handlers;
using Nimbus.MessageContracts;
using Nimbus.PropertyInjection;
using SolreTro.Driver;
using EvreVex.Sync.Common;
using EvreVex.Sync.Common.Logging;
using EvreVex.Sync.Common.Storage;
using EvreVex.Sync.Messages.Commands;
using EvreVex.Sync.Messages.Events;
using EvreVex.Sync.Messages.Interfaces;

namespace EvreVex.Sync.IntegrationService.CommandHandlers
{
    public class TransferReplicaCommandHandler : IHandleCommand<TransferReplicaCommand>, IRequireBus
    {
        readonly ILog _log;
        readonly IBus _bus;
        readonly IStorageHelper _storageHelper;
        readonly ArcGisClient _arcGisClient;

        public TransferReplicaCommandHandler(ILog log, IBus bus, IStorageHelper storageHelper, ArcGisClient arcGisClient)
        {
            _log = log;
            _bus = bus;
            _storageHelper = storageHelper;
            _arcGisClient = arcGisClient;
        }

        public IBus Bus { get; set; }

        public Task Handle(TransferReplicaCommand command)
        {
            _log.Handling(command);
            try
            {
                // Uses generation long.MaxValue when building the path instead of a generation
                // from the command.
                var storagePath = _storageHelper.BuildFullReplicaPath(command.StorageId, long.MaxValue);

                var folder = Path.GetDirectoryName(storagePath);
                // Ensures the storage directory exists before the file is opened for writing.
                if (!Directory.Exists(folder))
                {
                    Directory.CreateDirectory(folder);
                }

                var transferEvent = command.CopyToNew<ReplicaTransferredEvent>();
                // Prepared up front because both the success and the failure branches of the
                // background task build on it.
                transferEvent.StoragePath = new Uri(storagePath);

                Task.Run(async () =>
                {
                    try
                    {
                        var url = command.JobResultUrl.OriginalString;

                        var request = new HttpRequestMessage(HttpMethod.Get, url);
                        // Only the headers are awaited before the body is read as a stream; a
                        // non-2xx status throws and reaches the catch below.
                        var httpRequestTask = _arcGisClient.Http.SendAsync(request, HttpCompletionOption.ResponseHeadersRead);
                        var getStreamTask = (await httpRequestTask).EnsureSuccessStatusCode().Content.ReadAsStreamAsync();

                        var responseStream = await getStreamTask;
                        using (var fsTemp = File.OpenWrite(storagePath))
                        {
                            responseStream.CopyTo(fsTemp);

                            fsTemp.Flush();

                            // The length is read after Flush, so the published byte count covers
                            // the whole copied response.
                            transferEvent.BytesTotal = fsTemp.Length;

                            await _bus.Publish(transferEvent);
                        }
                    }
                    catch (Exception ex)
                    {
                        var failMessage = new AggregateException("Error transferring the replica", ex);
                        IBusEvent failEvent = transferEvent.CreateFailureEvent(failMessage);
                        await _bus.Publish(failEvent);
                    }
                });
            }
            catch (Exception exception)
            {
                _log.Error("Error handling TransferReplicaCommand (permanent failure)", exception);

                var failEvent = command.CreateFailureEvent(exception);
                _log.Publishing(failEvent);

                // This path uses the injected Bus property, while the background task uses _bus.
                return Bus.Publish(failEvent);
            }

            // Completes at once; the download result arrives only as a later event.
            return Task.FromResult(0);
        }
    }
}

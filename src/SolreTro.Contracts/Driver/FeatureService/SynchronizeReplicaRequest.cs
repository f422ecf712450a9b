/*
 * Builds the parameters of a synchronizeReplica job by translating the driver's enums and
 * generations into a SynchronizeReplicaOptions, which turns them into request parameters when
 * FeatureServiceClient.SynchronizeReplicaAsync sends the request. The setters only fill the
 * options object, so call order matters in one case: SyncLayers reads the request-wide sync
 * direction at the moment it runs.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using SolreTro.Contracts;
using SolreTro.Contracts.Replication;
using SolreTro.Driver.ResourceObjects;
using SolreTro.Driver.ResourceObjects.Replication;

namespace SolreTro.Driver.FeatureService
{
    /// <summary>
    /// An asynchronous synchronizeReplica request, built on <see cref="SynchronizeReplicaOptions"/>.
    /// </summary>
    public class SynchronizeReplicaRequest : Request
    {
        private readonly SynchronizeReplicaOptions _options = new SynchronizeReplicaOptions();

        public void ReplicaId(Guid replicaId)
        {
            _options.ReplicaId = replicaId;
        }

        public void TransportType(TransportType transportType)
        {
            // Only Url maps to EsriTransportType.Url; Json and any other value become Embedded.
            _options.TransportType = transportType == ResourceObjects.TransportType.Url ? EsriTransportType.Url : EsriTransportType.Embedded;
        }

        public void CloseReplica(bool closeReplica)
        {
            _options.CloseReplica = closeReplica;
        }

        public void ReturnIdsForAdds(bool returnIdsForAdds)
        {
            _options.ReturnIdsForAdds = returnIdsForAdds;
        }

        public void ReturnAttachmentDataByUrl(bool returnAttachmentDataByUrl)
        {
            _options.ReturnAttachmentDataByUrl = returnAttachmentDataByUrl;
        }

        public void DataFormat(DataFormat dataFormat)
        {
            // Enums are matched by member name, so SQLite needs an EsriDataFormat member spelled
            // exactly "SQLite"; otherwise Enum.Parse throws ArgumentException.
            _options.DataFormat = (EsriDataFormat)Enum.Parse(typeof(EsriDataFormat), dataFormat.ToString());
        }

        public void SyncDirection(ReplicaSyncDirection syncDirection)
        {
            _options.SyncDirection = ToEsri(syncDirection);
        }

        /// <summary>
        /// The replica's generation (per-replica sync); null for per-layer sync.
        /// </summary>
        public void ReplicaServerGeneration(long? replicaServerGeneration)
        {
            _options.ReplicaServerGen = replicaServerGeneration;
        }

        /// <summary>
        /// The layers' generations (per-layer sync); null for per-replica sync.
        /// </summary>
        public void SyncLayers(LayerServerGeneration[] syncLayers)
        {
            // Call SyncDirection first: a layer without its own direction copies
            // _options.SyncDirection as it is now, and if that is unset it gets
            // EsriSyncDirection's default value. A null array stays null.
            _options.SyncLayers = syncLayers?.Select(l => new EsriLayerServerGeneration
            {
                LayerID = l.LayerId,
                ServerGen = l.ServerGen,
                SyncDirection = l.SyncDirection.HasValue ? ToEsri(l.SyncDirection.Value) : _options.SyncDirection.GetValueOrDefault()
            }).ToArray();
        }

        internal override IEnumerable<KeyValuePair<string, string>> GetParameters()
        {
            return _options.GetRequestParameters();
        }

        private static EsriSyncDirection ToEsri(ReplicaSyncDirection syncDirection)
        {
            // The match is case-sensitive, so Bidirectional needs an EsriSyncDirection member with
            // that exact name.
            return (EsriSyncDirection)Enum.Parse(typeof(EsriSyncDirection), syncDirection.ToString());
        }
    }
}

using System;
using System.Linq;
using System.Threading.Tasks;
using System.Xml;
using System.Xml.Linq;
using System.Xml.XPath;
using Dapper;
using EnsureThat;

using SolreTro.Contracts.GeodatabaseEntities;
using SolreTro.Contracts.Replication;
using EvreVex.Sync.Common.XmlLinq;

namespace EvreVex.Sync.IntegrationService.OfflineData
{
    /// <summary>
    /// Reads replica metadata from a SQLite geodatabase through the base class connection.
    /// </summary>
    internal class ReplicaReader : SQLiteReader, IReplicaReader
    {
        public ReplicaReader(string path) : base(path)
        {
        }

        /// <summary>
        /// Gets the SyncGenerationInfo from the Geodatabase
        /// </summary>
        public async Task<SyncGenerationInfo> ReadGenerationInfoAsync()
        {
            // The sync replica record's Definition XML carries the generation info.
            var syncReplicaRecord = await ReadSyncReplicaRecordAsync().ConfigureAwait(false);
            var replicaXDoc = XDocument.Parse(syncReplicaRecord.Definition);

            var syncGenerationInfo = new SyncGenerationInfo();
            LoadFromReplicaDefinition(syncGenerationInfo, replicaXDoc);
            
            return syncGenerationInfo;
        }

        /// <summary>
        /// Gets the ReplicaId from the Geodatabase
        /// </summary>
        public async Task<Guid> ReadReplicaIdAsync()
        {
            var syncReplicaRecord = await ReadSyncReplicaRecordAsync().ConfigureAwait(false);
            // Guid.Parse throws when the stored UUID is not a GUID.
            return Guid.Parse(syncReplicaRecord.UUID);
        }

        private async Task<GdbItem> ReadSyncReplicaRecordAsync()
        {
            // Selects the GDB_Items rows of the type given below. Single throws when the
            // geodatabase holds none or more than one.
            var gdbItems = await Connection.QueryAsync<GdbItem>(@"select ObjectID, UUID, Type, Name, Definition from GDB_Items where Type = @Type",
                new { Type = "{5B966567-FB87-4DDE-938B-B4B37423539D}" }).ConfigureAwait(false);

            return gdbItems.Single();
        }

        /// <summary>
        /// Populates SyncGenerationInfo from Geodatabase XML
        /// </summary>
        internal static void LoadFromReplicaDefinition(SyncGenerationInfo info, XDocument definition)
        {
            // Each element is looked up first as an unqualified path from the root. It falls back
            // to the ns-prefixed path, found at any depth, for definitions that use the schema
            // namespace.
            Ensure.That(info, "info").IsNotNull();
            Ensure.That(definition, "definition").IsNotNull();

            var navigator = definition.CreateNavigator();
            if (navigator.NameTable == null)
            {
                throw new Exception("NameTable not found in the XDocument");
            }

            var namespaceManager = new XmlNamespaceManager(navigator.NameTable);
            namespaceManager.AddNamespace("ns", "http://www.esri.com/schemas/ArcGIS/10.1");

            var replicaServerEl = definition.XPathSelectElement("GPSyncReplica/ReplicaServerGen", navigator) ??
                                  definition.XPathSelectElement("//ns:GPSyncReplica/ReplicaServerGen", namespaceManager);
            // For per-replica sync this is the final ServerGen. Per-layer sync overwrites it
            // below.
            info.ServerGen = replicaServerEl.ValueOrDefault<long>();

            var syncModelEl = definition.XPathSelectElement("GPSyncReplica/SyncModel", navigator) ??
                              definition.XPathSelectElement("//ns:GPSyncReplica/SyncModel", namespaceManager);
            var syncModel = ParseSyncModel(syncModelEl);
            
            if (syncModel == EsriSyncModel.PerLayer)
            {
                // This first attempt has no prefix, so it only matches datasets outside any
                // namespace. The prefixed query below is the fallback.
                var datasets = definition.XPathSelectElements("GPSyncReplica/GPSyncDatasets/GPSyncDataset", namespaceManager);
                if (datasets == null || !datasets.Any())
                {
                    datasets = definition.XPathSelectElements("//ns:GPSyncReplica/GPSyncDatasets/GPSyncDataset", namespaceManager);
                }

                var layers = datasets.Select(dataset => new SyncLayerGenerationInfo
                {
                    LayerID = dataset.Element("LayerID").ValueOrDefault<int>(),
                    Name = dataset.Element("DatasetName").ValueOrDefault<string>(""),
                    ServerGen = dataset.Element("ReplicaServerGen").ValueOrDefault<long>()
                });

                info.Layers = layers.ToArray();
                // Per-layer sync makes the overall ServerGen the highest layer generation. For
                // example, layers at 5, 9 and 7 give 9. Max throws when no dataset was found.
                info.ServerGen = info.Layers.Select(x => x.ServerGen).Max();
            }
        }

        /// <summary>
        /// Matches the two model names case-insensitively. Any other value, empty or missing,
        /// throws with the value in the message.
        /// </summary>
        private static EsriSyncModel ParseSyncModel(XElement element)
        {
            EsriSyncModel? syncModel = null;
            
            var syncModelVal = element.ValueOrDefault<string>();
            if (!string.IsNullOrEmpty(syncModelVal))
            {
                if (string.Equals(syncModelVal, "esriSyncModelPerReplica", StringComparison.OrdinalIgnoreCase))
                {
                    syncModel = EsriSyncModel.PerReplica;
                }
                else if (string.Equals(syncModelVal, "esriSyncModelPerLayer", StringComparison.OrdinalIgnoreCase))
                {
                    syncModel = EsriSyncModel.PerLayer;
                }
            }

            if (!syncModel.HasValue)
            {
                throw new Exception($"Failed to parse GPSyncReplica SyncModel: {syncModelVal}");
            }

            return syncModel.Value;
        }
    }
}

/*
 * Reads sync generation numbers from a delta file's SQLite tables through Dapper. The overall
 * server generation comes from GDB_DataChanges, and one entry per dataset from
 * GDB_DataChangesDatasets; both are combined into a SyncGenerationInfo.
 */
using System.Linq;
using Dapper;
using System.Collections.Generic;
using System.Threading.Tasks;
using SolreTro.Contracts.Replication;
using SolreTro.Contracts.GeodatabaseEntities;

namespace EvreVex.Sync.IntegrationService.OfflineData
{
    class DeltaReader : SQLiteReader, IDeltaReader
    {
        public DeltaReader(string path)
            : base(path)
        {
        }

        public async Task<SyncGenerationInfo> ReadGenerationInfoAsync()
        {
            // SingleOrDefault yields null when no row has ID 1, and the next lines dereference it,
            // so the file must hold that row; more than one matching row throws.
            var dataChange = await ReadDataChangeAsync();
            var genInfo = new SyncGenerationInfo();
            genInfo.ServerGen = dataChange.ServerGen;

            var dataChangeDatasets = await ReadDataChangesDatasetsAsync();
            if (dataChangeDatasets != null)
            {
                // Each dataset row maps to one layer entry carrying its layer id, name and server
                // generation.
                var layersInfo = dataChangeDatasets
                    .Select(dataset => new SyncLayerGenerationInfo()
                    {
                        LayerID = dataset.LayerId,
                        Name = dataset.Name,
                        ServerGen = dataset.ServerGen
                    }).ToArray();

                // A delta with no dataset rows reports null layers rather than an empty array.
                genInfo.Layers = layersInfo.Any() ? layersInfo : null;
            }

            return genInfo;
        }

        private async Task<GdbDataChange> ReadDataChangeAsync()
        {
            var sql = @"select * from GDB_DataChanges where ID = 1";
            var dataChanges = await Connection.QueryAsync<GdbDataChange>(sql);
            return dataChanges.SingleOrDefault();
        }

        private async Task<IEnumerable<GdbDataChangeDataset>> ReadDataChangesDatasetsAsync()
        {
            var sql = @"select * from GDB_DataChangesDatasets";
            return
                await Connection.QueryAsync<GdbDataChangeDataset>(sql);
        }
    }
}

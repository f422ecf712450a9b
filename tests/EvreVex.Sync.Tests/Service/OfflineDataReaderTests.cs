/*
 * Builds small SQLite geodatabase files in the temp folder that hold only the tables the readers
 * query, then checks what ReplicaReader and DeltaReader report. Replica writes one GDB_Items row
 * whose XML Definition holds a replica-level ReplicaServerGen of 4, the sync model, and dataset
 * elements made by Dataset. The theory checks how SetFilePathDataSource turns file URIs into
 * SQLite data sources.
 */
using System;
using System.Data.SQLite;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using Dapper;
using EvreVex.Sync.IntegrationService.OfflineData;
using EvreVex.Sync.IntegrationService.SQLiteExtensions;
using Xunit;

namespace EvreVex.Sync.Tests.Service
{
    public class OfflineDataReaderTests
    {
        private static readonly Guid ReplicaId = Guid.NewGuid();

        private static string Geodatabase(string sql, object values = null)
        {
            var path = Path.Combine(Path.GetTempPath(), Path.GetRandomFileName() + ".geodatabase");
            // The connection creates the file, Dapper runs the whole multi-statement script with
            // values bound to @-parameters, and disposing it closes the file before a reader opens
            // the path.
            using (var connection = new SQLiteConnection("Data Source=" + path))
            {
                connection.Execute(sql, values);
            }
            return path;
        }

        private static string Replica(string syncModel, string datasets)
        {
            return Geodatabase(
                "create table GDB_Items(ObjectID INTEGER PRIMARY KEY, UUID TEXT, Type TEXT, Name TEXT, Definition TEXT);" +
                "insert into GDB_Items(UUID, Type, Name, Definition) values (@Id, '{5B966567-FB87-4DDE-938B-B4B37423539D}', 'replica', @Definition)",
                new
                {
                    Id = ReplicaId.ToString("B"),
                    Definition = "<esri:GPSyncReplica xmlns:esri=\"http://www.esri.com/schemas/ArcGIS/10.1\"><ReplicaServerGen>4</ReplicaServerGen>" +
                                 $"<SyncModel>{syncModel}</SyncModel><GPSyncDatasets>{datasets}</GPSyncDatasets></esri:GPSyncReplica>"
                });
        }

        private static string Dataset(int layerId, string name, long gen)
        {
            return $"<GPSyncDataset><LayerID>{layerId}</LayerID><DatasetName>{name}</DatasetName><ReplicaServerGen>{gen}</ReplicaServerGen></GPSyncDataset>";
        }

        [Theory]
        [InlineData("file:///C:/data/replica.geodatabase", @"C:\data\replica.geodatabase")]
        [InlineData("file://server/share/replica.geodatabase", @"\\\\server\share\replica.geodatabase")]
        public void A_file_uri_to_a_drive_opens_the_drive_path_and_one_to_a_share_the_doubled_unc_path(string uri, string dataSource)
        {
            var builder = new SQLiteConnectionStringBuilder();

            builder.SetFilePathDataSource(uri);

            Assert.Equal(dataSource, builder.DataSource);
        }

        [Fact]
        public async Task A_per_replica_definition_gives_the_replica_generation_and_id()
        {
            using (var reader = new ReplicaReader(Replica("esriSyncModelPerReplica", Dataset(0, "Poles", 2))))
            {
                var info = await reader.ReadGenerationInfoAsync();

                // Under the per-replica model the replica-level generation 4 is reported, the
                // dataset's generation 2 is not, and no layers are listed.
                Assert.Equal(4, info.ServerGen);
                Assert.Null(info.Layers);
                Assert.Equal(ReplicaId, await reader.ReadReplicaIdAsync());
            }
        }

        [Fact]
        public async Task A_per_layer_definition_gives_each_layer_and_the_newest_generation()
        {
            using (var reader = new ReplicaReader(Replica("esriSyncModelPerLayer", Dataset(0, "Poles", 6) + Dataset(1, "Wires", 5))))
            {
                var info = await reader.ReadGenerationInfoAsync();

                // Under the per-layer model ServerGen is the highest layer generation (6 over 5),
                // not the replica-level 4.
                Assert.Equal(6, info.ServerGen);
                Assert.Equal(new[] { "0 Poles 6", "1 Wires 5" }, info.Layers.Select(l => $"{l.LayerID} {l.Name} {l.ServerGen}"));
            }
        }

        [Fact]
        public async Task A_delta_gives_its_server_generation_and_changed_layers()
        {
            // One change row at generation 8 and one changed dataset; the 'x' ReplicaGUID is not
            // checked by this test.
            var path = Geodatabase(
                "create table GDB_DataChanges(ID INTEGER PRIMARY KEY, ReplicaGUID TEXT, ServerGen INTEGER);" +
                "create table GDB_DataChangesDatasets(ID INTEGER PRIMARY KEY, Name TEXT, LayerId INTEGER, ServerGen INTEGER);" +
                "insert into GDB_DataChanges values (1, 'x', 8); insert into GDB_DataChangesDatasets values (1, 'Wires', 1, 8)");

            using (var reader = new DeltaReader(path))
            {
                var info = await reader.ReadGenerationInfoAsync();

                Assert.Equal(8, info.ServerGen);
                Assert.Equal("1 Wires 8", info.Layers.Select(l => $"{l.LayerID} {l.Name} {l.ServerGen}").Single());
            }
        }
    }
}

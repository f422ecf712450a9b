// Stand-in for Esri.ArcGISRuntime.Data.Geodatabase and the runtime core's feature cache behind it: opens a SQLite
// mobile geodatabase and applies a delta file to it (the layers' rows and the replica's generations).
using System;
using System.Collections.Generic;
using System.Data.SQLite;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using System.Xml.Linq;
using RuntimeCoreNet;

namespace Esri.ArcGISRuntime.Data
{
    /// <summary>
    /// A mobile geodatabase (SQLite) file.
    /// </summary>
    public sealed class Geodatabase
    {
        private readonly CoreFeatureCache m_cache;

        private Geodatabase(string path)
        {
            m_cache = new CoreFeatureCache(path);
        }

        internal CoreFeatureCache CoreFeatureCache
        {
            get { return m_cache; }
        }

        /// <summary>
        /// Opens the mobile geodatabase at <paramref name="path"/>; fails when it is missing or holds no GDB_Items.
        /// </summary>
        public static Task<Geodatabase> OpenAsync(string path)
        {
            return Task.Run(() =>
            {
                if (!File.Exists(path))
                {
                    throw new FileNotFoundException("Geodatabase not found", path);
                }

                using (var connection = CoreFeatureCache.Open(path))
                using (var command = new SQLiteCommand("select count(*) from GDB_Items", connection))
                {
                    command.ExecuteScalar();
                }

                return new Geodatabase(path);
            });
        }
    }
}

namespace RuntimeCoreNet
{
    /// <summary>
    /// The feature cache of an open geodatabase. No native cache is held: <c>_pNativeFeatureCache</c> stays zero.
    /// </summary>
    internal class CoreFeatureCache
    {
        private const string SyncReplicaType = "{5B966567-FB87-4DDE-938B-B4B37423539D}";

        private readonly string _path;
        private IntPtr _pNativeFeatureCache = IntPtr.Zero;

        internal CoreFeatureCache(string path)
        {
            _path = path;
        }

        internal static SQLiteConnection Open(string path)
        {
            var connection = new SQLiteConnection($"Data Source={path}");
            connection.Open();
            return connection;
        }

        /// <summary>
        /// Applies the delta file at <paramref name="deltaPath"/>: copies its rows into the layers' tables and raises
        /// the replica's generation (and each changed layer's) to the delta's.
        /// </summary>
        internal void SyncReplicaDatabase(string deltaPath)
        {
            using (var connection = Open(_path))
            {
                Execute(connection, "attach database @value as delta", deltaPath);
                using (var transaction = connection.BeginTransaction())
                {
                    var serverGen = Convert.ToInt64(Query(connection, "select ServerGen from delta.GDB_DataChanges where ID = 1").Single()[0]);
                    var layerGens = new Dictionary<long, long>();
                    foreach (var dataset in Query(connection, "select Name, LayerId, ServerGen from delta.GDB_DataChangesDatasets"))
                    {
                        var table = ((string)dataset[0]).Replace("\"", "\"\"");
                        var columns = string.Join(",", Query(connection, $"pragma delta.table_info(\"{table}\")").Select(c => $"\"{c[1]}\""));
                        Execute(connection, $"insert or replace into main.\"{table}\" ({columns}) select {columns} from delta.\"{table}\"");
                        layerGens[Convert.ToInt64(dataset[1])] = Convert.ToInt64(dataset[2]);
                    }

                    var replica = Query(connection, "select ObjectID, Definition from main.GDB_Items where Type = @value", SyncReplicaType).Single();
                    var definition = XDocument.Parse((string)replica[1]);
                    Raise(definition.Root.Element("ReplicaServerGen"), serverGen);
                    foreach (var dataset in definition.Root.Descendants("GPSyncDataset"))
                    {
                        long layerGen;
                        if (layerGens.TryGetValue((long)dataset.Element("LayerID"), out layerGen))
                        {
                            Raise(dataset.Element("ReplicaServerGen"), layerGen);
                        }
                    }

                    using (var command = new SQLiteCommand("update main.GDB_Items set Definition = @definition where ObjectID = @id", connection))
                    {
                        command.Parameters.AddWithValue("@definition", definition.ToString(SaveOptions.DisableFormatting));
                        command.Parameters.AddWithValue("@id", replica[0]);
                        command.ExecuteNonQuery();
                    }

                    transaction.Commit();
                }

                Execute(connection, "detach database delta");
            }
        }

        private static void Raise(XElement generation, long value)
        {
            generation.Value = Math.Max((long)generation, value).ToString();
        }

        private static void Execute(SQLiteConnection connection, string sql, string value = null)
        {
            using (var command = new SQLiteCommand(sql, connection))
            {
                command.Parameters.AddWithValue("@value", value);
                command.ExecuteNonQuery();
            }
        }

        private static List<object[]> Query(SQLiteConnection connection, string sql, string value = null)
        {
            using (var command = new SQLiteCommand(sql, connection))
            {
                command.Parameters.AddWithValue("@value", value);
                using (var reader = command.ExecuteReader())
                {
                    var rows = new List<object[]>();
                    while (reader.Read())
                    {
                        var row = new object[reader.FieldCount];
                        reader.GetValues(row);
                        rows.Add(row);
                    }

                    return rows;
                }
            }
        }
    }
}

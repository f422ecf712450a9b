using System;
using System.Data.SQLite;
using EvreVex.Sync.IntegrationService.SQLiteExtensions;

namespace EvreVex.Sync.IntegrationService.OfflineData
{
    /// <summary>
    ///     Opens a mobile geodatabase (SQLite) file read-only for the readers built on it; the connection is closed on dispose.
    /// </summary>
    internal abstract class SQLiteReader : IDisposable
    {
        /// <summary>
        /// The connection opens here, so a path that cannot be opened throws from the constructor
        /// rather than from the first query.
        /// </summary>
        protected SQLiteReader(string path)
        {
            var builder = new SQLiteConnectionStringBuilder { ReadOnly = true };
            builder.SetFilePathDataSource(path);

            Connection = new SQLiteConnection(builder.ConnectionString);
            Connection.Open();
        }

        /// <summary>
        /// The connection is open from construction until Dispose, and every query of a derived
        /// reader runs on it.
        /// </summary>
        protected SQLiteConnection Connection { get; }

        public void Dispose()
        {
            Connection.Dispose();
        }
    }
}

namespace SolreTro.Contracts.GeodatabaseEntities
{
    /// <summary>
    /// This class is used in deserialized response from sync related queries for the:
    /// - GDB_DataChangeDatasets table
    /// </summary>
    /// <remarks>
    /// Normally the view 'Gdb_DataChangeViews' incorporates the changes from both tables GDB_DataChangeDataSets and GDB_DataChangeInfo,
    /// however some databases are still missing this 'view' table and is missing a few columns from the respective proper sync tables:
    /// GDB_DataChangeDataSets and GDB_DataChangeDataSets, thus this class WIP.
    /// </remarks>.
    public class GdbDataChangeDataset
    {
        /// <summary>
        /// Property names follow the GDB_DataChangeDatasets column names.
        /// </summary>
        public int ID { get; set; }

        public string ParentDB { get; set; }

        public string ParentOwner { get; set; }

        public string Name { get; set; }

        /// <summary>
        /// TopoID is nullable because its column may be null.
        /// </summary>
        public int? TopoID { get; set; }

        public int LayerId { get; set; }

        /// <summary>
        /// A long generation number, the same width as ServerGen in the sync contracts.
        /// </summary>
        public long ServerGen { get; set; }
    }
}

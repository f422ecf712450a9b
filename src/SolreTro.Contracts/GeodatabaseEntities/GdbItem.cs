namespace SolreTro.Contracts.GeodatabaseEntities
{
    /// <summary>
    /// This class is used in deserialized response of the GDB_Items table that contains information about all the features in the container.
    /// </summary>
// ReSharper disable once InconsistentNaming
    public class GdbItem
    {
        /// <summary>
        /// Property names follow the GDB_Items column names.
        /// </summary>
        public long ObjectID { get; set; }

        public string UUID { get; set; }
        
        public string Type { get; set; }
        
        public string Name { get; set; }
        
        public string PhysicalName { get; set; }
        
        public string Path { get; set; }
        
        public string Url { get; set; }
        
        /// <summary>
        /// Nullable numeric columns map to nullable ints, so a missing value stays null rather than
        /// 0.
        /// </summary>
        public int? Properties { get; set; }
        
        /// <summary>
        /// Defaults and Shape hold the raw blob bytes with no decoding here.
        /// </summary>
        public byte[] Defaults { get; set; }
        
        public int? DatasetSubtype1 { get; set; }
        
        public int? DatasetSubtype2 { get; set; }
        
        public string DatasetInfo1 { get; set; }
        
        public string DatasetInfo2 { get; set; }
        
        /// <summary>
        /// Definition, Documentation and ItemInfo are kept as plain strings.
        /// </summary>
        public string Definition { get; set; }
        
        public string Documentation { get; set; }
        
        public string ItemInfo { get; set; }

        public byte[] Shape { get; set; }
    }
}

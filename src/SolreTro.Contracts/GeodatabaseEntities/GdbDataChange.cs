using System.ComponentModel;
using System.ComponentModel.DataAnnotations;


namespace SolreTro.Contracts.GeodatabaseEntities
{
    /// <summary>
    /// This class is used in deserialized response from sync related queries for the:
    /// - GDB_DataChangeInfo table
    /// </summary>
// ReSharper disable once InconsistentNaming
    public class GdbDataChange
    {
        /// <summary>
        /// Property names follow the GDB_DataChangeInfo column names.
        /// </summary>
        public int ID { get; set; }
        

        [StringLength(255)]
        public string ParentConnectionInfo { get; set; }

        /// <summary>
        /// DefaultValue is metadata only. It takes effect only where a serializer or tool reads it.
        /// </summary>
        [DefaultValue(0)]
        public int ParentID { get; set; }

        public string ReplicaGUID { get; set; }

        [DefaultValue(0)]
        public short ReplicaModelType { get; set; }

        [DefaultValue(0)]
        public int Major { get; set; }
        
        [DefaultValue(0)]
        public int Minor { get; set; }
        
        [DefaultValue(0)]
        public int Bugfix { get; set; }
        
        /// <summary>
        /// The generation columns may be null, so they are nullable here.
        /// </summary>
        public int? SourceGenStart { get; set; }
        
        public int? SourceGenEnd { get; set; }
        
        public int? TargetGen { get; set; }

        /// <summary>
        /// Server generations are held as long, as in the replication contracts.
        /// </summary>
        [StringLength(38)]
        public long ServerGen { get; set; }
    }
}

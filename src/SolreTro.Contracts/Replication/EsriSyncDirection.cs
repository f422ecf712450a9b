/*
 * Sync directions, written as the lowercase EnumMember strings none, bidirectional, upload,
 * download and snapshot.
 */
using System.Runtime.Serialization;

namespace SolreTro.Contracts.Replication
{
    public enum EsriSyncDirection
    {
        [EnumMember(Value = "none")]
        None,

        [EnumMember(Value = "bidirectional")]
        Bidirectional,

        [EnumMember(Value = "upload")]
        Upload,

        [EnumMember(Value = "download")]
        Download,

        [EnumMember(Value = "snapshot")]
        Snapshot
    }
}

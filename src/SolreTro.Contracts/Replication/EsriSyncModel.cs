/*
 * Sync model, written as perReplica or perLayer through EnumMember.
 */
using System.Runtime.Serialization;

namespace SolreTro.Contracts.Replication
{
    public enum EsriSyncModel
    {
        [EnumMember(Value = "perReplica")]
        PerReplica,

        [EnumMember(Value = "perLayer")]
        PerLayer
    }
}

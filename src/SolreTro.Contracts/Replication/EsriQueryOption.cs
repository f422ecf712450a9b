/*
 * Per-layer query options, written as the EnumMember strings default, none, useFilter and all.
 */
using System.Runtime.Serialization;

namespace SolreTro.Contracts.Replication
{
    public enum EsriQueryOption
    {
        [EnumMember(Value = "default")]
        Default,

        [EnumMember(Value = "none")]
        None,

        [EnumMember(Value = "useFilter")]
        UseFilter,

        [EnumMember(Value = "all")]
        All
    }
}

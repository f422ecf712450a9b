/*
 * Data formats, written as the lowercase EnumMember strings sqlite and json.
 */
using System.Runtime.Serialization;

namespace SolreTro.Contracts
{
    public enum EsriDataFormat
    {
        [EnumMember(Value = "sqlite")]
        SQLite,

        [EnumMember(Value = "json")]
        Json
    }
}

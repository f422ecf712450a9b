/*
 * A single edits upload format, written as its EnumMember string.
 */
using System.Runtime.Serialization;

namespace SolreTro.Contracts
{
    public enum EsriEditsUploadFormat
    {
        [EnumMember(Value = "sqlite")]
        SQLite
    }
}

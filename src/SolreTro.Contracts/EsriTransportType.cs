using System.Runtime.Serialization;

namespace SolreTro.Contracts
{
    /// <summary>
    /// Members go out as the full EnumMember strings, not as the short member names.
    /// </summary>
    public enum EsriTransportType
    {
        // ReSharper disable once InconsistentNaming
        [EnumMember(Value = "esriTransportTypeUrl")]
        Url,

        // ReSharper disable once InconsistentNaming
        [EnumMember(Value = "esriTransportTypeEmbedded")]
        Embedded
    }
}

using System.Runtime.Serialization;

namespace SolreTro.Contracts
{
    // ReSharper disable InconsistentNaming
    public enum EsriResponseFormat
    // ReSharper restore InconsistentNaming
    {
        /// <summary>
        /// The "f" parameter is sent as the EnumMember value, for example "json".
        /// </summary>
        [EnumMember(Value = "html")]
        Html,

        [EnumMember(Value = "json")]
        Json
    }
}

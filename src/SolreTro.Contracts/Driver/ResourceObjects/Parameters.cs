using System.Runtime.Serialization;
using SolreTro.Contracts.Spatial;

namespace SolreTro.Driver.ResourceObjects
{
    /// <summary>
    /// How a replica or delta is handed back.
    /// </summary>
    public enum TransportType
    {
        /// <summary>A URL to a file.</summary>
        [EnumMember(Value = "esriTransportTypeUrl")]
        Url,

        /// <summary>Embedded in the JSON answer.</summary>
        [EnumMember(Value = "esriTransportTypeEmbedded")]
        Json
    }

    /// <summary>
    /// The file format of a replica or delta.
    /// </summary>
    public enum DataFormat
    {
        /// <summary>A SQLite mobile geodatabase.</summary>
        [EnumMember(Value = "sqlite")]
        SQLite
    }

    /// <summary>
    /// Well-known spatial references.
    /// </summary>
    public static class SpatialReferences
    {
        public static EsriSpatialReference WebMercator
        {
            // Each get builds a new instance, so a caller may change the one it gets without
            // touching anyone else's. Both the wkid and the latest wkid are sent.
            get { return new EsriSpatialReference { WellknownId = 102100, LatestWellknownId = 3857 }; }
        }
    }
}

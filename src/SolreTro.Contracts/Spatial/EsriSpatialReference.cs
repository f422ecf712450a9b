using System;
using System.ComponentModel;
using System.Linq;
using Newtonsoft.Json;

namespace SolreTro.Contracts.Spatial
{
    /// <summary>
    /// Contains information on a spatial reference resource returned from ESRIs REST API.
    /// See: http://resources.arcgis.com/en/help/arcgis-rest-api/index.html#/Spatial_references/02r3000000r7000000/
    /// 
    /// This whole class is all kinds whacked, there are multiple 'wkid', Well-Known Identifier types, etc.
    /// </summary>
// ReSharper disable once InconsistentNaming
    // ReSharper disable once ClassNeverInstantiated.Global
    public class EsriSpatialReference
    {
        /// <summary>
        /// "wkid" is always written, even when it is 0.
        /// </summary>
        [JsonProperty("wkid")]
        public int WellknownId { get; set; }

        /// <summary>
        /// A value of 0 is treated as absent and left out when serializing.
        /// </summary>
        [JsonProperty("latestWkid", DefaultValueHandling = DefaultValueHandling.Ignore)]
        [DefaultValue(0)]
        public int LatestWellknownId { get; set; }

        /// <summary>
        /// Matches either identifier, so a reference found under its older or newer wkid compares
        /// equal.
        /// </summary>
        public bool Equals(int wkid)
        {
            return WellknownId == wkid || LatestWellknownId == wkid;
        }

        public bool EqualsAny(params int[] wkids)
        {
            // An empty list returns false.
            return wkids.Any(this.Equals);
        }
    }
}

using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using EvreVex.Sync.Contracts.Validation;
using System;
using System.Collections.Generic;
using System.ComponentModel.DataAnnotations;

//https://developers.arcgis.com/rest/services-reference/create-replica.htm

namespace EvreVex.Sync.Contracts.Parameters
{
    /// <summary>
    ///  Contains parameters for creating a geodatabase replica.
    /// </summary>
    public class CreateReplicaParameters
    {
        /// <summary>
        /// The URI of the feature service that the replica should be associated with.
        /// </summary>
        [Required][FeatureServiceUri]
        [Newtonsoft.Json.JsonProperty("featureServiceUri")]
        public Uri FeatureServiceUri { get; set; }

        /// <summary>
        /// The extents geometry used to generate the replica.
        /// </summary>
        [Required, NonEmptyJsonObject]
        [Newtonsoft.Json.JsonProperty("geometry")]
        public JObject Geometry { get; set; }

        /// <summary>
        /// A brief description of the replica.
        /// </summary>
        [Required(AllowEmptyStrings =false)]
        [Newtonsoft.Json.JsonProperty("description")]
        public string Description  { get; set; }

        /// <summary>
        /// The arcgis online refresh token.
        /// </summary>
        [Newtonsoft.Json.JsonProperty(AuthenticationConstants.EsriAuthenticationRefreshToken)]
        public string EsriAuthenticationRefreshToken { get; set; }

        /// <summary>
        /// The collection of ObjectIDs related to featureclasses that there was a request for their records to be copied completely.
        /// </summary>
        [Newtonsoft.Json.JsonProperty("includeAllRecords", NullValueHandling = NullValueHandling.Ignore)]
        public HashSet<Int32> IncludeAllRecords { get; set; }
    }
}

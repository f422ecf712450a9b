using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using EvreVex.Sync.Contracts.Validation;
using System.ComponentModel.DataAnnotations;

//https://developers.arcgis.com/rest/services-reference/create-replica.htm

namespace EvreVex.Sync.Contracts.Parameters
{
    /// <summary>
    ///  Contains parameters for updating a geodatabase replica.
    /// </summary>
    public class UpdateReplicaParameters
    {
        /// <summary>
        /// A brief description of the replica.
        /// </summary>
        [Required(AllowEmptyStrings =false)]
        [Newtonsoft.Json.JsonProperty("description")]
        public string Description  { get; set; }
    }
}

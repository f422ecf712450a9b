using EvreVex.Sync.Contracts.Resources;
using Newtonsoft.Json;

//https://developers.arcgis.com/rest/services-reference/create-package.htm

namespace EvreVex.Sync.Contracts.Parameters
{
    /// <summary>
    ///  Contains parameters for creating a geodatabase package.
    /// </summary>
    public class CreatePackageParameters
    {
        /// <summary>
        /// A description of this package; may be used to provide insight into its purpose and content.
        /// </summary>
        [Newtonsoft.Json.JsonProperty("description")]
        public string Description { get; set; }

        /// <summary>
        /// List of geodatabase replicas that are part of this package.
        /// </summary>
        [Newtonsoft.Json.JsonProperty("replicas")]
        public PackageReplicaRef[] Replicas { get; set; }

        /// <summary>
        /// List of tile packages that are part of this package.
        /// </summary>
        [Newtonsoft.Json.JsonProperty("tilepackages")]
        public PackageTilePackageRef[] TilePackages { get; set; }
    }
}

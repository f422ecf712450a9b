using PelsaVik.Services.Common.ResourceObjects;
using System;

namespace EvreVex.Sync.Contracts.Resources
{
    /// <summary>
    ///  Describes a geodatabase package; i.e. a collection of geodatabase artifacts.
    /// </summary>
    public class PackageResource : HypermediaResource
    {
        /// <summary>
        /// The unique identifier of this package.
        /// </summary>
        [Newtonsoft.Json.JsonProperty("id")]
        public Guid StorageId { get; set; }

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
        [Newtonsoft.Json.JsonProperty("tilePackages")]
        public PackageTilePackageRef[] TilePackages { get; set; }

        /// <summary>
        /// The time at which this package was created.
        /// </summary>
        [Newtonsoft.Json.JsonProperty("createdOn")]
        public DateTimeOffset? CreatedOn { get; set; }

        /// <summary>
        /// The user that created this package.
        /// </summary>
        [Newtonsoft.Json.JsonProperty("createdBy")]
        public string CreatedBy { get; set; }

        /// <summary>
        /// The time at which this package was last updated.
        /// </summary>
        [Newtonsoft.Json.JsonProperty("updatedOn")]
        public DateTimeOffset? UpdatedOn { get; set; }

        /// <inheritdoc />
        public override string LinkId => StorageId.ToString("D");
    }
}

using System;
using System.ComponentModel.DataAnnotations;
using Newtonsoft.Json;

namespace EvreVex.Sync.Contracts.Resources
{
    /// <summary>
    ///  Describes a tile package within a geodatabase package.
    /// </summary>
    public class PackageTilePackageRef
    {
        /// <summary>
        /// The unique identifier of the tile package.
        /// </summary>
        [Newtonsoft.Json.JsonProperty("id"), Required]
        public Guid Id { get; set; }
    }
}

using System;
using System.ComponentModel.DataAnnotations;
using Newtonsoft.Json;

namespace EvreVex.Sync.Contracts.Resources
{
    /// <summary>
    ///  A replica reference within a geodatabase package.
    /// </summary>
    public class PackageReplicaRef
    {
        /// <summary>
        /// The unique identifier of the replica.
        /// </summary>
        [Newtonsoft.Json.JsonProperty("id"), Required]
        public Guid Id { get; set; }
    }
}

using System;
using System.Diagnostics;
using Newtonsoft.Json;
using Newtonsoft.Json.Converters;

namespace EvreVex.Sync.Contracts.Resources
{
    /// <summary>
    ///  Describes a geodatabase sync delta.
    /// </summary>
    [DebuggerDisplay("Delta StorageId = {StorageId}")]
    public class DeltaResource : PelsaVik.Services.Common.ResourceObjects.HypermediaResource
    {
        /// <summary>
        /// The unique identifier for this delta.
        /// </summary>
        [Newtonsoft.Json.JsonProperty("id")]
        public Guid StorageId { get; set; }

        /// <summary>
        /// The unique identifier for the replica associated with this delta.
        /// </summary>
        [Newtonsoft.Json.JsonProperty("replicaStorageId")]
        public Guid ReplicaStorageId { get; set; }

        /// <summary>
        /// The name of the geodatabase associated with this delta.
        /// </summary>
        [Newtonsoft.Json.JsonProperty("geodatabaseName")]
        public string GeodatabaseName { get; set; }

        /// <summary>
        /// Describes the availablity of this delta.
        /// </summary>
        [Newtonsoft.Json.JsonProperty("availability")]
        [Newtonsoft.Json.JsonConverter(typeof(Newtonsoft.Json.Converters.StringEnumConverter))]
        public AvailabilityState Availability { get; set; }

        /// <summary>
        /// A link to the content associated with this resource, if available.
        /// This is only valid for named deltas (not anonymously generated deltas).
        /// </summary>
        [Newtonsoft.Json.JsonProperty("contentLocation")]
        public Uri ContentLocation { get; set; }

        /// <summary>
        /// If the availability state for this delta is <i>Error</i>, this property provides more detail about the error.
        /// </summary>
        [Newtonsoft.Json.JsonProperty("error", NullValueHandling = NullValueHandling.Ignore)]
        public string Error { get; set; }

        /// <summary>
        /// The time that the delta was created.
        /// </summary>
        [Newtonsoft.Json.JsonProperty("createdOn")]
        public DateTimeOffset? CreatedOn { get; set; }

        /// <summary>
        /// The user that created the delta.
        /// </summary>
        [Newtonsoft.Json.JsonProperty("createdBy")]
        public string CreatedBy { get; set; }

        /// <summary>
        /// Identifies the state of the geodatabase at the time of the delta.
        /// </summary>
        [Newtonsoft.Json.JsonProperty("generation")]
        public long? Generation { get; set; }

        /// <summary>
        /// The size (in bytes) of the delta package.
        /// </summary>
        [Newtonsoft.Json.JsonProperty("size")]
        public long Size { get; set; }

        /// <inheritdoc />
        public override string LinkId => StorageId.ToString("D");
    }
}

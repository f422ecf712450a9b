using System;
using System.Collections.Generic;
using System.Diagnostics;
using Newtonsoft.Json;
using Newtonsoft.Json.Converters;
using Newtonsoft.Json.Linq;

namespace EvreVex.Sync.Contracts.Resources
{
    /// <summary>
    ///  Describes a geodatabase replica.
    /// </summary>
    [DebuggerDisplay("Replica StorageId = {StorageId}")]
    public class ReplicaResource
        : PelsaVik.Services.Common.ResourceObjects.HypermediaResource
    {
        /// <summary>
        /// The unique identifier for this replica.
        /// </summary>
        [Newtonsoft.Json.JsonProperty("id")]
        public Guid StorageId { get; set; }

        /// <summary>
        /// The URI of the feature service that this replica is associated with.
        /// </summary>
        [Newtonsoft.Json.JsonProperty("featureServiceUri")]
        public Uri FeatureServiceUri { get; set; }

        /// <summary>
        /// The server generated unique identifier identifying this replica.
        /// </summary>
        [Newtonsoft.Json.JsonProperty("replicaId")]
        public Guid? ReplicaId { get; set; }

        /// <summary>
        /// The name of the geodatabase that this replica is based on.
        /// </summary>
        [Newtonsoft.Json.JsonProperty("geodatabaseName")]
        public string GeodatabaseName { get; set; }

        /// <summary>
        /// Identifies whether the replica artifact is available.
        /// </summary>
        [Newtonsoft.Json.JsonProperty("availability")]
        [Newtonsoft.Json.JsonConverter(typeof(Newtonsoft.Json.Converters.StringEnumConverter))]
        public AvailabilityState Availability { get; set; }

        /// <summary>
        /// A description of the replica; may be used to provide insight into the replica contents.
        /// </summary>
        [Newtonsoft.Json.JsonProperty("description")]
        public string Description { get; set; }

        /// <summary>
        /// The location to download the replica from.
        /// </summary>
        [Newtonsoft.Json.JsonProperty("contentLocation")]
        public Uri ContentLocation { get; set; }

        /// <summary>
        /// If the availability state for this replica is <i>Error</i>, this property provides more detail about the error.
        /// </summary>
        [Newtonsoft.Json.JsonProperty("error", NullValueHandling = NullValueHandling.Ignore)]
        public string Error { get; set; }

        /// <summary>
        /// The time that this replica artifact was generated.
        /// </summary>
        [Newtonsoft.Json.JsonProperty("createdOn")]
        public DateTimeOffset? CreatedOn { get; set; }

        /// <summary>
        /// The user that generated the replica artifact.
        /// </summary>
        [Newtonsoft.Json.JsonProperty("createdBy")]
        public string CreatedBy { get; set; }

        /// <summary>
        /// The collection of delta references associated with this replica.
        /// </summary>
        [Newtonsoft.Json.JsonProperty("deltas", NullValueHandling = NullValueHandling.Ignore)]
        public IList<DeltaResource> Deltas { get; set; }

        /// <summary>
        /// The size (in bytes) of the replica package.
        /// </summary>
        [Newtonsoft.Json.JsonProperty("size")]
        public long Size { get; set; }

        /// <summary>
        /// The aggregate size of the replica; i.e. sum(replica.Size, delta.Size).
        /// </summary>
        [Newtonsoft.Json.JsonProperty("aggregateSize")]
        public long AggregateSize { get; set; }

        /// <summary>
        /// When this replica artifact was last updated.
        /// </summary>
        [Newtonsoft.Json.JsonProperty("updatedOn")]
        public DateTimeOffset? UpdatedOn { get; set; }

        /// <summary>
        /// If there are enough resources to store this replica, this will have a value reflecting the generation of the GeodatabaseName.
        /// </summary>
        [Newtonsoft.Json.JsonProperty("generation")]
        public long? Generation { get; set; }

        /// <summary>
        /// The extents geometry used to generate the replica.
        /// </summary>
        [Newtonsoft.Json.JsonProperty("geometry")]
        public JObject Geometry { get; set; }

        /// <summary>
        /// The collection of ObjectIDs related to featureclasses that there was a request for their records to be copied completely.
        /// </summary>
        [Newtonsoft.Json.JsonProperty("includeAllRecords", NullValueHandling = NullValueHandling.Ignore)]
        public HashSet<Int32> IncludeAllRecords { get; set; }

        /// <inheritdoc />
        public override string LinkId => StorageId.ToString("D");
    }
}

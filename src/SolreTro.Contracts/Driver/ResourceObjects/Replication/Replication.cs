using System;
using System.Runtime.Serialization;
using Newtonsoft.Json;
using Newtonsoft.Json.Converters;

namespace SolreTro.Driver.ResourceObjects.Replication
{
    /// <summary>
    /// How a replica's generations are kept: <see cref="None"/> is one generation for the whole replica
    /// (ArcGIS's "perReplica", per geodatabase), <see cref="PerLayer"/> one per layer.
    /// </summary>
    public enum SyncModel
    {
        /// <summary>
        /// None is written and read as "perReplica", not "None". Renaming the member leaves the
        /// wire unchanged; changing the Value does not.
        /// </summary>
        [EnumMember(Value = "perReplica")]
        None,

        [EnumMember(Value = "perLayer")]
        PerLayer
    }

    /// <summary>
    /// The direction of a synchronization (ArcGIS's syncDirection).
    /// </summary>
    public enum ReplicaSyncDirection
    {
        Bidirectional
    }

    /// <summary>
    /// A query for a layer's rows in a replica.
    /// </summary>
    public class LayerQuery
    {
        /// <summary>
        /// With StringEnumConverter and the EnumMember value this is sent as the string "all", not
        /// as the number 0.
        /// </summary>
        [JsonProperty("queryOption")]
        [JsonConverter(typeof(StringEnumConverter))]
        public QueryOption QueryOption { get; set; }
    }

    /// <summary>
    /// Which rows of a layer go into a replica.
    /// </summary>
    public enum QueryOption
    {
        /// <summary>All rows, whatever the replica's geometry.</summary>
        [EnumMember(Value = "all")]
        All
    }

    /// <summary>
    /// The state of a createReplica or synchronizeReplica job.
    /// </summary>
    public enum ReplicaSyncStatus
    {
        GeodatabasePreparing,
        GeodatabaseProcessing,
        Complete,
        CompletedWithErrors,
        Failed
    }

    /// <summary>
    /// The status of a createReplica or synchronizeReplica job (its statusUrl).
    /// </summary>
    public class ReplicaJobStatus
    {
        [JsonProperty("replicaName")]
        public string ReplicaName { get; set; }

        /// <summary>
        /// Json.NET never reads this directly. The private StatusWord setter below fills it from
        /// "status".
        /// </summary>
        [JsonIgnore]
        public ReplicaSyncStatus Status { get; set; }

        /// <summary>
        /// Filled only through the private ResultUrlText setter from "resultUrl", and left null
        /// when that is absent or empty.
        /// </summary>
        [JsonIgnore]
        public Uri ResultUrl { get; set; }

        /// <summary>
        /// ArcGIS's status words: "Pending" before the job runs, "Completed", "CompletedWithErrors", "Failed" at its end,
        /// any other ("InProgress", "ExportingData", ...) while it runs.
        /// </summary>
        [JsonProperty("status")]
        private string StatusWord
        {
            set
            {
                // A null or unlisted word falls to default and reads as a running job
                // (GeodatabaseProcessing). It never reads as an end state.
                switch (value)
                {
                    case "Pending":
                        Status = ReplicaSyncStatus.GeodatabasePreparing;
                        break;
                    case "Completed":
                        Status = ReplicaSyncStatus.Complete;
                        break;
                    case "CompletedWithErrors":
                        Status = ReplicaSyncStatus.CompletedWithErrors;
                        break;
                    case "Failed":
                        Status = ReplicaSyncStatus.Failed;
                        break;
                    default:
                        Status = ReplicaSyncStatus.GeodatabaseProcessing;
                        break;
                }
            }
        }

        /// <summary>
        /// A job with nothing to hand back has no (or an empty) resultUrl.
        /// </summary>
        [JsonProperty("resultUrl")]
        private string ResultUrlText
        {
            // Only null and "" become null. Any other text goes to new Uri, which throws
            // UriFormatException for a relative or malformed value and so fails deserialization.
            set { ResultUrl = string.IsNullOrEmpty(value) ? null : new Uri(value); }
        }
    }
}

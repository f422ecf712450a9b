/*
 * Parameters for a replica sync request, turned into name/value pairs by RequestParameters through
 * JObject.FromObject, so the JsonProperty names and the null and default handling decide what is
 * sent. The constructor sets the defaults: a JSON response, an asynchronous run, a download
 * direction, URL transport and SQLite data. Optional members left null are omitted, and the flags
 * marked DefaultValueHandling.Ignore are omitted while false.
 */
using System;
using System.ComponentModel;
using Newtonsoft.Json;
using Newtonsoft.Json.Converters;
using Newtonsoft.Json.Linq;

namespace SolreTro.Contracts.Replication
{
    public class SynchronizeReplicaOptions : RequestParameters
    {
        public SynchronizeReplicaOptions()
        {
            ResponseFormat = EsriResponseFormat.Json;
            // Because async is dropped when false, setting this to false sends no async parameter
            // at all.
            Async = true;
            // Set SyncDirection to null to leave syncDirection out of the request.
            SyncDirection = EsriSyncDirection.Download;
 
            TransportType = EsriTransportType.Url;
            CloseReplica = false;
            ReturnIdsForAdds = false;
            ReturnAttachmentDataByUrl = false;
            DataFormat = EsriDataFormat.SQLite;
        }

        [JsonProperty("f")]
        [JsonConverter(typeof (StringEnumConverter))]
        public EsriResponseFormat ResponseFormat { get; set; }

        /// <summary>
        /// FromObject keeps this as a Guid token, so GetRequestParameters sends it in braced "B"
        /// form.
        /// </summary>
        [JsonProperty("replicaID")]
        public Guid ReplicaId { get; set; }

        [JsonProperty("replicaServerGen", NullValueHandling = NullValueHandling.Ignore)]
        public long? ReplicaServerGen { get; set; }

        [JsonProperty("transportType")]
        [JsonConverter(typeof (StringEnumConverter))]
        public EsriTransportType TransportType { get; set; }

        /// <summary>
        /// Omitted unless true, so closeReplica reaches the service only when closing is requested.
        /// </summary>
        [JsonProperty("closeReplica", DefaultValueHandling = DefaultValueHandling.Ignore)]
        [DefaultValue(false)]
        public bool CloseReplica { get; set; }

        [JsonProperty("returnIdsForAdds")]
        public bool ReturnIdsForAdds { get; set; }

        /// <summary>
        /// The array is sent as compact JSON text, and null omits the parameter.
        /// </summary>
        [JsonProperty("edits", NullValueHandling = NullValueHandling.Ignore)]
        public JArray Edits { get; set; }

        [JsonProperty("returnAttachmentsDataByUrl")]
        public bool ReturnAttachmentDataByUrl { get; set; }

        [JsonProperty("async", DefaultValueHandling = DefaultValueHandling.Ignore)]
        [DefaultValue(false)]
        public bool Async { get; set; }

        [JsonProperty("syncDirection", NullValueHandling = NullValueHandling.Ignore)]
        [JsonConverter(typeof (StringEnumConverter))]
        public EsriSyncDirection? SyncDirection { get; set; }

        /// <summary>
        /// If specified, the list of layers that need to be synchronized.
        /// </summary>
        [JsonProperty("syncLayers", NullValueHandling = NullValueHandling.Ignore)]
        public EsriLayerServerGeneration[] SyncLayers { get; set; }

        /// <summary>
        /// A Guid? that holds a value still becomes a Guid token, so it is also sent braced.
        /// </summary>
        [JsonProperty("editsUploadID", NullValueHandling = NullValueHandling.Ignore)]
        public Guid? EditsUploadId { get; set; }

        [JsonProperty("editsUploadFormat", NullValueHandling = NullValueHandling.Ignore)]
        [JsonConverter(typeof (StringEnumConverter))]
        public EsriEditsUploadFormat? EditsUploadFormat { get; set; }

        [JsonProperty("dataFormat")]
        [JsonConverter(typeof (StringEnumConverter))]
        public EsriDataFormat DataFormat { get; set; }

        /// <summary>
        /// Null omits rollbackOnFailure, while true or false is sent as the literal text.
        /// </summary>
        [JsonProperty("rollbackOnFailure", NullValueHandling = NullValueHandling.Ignore)]
        public bool? RollbackOnFailure { get; set; }
    }
}

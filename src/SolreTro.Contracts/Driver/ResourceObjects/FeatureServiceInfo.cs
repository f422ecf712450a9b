using System;
using System.Collections.Generic;
using Newtonsoft.Json;

namespace SolreTro.Driver.ResourceObjects
{
    /// <summary>
    /// A feature service's description (<c>FeatureServer?f=json</c>).
    /// </summary>
    public class FeatureServiceInfo
    {
        /// <summary>
        /// Null when the description omits it.
        /// </summary>
        [JsonProperty("syncCapabilities")]
        public SyncCapabilities SyncCapabilities { get; set; }

        /// <summary>
        /// The service's capabilities that this client knows of.
        /// </summary>
        [JsonIgnore]
        public FeatureServiceCapability[] Capabilities { get; set; }

        [JsonProperty("layers")]
        public LayerInfo[] Layers { get; set; }

        /// <summary>
        /// ArcGIS lists the capabilities comma separated, e.g. "Create,Query,Update,Editing,Sync".
        /// </summary>
        [JsonProperty("capabilities")]
        private string CapabilityList
        {
            set
            {
                var capabilities = new List<FeatureServiceCapability>();
                // A missing list gives an empty array rather than null.
                foreach (var name in (value ?? string.Empty).Split(','))
                {
                    FeatureServiceCapability capability;
                    // Names are trimmed and matched ignoring case, and unknown ones are dropped,
                    // so "Create, editing,Sync" gives [Editing].
                    if (Enum.TryParse(name.Trim(), true, out capability))
                    {
                        capabilities.Add(capability);
                    }
                }

                Capabilities = capabilities.ToArray();
            }
        }
    }

    /// <summary>
    /// The sync capabilities of a feature service.
    /// </summary>
    public class SyncCapabilities
    {
        [JsonProperty("supportsPerReplicaSync")]
        public bool SupportsPerReplicaSync { get; set; }
    }

    /// <summary>
    /// A layer of a feature service.
    /// </summary>
    public class LayerInfo
    {
        [JsonProperty("id")]
        public int Id { get; set; }
    }

    /// <summary>
    /// A capability of a feature service.
    /// </summary>
    public enum FeatureServiceCapability
    {
        /// <summary>
        /// Adding a member makes that capability name recognized when read.
        /// </summary>
        Editing
    }

    /// <summary>
    /// The answer to an asynchronous job's submission.
    /// </summary>
    public class JobResponse
    {
        /// <summary>
        /// CheckJobStatusAsync uses this URL as it is.
        /// </summary>
        [JsonProperty("statusUrl")]
        public Uri JobStatusUrl { get; set; }
    }
}

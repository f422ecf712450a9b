/*
 * Models one service's reported status as a hypermedia resource for Newtonsoft.Json. Its id and
 * link key come from the service, server and tenant names.
 */
using System;
using System.ComponentModel.DataAnnotations;
using Newtonsoft.Json;
using Newtonsoft.Json.Converters;
using Newtonsoft.Json.Linq;
using PelsaVik.Services.Common.ResourceObjects;

namespace PelsaVik.Services.Monitoring.Contracts.Resources
{
    public class ServiceStatusResource : HypermediaResource
    {
        #region Properties
        [JsonProperty("serviceName")]
        [Required]
        public string ServiceName { get; set; } = "";

        [JsonProperty("serverName")]
        [Required]
        public string ServerName { get; set; } = "";

        [JsonProperty("tenantId")]
        public string TenantId { get; set; } = "";
        #endregion

        /// <summary>
        /// Hypermedia links reuse the same composite key that is written as "id".
        /// </summary>
        public override string LinkId => Id;
        
        [JsonProperty("id")]
        public string Id => (ServiceName.ToLower() + "|" + ServerName.ToLower() + "|" + TenantId.ToLower());

        [JsonProperty("version")]
        [Required]
        [JsonConverter(typeof(VersionConverter))]
        public Version Version { get; set; }

        /// <summary>
        /// Left out of the JSON when null.
        /// </summary>
        [JsonProperty("error", NullValueHandling = NullValueHandling.Ignore)]
        public string Error { get; set; }

        [JsonProperty("updatedOn")]
        public DateTimeOffset UpdatedOn { get; set; }

        [JsonProperty("properties")]
        public JObject Properties { get; set; }

        #region Constructors
        public ServiceStatusResource() { }
        #endregion
    }
}

using System;
using Newtonsoft.Json;

namespace PelsaVik.Services.Common.ResourceObjects
{
    /// <summary>
    ///  A service that a tenant uses, by name, and where it is.
    /// </summary>
    public class ServiceResource
    {
        [JsonProperty("name")]
        public string Name { get; set; }

        [JsonProperty("url")]
        public Uri Url { get; set; }
    }
}

using Newtonsoft.Json;

namespace PelsaVik.Services.Common.ResourceObjects
{
    /// <summary>
    ///  Base of the resources that the services hand out; each one names the id its links are built from.
    /// </summary>
    public abstract class HypermediaResource
    {
        /// <summary>
        /// The identifier used when building the links of this resource.
        /// </summary>
        [JsonIgnore]
        public abstract string LinkId { get; }
    }
}

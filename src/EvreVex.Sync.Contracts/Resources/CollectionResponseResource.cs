using System.Collections.Generic;

namespace EvreVex.Sync.Contracts.Resources
{
    /// <summary>
    ///  Describes a simple collection (i.e. a JSON array) of entities (e.g. pending deltas).
    /// </summary>
    public class CollectionResponseResource<T>
        : PelsaVik.Services.Common.ResourceObjects.HypermediaResource
    {
        /// <inheritdoc />
        [Newtonsoft.Json.JsonProperty("values")]
        public System.Collections.Generic.IEnumerable<T> Values { get; set; }

        /// <inheritdoc />
        public override string LinkId
        {
            get
            {
                // A collection has no single identifier of its own. Item resources use their
                // StorageId instead.
                return string.Empty;
            }
        }
    }
}

/*
 * Holds a layer id, name and server generation, serialized under the keys id, name and serverGen.
 */
using System.Diagnostics;
using Newtonsoft.Json;

namespace SolreTro.Contracts.Replication
{
    [DebuggerDisplay("LayerID={LayerID}, LayerName={Name}, ServerGen={ServerGen}")]
    public class SyncLayerGenerationInfo
    {
        [JsonProperty("id")]
        public long LayerID { get; set; }

        [JsonProperty("name")]
        public string Name { get; set; }

        [JsonProperty("serverGen")]
        public long ServerGen { get; set; }

        /// <summary>
        /// Copies each field; because strings are immutable, changing the copy's members leaves the
        /// source unchanged.
        /// </summary>
        public SyncLayerGenerationInfo Copy()
        {
            return new SyncLayerGenerationInfo
            {
                LayerID = LayerID,
                Name = Name,
                ServerGen = ServerGen
            };
        }
    }
}

using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using Newtonsoft.Json;
using SolreTro.Driver.ResourceObjects.Replication;

namespace SolreTro.Contracts.Replication
{
    [DebuggerDisplay("ServerGen = {ServerGen}")]
    public class SyncGenerationInfo
    {
        [JsonProperty("serverGen")]
        public long ServerGen { get; set; }
        
        [JsonProperty("layers", NullValueHandling = NullValueHandling.Ignore)]
        public SyncLayerGenerationInfo[] Layers { get; set; }

        /// <summary>
        /// Updates replicaInfo in place. The replica generation is always overwritten. Layer
        /// generations change only when both sides have layer lists.
        /// </summary>
        public void OverwriteGenerationIDs(ReplicaInfo replicaInfo)
        {
            if (replicaInfo == null)
            {
                throw new ArgumentNullException("replicaInfo");
            }

            replicaInfo.ReplicaServerGen = this.ServerGen;

            // Duplicate layer ids in replicaInfo make ToDictionary throw. Because the replica
            // generation is already set, a throw leaves replicaInfo partly updated.
            if (this.Layers != null && replicaInfo.LayerServerGenerations != null)
            {
                // Turn the layer server gens into dictionary so that we can update the id's one by one.
                var layerServerGensById = replicaInfo.LayerServerGenerations.ToDictionary(sel => sel.LayerId);
                
                // Now go through the updated layer server gens and pathc the local ones.
                foreach (var layerUpdate in this.Layers)
                {
                    // Every layer id here must already exist in replicaInfo. An unknown id throws
                    // KeyNotFoundException.
                    var serverGenToPatch = layerServerGensById[layerUpdate.LayerID];

                    serverGenToPatch.ServerGen = layerUpdate.ServerGen;
                }
            }
        }

        /// <summary>
        /// Each layer is copied, so changes to the copy's layers leave this instance untouched.
        /// </summary>
        public SyncGenerationInfo Copy()
        {
            var copy = new SyncGenerationInfo
            {
                ServerGen = ServerGen
            };
            
            if (Layers != null)
            {
                copy.Layers = Layers.Select(layer => layer.Copy()).ToArray();
            }

            return copy;
        }

        /// <summary>
        /// Merges an array of generation infos into a new copy where each property if an integer is set to be the maximum and if an array the distinct combination.
        /// </summary>
        /// <param name="generations"></param>
        /// <returns></returns>
        public static SyncGenerationInfo Merge(IEnumerable<SyncGenerationInfo> generations)
        {
            if (generations == null)
            {
                throw new ArgumentNullException("generations");
            }

            // Stays null until a non-null generation is seen. Null, empty or all-null input
            // returns null.
            SyncGenerationInfo merged = null;
            // Sorted so the merged layers come out ordered by LayerID whatever the input order.
            var layerByID = new SortedDictionary<long, SyncLayerGenerationInfo>();

            // Example: {5, [1:3]} and {7, [1:9, 2:4]} merge to {7, [1:9, 2:4]}.
            foreach (var generation in generations.Where(g => g != null))
            {
                if(merged == null)
                {
                    merged = new SyncGenerationInfo();
                }

                // Merge the generation properties
                merged.ServerGen = Math.Max(merged.ServerGen, generation.ServerGen);
                
                // Merge the layer infos
                if (generation.Layers != null)
                {
                    foreach (var layer in generation.Layers)
                    {
                        SyncLayerGenerationInfo existing;

                        if (layerByID.TryGetValue(layer.LayerID, out existing))
                        {
                            existing.ServerGen = Math.Max(existing.ServerGen, layer.ServerGen);
                        }
                        else
                        {
                            // The layer is copied so that raising ServerGen later never changes
                            // the caller's objects. The first-seen Name is kept.
                            layerByID.Add(layer.LayerID, layer.Copy());
                        }
                    }
                }
            }

            // Layers stays null rather than empty when no input had layers.
            if (merged != null && layerByID.Any())
            {
                merged.Layers = layerByID.Values.ToArray();
            }

            return merged;
        }
    }
}

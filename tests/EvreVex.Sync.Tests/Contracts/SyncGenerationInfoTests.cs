/*
 * Checks SyncGenerationInfo.Merge, which combines several generation snapshots, and
 * OverwriteGenerationIDs, which writes a snapshot's generations onto a ReplicaInfo.
 */
using SolreTro.Contracts.Replication;
using SolreTro.Driver.ResourceObjects.Replication;
using Xunit;

namespace EvreVex.Sync.Tests.Contracts
{
    public class SyncGenerationInfoTests
    {
        [Fact]
        public void Merge_takes_the_highest_generation_of_each_layer_and_of_the_replica()
        {
            var a = new SyncGenerationInfo { ServerGen = 5, Layers = new[] { new SyncLayerGenerationInfo { LayerID = 0, ServerGen = 5 } } };
            var b = new SyncGenerationInfo { ServerGen = 3, Layers = new[] { new SyncLayerGenerationInfo { LayerID = 0, ServerGen = 7 }, new SyncLayerGenerationInfo { LayerID = 1, ServerGen = 2 } } };

            // Trace: the null is skipped, and the replica ServerGen is max(5, 3) = 5. Layer 0 is
            // max(5, 7) = 7, and layer 1 appears only in b and keeps 2. The merged layers come out
            // as layer 0 then layer 1, and a's layer still reads 5, so Merge does not write into
            // its inputs.
            var merged = SyncGenerationInfo.Merge(new[] { a, null, b });

            Assert.Equal(5, merged.ServerGen);
            Assert.Equal(new long[] { 7, 2 }, new[] { merged.Layers[0].ServerGen, merged.Layers[1].ServerGen });
            Assert.Equal(5, a.Layers[0].ServerGen);
        }

        [Fact]
        public void Merge_of_nothing_is_null()
        {
            // A list holding only nulls merges to null, not to an empty snapshot.
            Assert.Null(SyncGenerationInfo.Merge(new SyncGenerationInfo[] { null }));
        }

        [Fact]
        public void OverwriteGenerationIDs_patches_the_replica_and_its_layers()
        {
            var replica = new ReplicaInfo { ReplicaServerGen = 1, LayerServerGenerations = new[] { new LayerServerGeneration { LayerId = 3, ServerGen = 1 } } };
            var generation = new SyncGenerationInfo { ServerGen = 9, Layers = new[] { new SyncLayerGenerationInfo { LayerID = 3, ServerGen = 8 } } };

            // The replica generation becomes 9, and the layer whose LayerId equals the snapshot's
            // LayerID 3 takes 8.
            generation.OverwriteGenerationIDs(replica);

            Assert.Equal(9, replica.ReplicaServerGen);
            Assert.Equal(8, replica.LayerServerGenerations[0].ServerGen);
        }
    }
}

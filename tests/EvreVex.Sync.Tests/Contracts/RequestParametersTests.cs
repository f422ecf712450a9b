/*
 * Checks how SynchronizeReplicaOptions turns into the form-encoded query string for ArcGIS
 * synchronizeReplica, including the defaults it adds unasked and the parameters it leaves out.
 */
using System;
using SolreTro.Contracts;
using SolreTro.Contracts.Replication;
using Xunit;

namespace EvreVex.Sync.Tests.Contracts
{
    public class RequestParametersTests
    {
        [Fact]
        public void SynchronizeReplicaOptions_become_an_ArcGIS_query_string()
        {
            var options = new SynchronizeReplicaOptions
            {
                ReplicaId = new Guid("6c8c8a2e-4a4b-4c53-9f3c-3b9f2a3d1e7f"),
                ReplicaServerGen = 12,
                SyncLayers = new[] { new EsriLayerServerGeneration { LayerID = 1, ServerGen = 3, SyncDirection = EsriSyncDirection.Bidirectional } }
            };

            // Only ReplicaId, ReplicaServerGen and SyncLayers are set; f, transportType,
            // returnIdsForAdds, returnAttachmentsDataByUrl, async, syncDirection and dataFormat
            // come from the options' defaults. The id is sent in braces, encoded as %7B and %7D.
            // SyncLayers is written as JSON with lower-case names and enum words, then
            // URL-encoded.
            var query = options.ToUrlQueryString();

            Assert.Equal(
                "f=json&replicaID=%7B6c8c8a2e-4a4b-4c53-9f3c-3b9f2a3d1e7f%7D&replicaServerGen=12&transportType=esriTransportTypeUrl" +
                "&returnIdsForAdds=false&returnAttachmentsDataByUrl=false&async=true&syncDirection=download" +
                "&syncLayers=%5B%7B%22id%22%3A1%2C%22serverGen%22%3A3%2C%22syncDirection%22%3A%22bidirectional%22%7D%5D&dataFormat=sqlite",
                query);
        }

        [Fact]
        public void Unset_optional_parameters_are_left_out()
        {
            // Optional parameters set to false or null are omitted rather than sent as false or
            // empty, and replicaServerGen is omitted when never set.
            var query = new SynchronizeReplicaOptions { Async = false, SyncDirection = null, CloseReplica = false }.ToUrlQueryString();

            Assert.DoesNotContain("async", query);
            Assert.DoesNotContain("syncDirection", query);
            Assert.DoesNotContain("closeReplica", query);
            Assert.DoesNotContain("replicaServerGen", query);
        }
    }
}

/*
 * Checks the form parameters that the replication request builders emit, turning each request's
 * GetParameters output into a dictionary and asserting on single keys. Create requests take their
 * layer list and sync model from the FeatureServiceInfo passed to SetupFor. Synchronize requests
 * send either one replica-wide generation or per-layer generations, depending on which of
 * ReplicaServerGeneration and SyncLayers is given a value. Options that are not set are checked as
 * missing keys, not as empty values.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Newtonsoft.Json.Linq;
using SolreTro.Driver.FeatureService;
using SolreTro.Driver.ResourceObjects;
using SolreTro.Driver.ResourceObjects.Replication;
using Xunit;

namespace EvreVex.Sync.Tests.Driver
{
    public class FeatureServiceRequestTests
    {
        /// <summary>
        /// A fixed replica id, so the braced form expected in replicaID can be written literally in
        /// the assertions.
        /// </summary>
        static readonly Guid ReplicaId = Guid.Parse("8d3c7d1e-5d0b-4a63-9f0e-2b1f6a0c9e41");

        /// <summary>
        /// ToDictionary throws on a repeated key, so a request that emitted the same parameter
        /// twice fails the test here instead of keeping one value.
        /// </summary>
        static Dictionary<string, string> Parameters(SolreTro.Driver.Request request)
        {
            return request.GetParameters().ToDictionary(p => p.Key, p => p.Value);
        }

        /// <summary>
        /// Builds a service with layers 0 and 2; perReplica sets the capability that decides which
        /// syncModel the create request is expected to send.
        /// </summary>
        static FeatureServiceInfo Service(bool perReplica)
        {
            return new FeatureServiceInfo
            {
                Layers = new[] { new LayerInfo { Id = 0 }, new LayerInfo { Id = 2 } },
                SyncCapabilities = new SyncCapabilities { SupportsPerReplicaSync = perReplica }
            };
        }

        [Fact]
        public void CreateReplica_asks_async_for_the_services_layers_in_its_sync_model_with_the_layer_queries()
        {
            var request = new CreateReplicaRequest();
            request.TransportType(TransportType.Url);
            request.ReturnAttachmentsDataByUrl(false);
            request.DataFormat(DataFormat.SQLite);
            request.Geometry(JToken.Parse("{\"xmin\":1,\"ymin\":2,\"xmax\":3,\"ymax\":4,\"spatialReference\":{\"wkid\":102100}}"));
            request.OutSpatialReference(SpatialReferences.WebMercator);
            request.SetupFor(Service(perReplica: true));
            // Queries are given only for layer 2, yet layers is expected as "0,2": the list comes
            // from the service passed to SetupFor, not from the query keys.
            request.LayerQueries(new HashSet<int> { 2 }.ToDictionary(k => k, e => new LayerQuery { QueryOption = QueryOption.All }));

            var p = Parameters(request);

            Assert.Equal("json", p["f"]);
            Assert.Equal("true", p["async"]);
            Assert.Equal("esriTransportTypeUrl", p["transportType"]);
            Assert.Equal("false", p["returnAttachmentsDataByUrl"]);
            Assert.Equal("sqlite", p["dataFormat"]);
            Assert.Equal("esriGeometryEnvelope", p["geometryType"]);
            Assert.Equal(1, (int)JObject.Parse(p["geometry"])["xmin"]);
            // inSR is the spatialReference embedded in the geometry, serialised on its own;
            // replicaSR adds latestWkid 3857 from SpatialReferences.WebMercator.
            Assert.Equal("{\"wkid\":102100}", p["inSR"]);
            Assert.Equal("{\"wkid\":102100,\"latestWkid\":3857}", p["replicaSR"]);
            Assert.Equal("0,2", p["layers"]);
            Assert.Equal("perReplica", p["syncModel"]);
            Assert.Equal("{\"2\":{\"queryOption\":\"all\"}}", p["layerQueries"]);
        }

        [Fact]
        public void CreateReplica_syncs_per_layer_where_the_service_has_no_per_replica_sync_and_names_a_polygons_type()
        {
            var request = new CreateReplicaRequest();
            // A geometry with rings and no spatialReference, so the expected type is polygon and
            // no inSR is sent.
            request.Geometry(JToken.Parse("{\"rings\":[[[0,0],[0,1],[1,1],[0,0]]]}"));
            request.SetupFor(Service(perReplica: false));

            var p = Parameters(request);

            Assert.Equal("perLayer", p["syncModel"]);
            Assert.Equal("esriGeometryPolygon", p["geometryType"]);
            Assert.False(p.ContainsKey("inSR"));
            Assert.False(p.ContainsKey("layerQueries"));
        }

        [Fact]
        public void SynchronizeReplica_per_replica_sends_the_replica_generation_and_no_layers()
        {
            var request = new SynchronizeReplicaRequest();
            request.ReplicaId(ReplicaId);
            request.TransportType(TransportType.Json);
            request.CloseReplica(false);
            request.ReturnIdsForAdds(false);
            request.ReturnAttachmentDataByUrl(false);
            request.DataFormat(DataFormat.SQLite);
            request.SyncDirection(ReplicaSyncDirection.Bidirectional);
            request.ReplicaServerGeneration(12);
            // A null layer list together with a server generation selects the per-replica form.
            request.SyncLayers(null);

            var p = Parameters(request);

            Assert.Equal("{8d3c7d1e-5d0b-4a63-9f0e-2b1f6a0c9e41}", p["replicaID"]);
            Assert.Equal("12", p["replicaServerGen"]);
            Assert.Equal("bidirectional", p["syncDirection"]);
            // TransportType.Json is expected to go out under the embedded transport name.
            Assert.Equal("esriTransportTypeEmbedded", p["transportType"]);
            Assert.Equal("sqlite", p["dataFormat"]);
            Assert.Equal("true", p["async"]);
            Assert.Equal("json", p["f"]);
            Assert.False(p.ContainsKey("syncLayers"));
            // CloseReplica(false) is expected to leave the parameter out instead of sending false.
            Assert.False(p.ContainsKey("closeReplica"));
        }

        [Fact]
        public void SynchronizeReplica_per_layer_sends_each_layers_generation_and_direction_and_no_replica_generation()
        {
            var request = new SynchronizeReplicaRequest();
            request.ReplicaId(ReplicaId);
            // A null server generation drops replicaServerGen, which leaves the layer list as the
            // only source of generations.
            request.ReplicaServerGeneration(null);
            request.SyncLayers(new[]
            {
                new LayerServerGeneration { LayerId = 0, ServerGen = 5, SyncDirection = ReplicaSyncDirection.Bidirectional },
                new LayerServerGeneration { LayerId = 2, ServerGen = 7 }
            });

            var p = Parameters(request);

            Assert.False(p.ContainsKey("replicaServerGen"));
            Assert.Equal("[{\"id\":0,\"serverGen\":5,\"syncDirection\":\"bidirectional\"},{\"id\":2,\"serverGen\":7,\"syncDirection\":\"download\"}]", p["syncLayers"]);
        }

        [Fact]
        public void UnregisterReplica_names_the_replica()
        {
            var request = new UnregisterReplicaRequest();
            request.ReplicaId(ReplicaId);

            // Dictionary equality means exactly these two parameters, so any extra default
            // parameter would fail the test.
            Assert.Equal(new Dictionary<string, string> { ["f"] = "json", ["replicaID"] = "{8d3c7d1e-5d0b-4a63-9f0e-2b1f6a0c9e41}" }, Parameters(request));
        }
    }
}

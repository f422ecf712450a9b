using System.Collections.Generic;
using System.Linq;
using Newtonsoft.Json.Linq;
using SolreTro.Contracts.Spatial;
using SolreTro.Driver.ResourceObjects;
using SolreTro.Driver.ResourceObjects.Replication;

namespace SolreTro.Driver.FeatureService
{
    /// <summary>
    /// The parameters of an asynchronous createReplica request.
    /// </summary>
    public class CreateReplicaRequest : Request
    {
        /// <summary>
        /// Always sent, so createReplica runs as a job whose answer carries a statusUrl.
        /// </summary>
        private readonly Dictionary<string, string> _parameters = new Dictionary<string, string>
        {
            ["f"] = "json",
            ["async"] = "true"
        };

        /// <summary>
        /// Each setter overwrites its parameter, so the last call wins.
        /// </summary>
        public void TransportType(TransportType transportType)
        {
            _parameters["transportType"] = ToParameter(transportType);
        }

        public void ReturnAttachmentsDataByUrl(bool returnAttachmentsDataByUrl)
        {
            _parameters["returnAttachmentsDataByUrl"] = ToParameter(returnAttachmentsDataByUrl);
        }

        public void DataFormat(DataFormat dataFormat)
        {
            _parameters["dataFormat"] = ToParameter(dataFormat);
        }

        /// <summary>
        /// The area of the replica (an Esri JSON envelope, polygon or point); its type and spatial reference go along.
        /// </summary>
        public void Geometry(JToken geometry)
        {
            _parameters["geometry"] = ToParameter(geometry);
            // The type follows from the keys: "rings" means polygon, "x" means point, and anything
            // else, such as xmin/ymin/xmax/ymax, means envelope.
            _parameters["geometryType"] = geometry["rings"] != null ? "esriGeometryPolygon"
                : geometry["x"] != null ? "esriGeometryPoint" : "esriGeometryEnvelope";
            // Without a spatialReference, inSR is not sent, unless an earlier call set it.
            if (geometry["spatialReference"] != null)
            {
                _parameters["inSR"] = ToParameter(geometry["spatialReference"]);
            }
        }

        public void OutSpatialReference(EsriSpatialReference spatialReference)
        {
            _parameters["replicaSR"] = ToParameter(spatialReference);
        }

        /// <summary>
        /// Fills what the service implies: all its layers, and its sync model (per replica when it supports it).
        /// </summary>
        public void SetupFor(FeatureServiceInfo serviceInfo)
        {
            // Layer ids 0, 1 and 5 give "0,1,5". SyncCapabilities and Layers must be present in
            // the service description.
            _parameters["layers"] = string.Join(",", serviceInfo.Layers.Select(l => l.Id));
            _parameters["syncModel"] = ToParameter(serviceInfo.SyncCapabilities.SupportsPerReplicaSync ? SyncModel.None : SyncModel.PerLayer);
        }

        /// <summary>
        /// The queries of the layers, by layer id.
        /// </summary>
        public void LayerQueries(Dictionary<int, LayerQuery> layerQueries)
        {
            // Serialized as a JSON object keyed by id as text, such as {"0": {...}}.
            _parameters["layerQueries"] = ToParameter(layerQueries);
        }

        internal override IEnumerable<KeyValuePair<string, string>> GetParameters()
        {
            return _parameters;
        }
    }
}

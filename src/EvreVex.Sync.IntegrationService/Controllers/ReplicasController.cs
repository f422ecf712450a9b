using System;
using System.Net;
using System.Net.Http;
using System.Net.Http.Headers;
using System.Web.Http;
using System.Web.Http.Cors;
using log4net;
using PelsaVik.Services.Common.ASPNet.Security;
using EvreVex.Sync.Common.Extensions;
using EvreVex.Sync.Common.Storage;
using EvreVex.Sync.IntegrationService.HelperClasses;
using EvreVex.Sync.IntegrationService.Infrastructure;
using EvreVex.Sync.IntegrationService.Security;
using EvreVex.Sync.Messages.Commands;

namespace EvreVex.Sync.IntegrationService.Controllers
{
    /// <summary>
    /// Represents the routes related to replicas.
    /// </summary>
    public class ReplicasController : ApiController
    {
        private readonly IStorageHelper _storageHelper;

        /// <summary>
        /// Instantiates a new instance of the <see cref="ReplicasController"/> class.
        /// </summary>
        public ReplicasController(IStorageHelper storageHelper)
        {
            _storageHelper = storageHelper;
        }
        
        /// <summary>
        /// Used by Page clients to fetch the replica data for export purposes.
        /// </summary>
        [Route("api/replicas/{replicaStorageId}/{genid}", Name = "GetReplica")]
        [AuthorizePrivilege(MobileSyncIntegrationServicePrivileges.DownloadReplica)]
        public HttpResponseMessage GetReplica(Guid replicaStorageId, long genId = 0)
        {
            // The replica's directory holds redirect data that records the latest generation.
            var replicaDirPath = _storageHelper.BuildReplicaDirectoryPath(replicaStorageId);
            var redirectData = _storageHelper.GetReplicaRedirect(replicaDirPath);

            var latestLongGenId = redirectData.LatestReplicaGenId;
            // A request for an older generation, including the default 0, gets a 301 to the latest
            // generation's link. An equal or higher genId is served directly.
            if (genId < latestLongGenId)
            {
                var msgResponse = Request.CreateResponse(HttpStatusCode.MovedPermanently);
                var location = _storageHelper.BuildReplicaHttpLink(replicaStorageId, latestLongGenId);

                msgResponse.Headers.Location = location;
                return msgResponse;
            }

            // The gzipped file for the requested generation is what gets streamed.
            var zippedFile = _storageHelper.BuildFullZippedReplicaPath(replicaStorageId, genId);
            return this.ProgressiveDownload(zippedFile);
        }

        /// <summary>
        /// Used by Page clients to fetch the delta data for export purposes.
        /// </summary>
        [Route("api/replicas/{replicaStorageId}/deltas/{genId}", Name = "GetDelta")]
        [AuthorizePrivilege(MobileSyncIntegrationServicePrivileges.DownloadReplica)]
        public HttpResponseMessage GetDelta(Guid replicaStorageId, long genId)
        {
            // Deltas have no redirect step. The exact generation asked for is served.
            var deltaFile = _storageHelper.BuildFullZippedDeltaPath(replicaStorageId, genId);
            return this.ProgressiveDownload(deltaFile);
        }
    }
}

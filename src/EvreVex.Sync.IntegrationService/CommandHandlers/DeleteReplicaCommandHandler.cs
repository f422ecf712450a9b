/*
 * Handles a delete-replica command in three steps. It removes the replica's local directory,
 * unregisters the replica on the feature service when an id and URI are present, and then
 * publishes a replica-deleted event. Local deletion failures and ArcGIS errors during
 * unregistration are only logged as warnings, so the event is still published after partial
 * cleanup. Any other exception thrown during unregistration escapes the handler before publishing.
 */
using System;
using System.Configuration;
using System.IdentityModel.Tokens.Jwt;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using log4net;
using Nimbus;
using Nimbus.Handlers;
using SolreTro.Contracts.Replication;
using SolreTro.Driver;
using SolreTro.Driver.Authentication;
using SolreTro.Driver.FeatureService;
using PelsaVik.Services.Common.Security;
using EvreVex.Sync.Common;
using EvreVex.Sync.Common.Logging;
using EvreVex.Sync.Common.Storage;
using EvreVex.Sync.IntegrationService.Extentions;
using EvreVex.Sync.Messages.Commands;
using EvreVex.Sync.Messages.Events;

namespace EvreVex.Sync.IntegrationService.CommandHandlers
{
    public class DeleteReplicaCommandHandler : IHandleCommand<DeleteReplicaCommand>
    {
        readonly ILog _log;
        readonly IBus _bus;
        readonly ArcGisClient _arcGisClient;
        readonly IStorageHelper _storageHelper;
        readonly ITenantInfoProvider _tenantInfoProvider;

        public DeleteReplicaCommandHandler(ILog log, IBus bus, ArcGisClient arcGisClient, IStorageHelper storageHelper, ITenantInfoProvider tenantInfoProvider)
        {
            _log = log;
            _bus = bus;
            _arcGisClient = arcGisClient;
            _storageHelper = storageHelper;
            _tenantInfoProvider = tenantInfoProvider;
        }

        public async Task Handle(DeleteReplicaCommand command)
        {
            _log.Handling(command);

            // Catches every exception so that a local failure blocks neither unregistration nor
            // the event.
            try
            {
                DeleteReplicaDirectory(command.StorageId, GetGeneration(command.GenInfo));
            }
            catch (Exception ex)
            {
                _log.Warn($"Unable to fully delete local content for replica {command.ReplicaId}.", ex);
            }

            // Unregistration needs both a replica id and a service URI; without either, only local
            // cleanup runs.
            if (command.ReplicaId.HasValue && command.FeatureServiceUri != null)
            {
                try
                {
                    var organizationName = ConfigurationManager.AppSettings["OrganizationName"];

                    var tenantInfo = _tenantInfoProvider.GetTenantInfo(organizationName);
                    var jwt = new JwtSecurityToken(command.Jwt);
                    var refreshToken = jwt.Claims.FirstOrDefault(c => c.Type == "esriAuthenticationRefreshToken")?.Value;
                    var authenticator = new EsriPortalAuthenticator(_arcGisClient, tenantInfo, refreshToken);

                    await _arcGisClient.FeatureService.UnregisterReplicaAsync(command.FeatureServiceUri,
                        r =>
                        {
                            r.UseIfHasRefreshToken(authenticator);
                            r.ReplicaId(command.ReplicaId);
                        });
                }
                catch (ArcGisException ex)
                {
                    _log.Warn($"Unable to unregister replica {command.ReplicaId} from server {command.FeatureServiceUri}", ex);
                }
            }

            var evt = command.CopyToNew<ReplicaDeletedEvent>();

            await _bus.Publish(evt);
        }

        /// <summary>
        /// Deletes the whole parent directory of the built replica path recursively, not just the
        /// file; a missing directory is skipped.
        /// </summary>
        void DeleteReplicaDirectory(Guid storageId, long genId)
        {
            var fi = new FileInfo(_storageHelper.BuildFullReplicaPath(storageId, genId));

            var dir = fi.Directory;
            if (dir != null && dir.Exists)
            {
                dir.Delete(true);
            }
        }

        /// <summary>
        /// Null generation info maps to generation 0, so a path is still built and deletion is
        /// still attempted.
        /// </summary>
        long GetGeneration(SyncGenerationInfo genInfo)
        {
            return genInfo == null ? 0 : genInfo.ServerGen;
        }
    }
}

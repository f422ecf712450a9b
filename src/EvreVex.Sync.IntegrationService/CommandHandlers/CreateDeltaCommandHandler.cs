/*
 * Starts an ArcGIS server job that builds a delta for an existing replica, and hands that job to
 * the polling handler. Handle resolves the tenant and refresh token, checks the feature service,
 * and fetches the replica info. It then applies the command's GenInfo to that info and sends a
 * synchronize request, with parameters chosen by the replica's sync model. The returned job status
 * URL goes into an AwaitDeltaCommand sent thirty seconds later, which starts the polling loop. A
 * command without GenInfo throws a ValidationException before any sync request is made.
 */
using System.Configuration;
using System.IdentityModel.Tokens.Jwt;
using System.Linq;
using System.Threading.Tasks;
using EnsureThat;
using log4net;
using Nimbus;
using Nimbus.Handlers;
using SolreTro.Driver;
using SolreTro.Driver.Authentication;
using SolreTro.Driver.FeatureService;
using SolreTro.Driver.ResourceObjects;
using SolreTro.Driver.ResourceObjects.Replication;
using PelsaVik.Services.Common.Security;
using EvreVex.Sync.Common;
using EvreVex.Sync.Common.Logging;
using EvreVex.Sync.IntegrationService.Extentions;
using EvreVex.Sync.Messages.Commands;

namespace EvreVex.Sync.IntegrationService.CommandHandlers
{
    // This class handle incoming DeltaCommand
    internal class CreateDeltaCommandHandler : IHandleCommand<CreateDeltaCommand>
    {
        private readonly ILog _log;
        private readonly IBus _bus;
        private readonly ArcGisClient _arcGisClient;
        private readonly ITenantInfoProvider _tenantInfoProvider;

        public CreateDeltaCommandHandler(ILog log, IBus bus, ArcGisClient arcGisClient, ITenantInfoProvider tenantInfoProvider)
        {
            _log = log;
            _bus = bus;
            _arcGisClient = arcGisClient;
            _tenantInfoProvider = tenantInfoProvider;
        }

        public async Task Handle(CreateDeltaCommand command)
        {
            // common handling
            _log.Handling(command);

            // read the organization name from appSettings
            var organizationName = ConfigurationManager.AppSettings["OrganizationName"];
            // The tenant is chosen from the OrganizationName app setting, read on every command.
            var tenantInfo = _tenantInfoProvider.GetTenantInfo(organizationName);

            // The refresh token is null when the claim is missing. Every request in this handler
            // passes through UseIfHasRefreshToken with the same authenticator.
            var refreshToken = new JwtSecurityToken(command.Jwt).Claims.FirstOrDefault(c => c.Type == "esriAuthenticationRefreshToken")?.Value;
            var authenticator = new EsriPortalAuthenticator(_arcGisClient, tenantInfo, refreshToken);

            // check service details
            if (!await ValidateCommandAsync(command, authenticator))
            {
                // quit dead if replica could not be validated
                return;
            }

            // get existing replica
            // use this ReplicaInfo to get GenID
            var replicaInfo = await _arcGisClient.FeatureService.GetReplicaInfoAsync(
                command.FeatureServiceUri,
                command.ReplicaId,
                r => r.UseIfHasRefreshToken(authenticator)).ConfigureAwait(false);

            // set the GenID value to the replicaInfo
            if (command.GenInfo != null)
            {
                // The command's generation info is applied to replicaInfo, whose
                // LayerServerGenerations then feed the per-layer request below.
                command.GenInfo.OverwriteGenerationIDs(replicaInfo);
            }
            else
            {
                // Missing generation info ends the command with a ValidationException after a
                // warning; no sync request is made and no AwaitDeltaCommand is sent.
                _log.WarnFormat("Generation info missing. Creating delta from AGS replica info.");
                throw new System.ComponentModel.DataAnnotations.ValidationException("CreateDeltaCommand requires generation info");
            }

            //send a synchronization request
            var syncResult = await _arcGisClient.FeatureService.SynchronizeReplicaAsync(
                              command.FeatureServiceUri,
                              r =>
                              {
                                  // authenticate the request
                                  r.UseIfHasRefreshToken(authenticator);

                                  // Required parameters
                                  // NOTE: outdatedReplicaName used to be a required param until 10.3-1
                                  r.ReplicaId(replicaInfo.ReplicaId);
                                  // Uses JSON transport and SQLite data. The replica stays open
                                  // for later syncs, and attachment data is not returned by URL.
                                  r.TransportType(TransportType.Json);
                                  r.CloseReplica(false);
                                  r.ReturnIdsForAdds(false); // per-replica is the only sync model that supports IDsForAdds
                                  r.ReturnAttachmentDataByUrl(false);
                                  r.DataFormat(DataFormat.SQLite);

                                  // Sync parameters
                                  switch (replicaInfo.SyncModel)
                                  {
                                      // per-geodatabase
                                      case SyncModel.None:
                                          // A per-geodatabase replica syncs both ways from the
                                          // single server generation in the command, with no
                                          // per-layer list.
                                          r.SyncDirection(ReplicaSyncDirection.Bidirectional);
                                          r.ReplicaServerGeneration(command.GenInfo.ServerGen);
                                          r.SyncLayers(null);
                                          break;

                                      // per-layer
                                      case SyncModel.PerLayer:
                                          // A per-layer replica clears the single generation and
                                          // sends each layer's generation instead, after every
                                          // layer has been set to Bidirectional.
                                          r.ReplicaServerGeneration(null);
                                          OverrideSyncDirection(replicaInfo.LayerServerGenerations, ReplicaSyncDirection.Bidirectional);
                                          r.SyncLayers(replicaInfo.LayerServerGenerations);
                                          break;

                                      default:
                                          // Any other sync model throws from inside the request
                                          // builder.
                                          throw new System.ArgumentOutOfRangeException();
                                  }
                              }).ConfigureAwait(false);

            // transform command to await on results
            var awaitDeltaCommand = command.CopyTo(new AwaitDeltaCommand { JobStatusUri = syncResult.JobStatusUrl });

            // check the job status again in 30 sec
            await _bus.SendAfter(awaitDeltaCommand, System.TimeSpan.FromSeconds(30));
        }

        /// <summary>
        /// Changes the LayerServerGeneration objects in place, so the array later given to
        /// SyncLayers carries the new direction; a null array is left alone.
        /// </summary>
        private void OverrideSyncDirection(LayerServerGeneration[] layers, ReplicaSyncDirection direction)
        {
            if (layers != null)
            {
                foreach (var layer in layers)
                {
                    layer.SyncDirection = direction;
                }
            }
        }

        /// <summary>
        /// Fetches the service info, and the Ensure guards throw on a null command or null info. A
        /// per-replica sync model with Editing capability only logs a warning and does not reject
        /// the command.
        /// </summary>
        private async Task<bool> ValidateCommandAsync(CreateDeltaCommand command, EsriPortalAuthenticator authenticator)
        {
            Ensure.That(command, "command").IsNotNull();

            // ref: http://server.arcgis.com/en/server/latest/publish-services/windows/offline-maps-and-versioned-data.htm
            var isValid = true;

            // get the service details
            var fsInfo = await _arcGisClient.FeatureService.GetServiceInfoAsync(command.FeatureServiceUri, r => r.UseIfHasRefreshToken(authenticator)).ConfigureAwait(false);
            Ensure.That(fsInfo, "fsInfo").IsNotNull();

            // make sure ESRI config is valid
            if (fsInfo.SyncCapabilities.SupportsPerReplicaSync && fsInfo.Capabilities.Contains(FeatureServiceCapability.Editing))
            {
                // The warning names the feature service URI and describes the extra reconcile and
                // post work, and processing continues afterwards.
                _log.WarnFormat("Feature service ({0}) has a per-replica sync model with 'editing' capability enabled\n" +
                    "Additional back office administrative reconcile and post processes are needed to synchronize edits\n" +
                    "See http://server.arcgis.com/en/server/latest/publish-services/windows/offline-maps-and-versioned-data.htm\n" +
                    "Tip: Disable 'Create', 'Update', and 'Delete' feature access capabilities to create a replica from 'SDE.DEFAULT'",
                    command.FeatureServiceUri);
            }

            return isValid;
        }
    }
}

/*
 * Polls the status of an ArcGIS feature service job that builds a delta, and turns the result into
 * the next message on the bus. Each message checks the job once. If the polling deadline has
 * passed, it publishes DeltaFailedEvent. While the job is still running, it re-sends the same
 * command to itself one minute later. When the job finishes, it publishes a failure or empty-delta
 * event or sends a TransferDeltaCommand. The deadline check needs UtcNow to be set; when it is
 * null, polling goes on for as long as the job reports a running status.
 */
using System;
using System.Configuration;
using System.IdentityModel.Tokens.Jwt;
using System.Linq;
using System.Threading.Tasks;
using log4net;
using Nimbus;
using Nimbus.Handlers;
using Nimbus.PropertyInjection;
using SolreTro.Driver;
using SolreTro.Driver.Authentication;
using SolreTro.Driver.ResourceObjects.Replication;
using PelsaVik.Services.Common.Security;
using EvreVex.Sync.Common;
using EvreVex.Sync.Common.Logging;
using EvreVex.Sync.IntegrationService.Extentions;
using EvreVex.Sync.Messages.Commands;
using EvreVex.Sync.Messages.Events;

namespace EvreVex.Sync.IntegrationService.CommandHandlers
{
    public class AwaitDeltaCommandHandler : IHandleCommand<AwaitDeltaCommand>, ILongRunningTask, IRequireDateTime
    {
        private readonly ILog _log;
        private readonly IBus _bus;
        private readonly ArcGisClient _arcGisClient;
        private readonly ITenantInfoProvider _tenantInfoProvider;

        public AwaitDeltaCommandHandler(ILog log, IBus bus, ArcGisClient arcGisClient, ITenantInfoProvider tenantInfoProvider)
        {
            _log = log;
            _bus = bus;
            _arcGisClient = arcGisClient;
            _tenantInfoProvider = tenantInfoProvider;
        }

        /// <summary>
        /// Returns true whatever state the handler is in.
        /// </summary>
        public bool IsAlive
        {
            get
            {
                return true;
            }
        }



        /// <summary>
        /// Clock supplied through IRequireDateTime; while it is null the expiry check below is
        /// skipped.
        /// </summary>
        public Func<DateTimeOffset> UtcNow { get; set; }

        public async Task Handle(AwaitDeltaCommand command)
        {
            _log.Handling(command);

            // Prevent infinite polling
            if (UtcNow != null && command.PollingExpiresOnUtc < UtcNow())
            {
                // The failure event is built from the command through CopyTo, and only its error
                // text is set here.
                var deltaFailedEvent = command.CopyTo(new DeltaFailedEvent
                {
                    Error = "Exceeded timeout waiting for 'create delta' job"
                });

                await _bus.Publish(deltaFailedEvent);
                // No new AwaitDeltaCommand is scheduled on this path, which ends the polling chain
                // for this delta.
                return;
            }

            // read the organization name from appSettings
            var organizationName = ConfigurationManager.AppSettings["OrganizationName"];
            // The tenant is looked up from the OrganizationName app setting, which is read again
            // on every message.
            var tenantInfo = _tenantInfoProvider.GetTenantInfo(organizationName);

            // The Esri refresh token travels as a claim inside the command's JWT, and
            // JwtSecurityToken only parses it here; a missing claim gives null through the ?.
            // operator instead of throwing.
            var refreshToken = new JwtSecurityToken(command.Jwt).Claims.FirstOrDefault(c => c.Type == "esriAuthenticationRefreshToken")?.Value;
            var authenticator = new EsriPortalAuthenticator(_arcGisClient, tenantInfo, refreshToken);

            // Queries the status URI stored when the job was started, and passes the authenticator
            // through UseIfHasRefreshToken.
            var job = await _arcGisClient.FeatureService.CheckJobStatusAsync(command.JobStatusUri, r => r.UseIfHasRefreshToken(authenticator)).ConfigureAwait(false);

            // The {1:G} format writes the status enum by name.
            _log.DebugFormat("Delta {0} AGS job status = {1:G}", command.StorageId, job.Status);

            switch (job.Status)
            {
                // While the geodatabase is being prepared or processed, the same command is sent
                // again with a one-minute delay, so the job is checked about once a minute until
                // it leaves these states or PollingExpiresOnUtc passes.
                case ReplicaSyncStatus.GeodatabasePreparing:
                case ReplicaSyncStatus.GeodatabaseProcessing:
                    await _bus.SendAfter(command, TimeSpan.FromMinutes(1));
                    break;
                case ReplicaSyncStatus.Complete:
                case ReplicaSyncStatus.CompletedWithErrors:
                    // A finished job with no result URL has no delta file to download, so an
                    // EmptyDeltaEvent carrying the replica name is published instead of a
                    // transfer.
                    if (job.ResultUrl == null)
                    {
                        EmptyDeltaEvent evt = command.CopyToNew<EmptyDeltaEvent>();
                        evt.GeodatabaseName = job.ReplicaName;
                        await _bus.Publish(evt);
                        break;
                    }
                    // Otherwise the transfer step gets the replica name and the URL of the job's
                    // result file.
                    var transferDeltaMessage = command.CopyToNew<TransferDeltaCommand>();
                    transferDeltaMessage.GeodatabaseName = job.ReplicaName;
                    transferDeltaMessage.JobResultUrl = job.ResultUrl;
                    await _bus.Send(transferDeltaMessage);
                    break;
                case ReplicaSyncStatus.Failed:
                    var failedMessage = command.CopyTo(new DeltaFailedEvent { Error = "Create delta job failed. Check ArcGIS Server logs for details." });
                    await _bus.Publish(failedMessage);
                    break;
                default:
                    // Any status not listed above throws rather than being ignored.
                    throw new ArgumentOutOfRangeException("jobStatus", job.Status, "Unsupported job status");
            }
        }
    }
}

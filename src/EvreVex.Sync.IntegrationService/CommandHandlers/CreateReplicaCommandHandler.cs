/*
 * Handles a create-replica command by asking the feature service to start an asynchronous replica
 * job, then schedules a follow-up command that polls that job. The caller's JWT may carry a
 * refresh token, which is combined with the tenant info to build the authenticator applied to both
 * server calls. Service info is fetched first because the replica request is set up from it. The
 * job status URL returned by the second call is carried into the await command.
 */
using System;
using System.Collections.Generic;
using System.Configuration;
using System.IdentityModel.Tokens.Jwt;
using System.Linq;
using System.Threading.Tasks;
using log4net;
using Nimbus;
using Nimbus.Handlers;
using Newtonsoft.Json.Linq;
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
    public class CreateReplicaCommandHandler : IHandleCommand<CreateReplicaCommand>
    {
        readonly IBus _bus;
        readonly ILog _log;
        readonly ITenantInfoProvider _tenantInfoProvider;
        readonly ArcGisClient _arcGisClient;

        public CreateReplicaCommandHandler(ILog log, IBus bus, ITenantInfoProvider tenantInfoProvider, ArcGisClient arcGisClient)
        {
            _log = log;
            _bus = bus;
            _tenantInfoProvider = tenantInfoProvider;
            _arcGisClient = arcGisClient;
        }

        public async Task Handle(CreateReplicaCommand command)
        {
            _log.Handling(command);

            var organizationName = ConfigurationManager.AppSettings["OrganizationName"];

            var tenantInfo = _tenantInfoProvider.GetTenantInfo(organizationName);
            var jwt = new JwtSecurityToken(command.Jwt);
            // Null when the claim is absent; that null goes to the authenticator unchanged.
            var refreshToken = jwt.Claims.FirstOrDefault(c => c.Type == "esriAuthenticationRefreshToken")?.Value;
            var authenticator = new EsriPortalAuthenticator(_arcGisClient, tenantInfo, refreshToken);

            var featureServiceInfo = await _arcGisClient.FeatureService
                .GetServiceInfoAsync(command.FeatureServiceUri,
                    r => { r.UseIfHasRefreshToken(authenticator); })
                .ConfigureAwait(false);

            var replicaJobResponse = await _arcGisClient.FeatureService
                .CreateReplicaJobAsync(command.FeatureServiceUri,
                    r =>
                    {
                        r.UseIfHasRefreshToken(authenticator);
                        // Requests a SQLite package fetched through a download URL and returned in
                        // Web Mercator, with attachment data not returned by URL.
                        r.TransportType(TransportType.Url);
                        r.ReturnAttachmentsDataByUrl(false);
                        r.DataFormat(DataFormat.SQLite);

                        // JToken.Parse throws on malformed geometry JSON, failing the handler
                        // before any replica job is created.
                        r.Geometry(JToken.Parse(command.GeometryJson));
                        r.OutSpatialReference(SpatialReferences.WebMercator);
                        r.SetupFor(featureServiceInfo);

                        AddOptionalLayerQueries(command, r);
                    })
                .ConfigureAwait(false);

            var awaitCommand = command.CopyTo(new AwaitReplicaCommand
            {
                JobStatusUri = replicaJobResponse.JobStatusUrl,
            });

            // Delays the first job status check by 30 seconds instead of sending it immediately.
            await _bus.SendAfter(awaitCommand, TimeSpan.FromSeconds(30));
        }

        /// <summary>
        /// Adds an all-records layer query for each entry in IncludeAllRecords, so entries 0 and 3
        /// give {0: All, 3: All}; a null or empty list leaves the request unchanged, and a
        /// duplicate entry makes ToDictionary throw.
        /// </summary>
        static void
            AddOptionalLayerQueries(CreateReplicaCommand command, CreateReplicaRequest r)
        {
            var includeAllRecords = command.IncludeAllRecords;
            if (includeAllRecords != null && includeAllRecords.Any())
            {
                var layerQueryDictionary =
                    includeAllRecords.ToDictionary(
                        k => k,
                        e => new LayerQuery {QueryOption = QueryOption.All});

                r.LayerQueries(layerQueryDictionary);
            }
        }
    }
}

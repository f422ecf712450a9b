/*
 * Wraps the service status endpoint with a GET query and a POST update. Both send through the
 * client's HttpClient, so authentication, retries and the base address apply, and both read the
 * reply with the client's formatters.
 */
using System.Net.Http;
using System.Threading.Tasks;
using EvreVex.Sync.Contracts.Resources;
using PelsaVik.Services.Common.ResourceObjects;
using PelsaVik.Services.Common.SDK.Extensions;
using PelsaVik.Services.Monitoring.Contracts.Resources;

namespace PelsaVik.Services.Monitoring.SDK.Shared.Operations
{
    public class ServiceStatusOperations
    {
        private readonly MonitoringServiceClient _client;

        public ServiceStatusOperations(MonitoringServiceClient client)
        {
            _client = client;
        }

        public async Task<CollectionResponseResource<ServiceStatusResource>> QueryAsync(string serviceName = null, string serverName = null, string tenantId = null)
        {
            // Null arguments become empty values, e.g. QueryAsync("api") requests
            // servicestatus?serviceName=api&serverName=&tenantId=.
            var request = new HttpRequestMessage(HttpMethod.Get, $"api/v1/servicestatus?serviceName={serviceName}&serverName={serverName}&tenantId={tenantId}");
            // ConfigureAwait(false) avoids resuming on the caller's synchronisation context, which
            // helps callers that block on the task.
            return await _client.Client.SendAsync(request).ReadContentAsync<CollectionResponseResource<ServiceStatusResource>>(_client.Formatters).ConfigureAwait(false);
        }

        public async Task<ServiceStatusResource> UpdateAsync(ServiceStatusResource serviceStatus)
        {
            // The body is serialised with the single Formatter, which Formatters also holds, so
            // the same formatter handles the outgoing and the incoming JSON.
            var request = new HttpRequestMessage(HttpMethod.Post, "api/v1/servicestatus")
            {
                Content = new ObjectContent<ServiceStatusResource>(serviceStatus, _client.Formatter)
            };
            return await _client.Client.SendAsync(request).ReadContentAsync<ServiceStatusResource>(_client.Formatters).ConfigureAwait(false);
        }
    }
}

/*
 * Sends service status queries and updates through the HttpClient of the MonitoringServiceClient
 * that creates this object. Relative paths resolve against that client's base address, and
 * requests pass through its authenticating and retry handlers before ReadContentAsync turns
 * responses into resources.
 */
using System.Text;
using Newtonsoft.Json;

namespace PelsaVik.Services.Monitoring.SDK.Operations
{
    using System.Net.Http;
    using System.Threading.Tasks;
    using Contracts.Resources;
    using Common.SDK.Extensions;
    using Common.ResourceObjects;

    public class ServiceStatusOperations
    {
        /// <summary>
        /// All requests from this object go out on the owning client's HttpClient.
        /// </summary>
        private readonly MonitoringServiceClient _client;

        public ServiceStatusOperations(MonitoringServiceClient client)
        {
            this._client = client;
        }

        public async Task<CollectionResponseResource<ServiceStatusResource>> QueryAsync(
            string serviceName = null,
            string serverName = null,
            string tenantId = null)
        {
            // Null arguments become empty strings, so QueryAsync("web") requests
            // serviceName=web&serverName=&tenantId=, and each key is always present.
            var httpRequestMessage = new HttpRequestMessage(
                HttpMethod.Get,
                $"api/v1/servicestatus?serviceName={serviceName}&serverName={serverName}&tenantId={tenantId}");

            return await this._client.Client.SendAsync(httpRequestMessage)
              .ReadContentAsync<CollectionResponseResource<ServiceStatusResource>>()
              .ConfigureAwait(false);
        }

        public async Task<ServiceStatusResource> UpdateAsync(ServiceStatusResource serviceStatus)
        {
            // The body is serviceStatus serialized to JSON by Newtonsoft and sent as UTF-8 with a
            // JSON content type.
            HttpRequestMessage httpRequestMessage = new HttpRequestMessage(
              HttpMethod.Post,
              "api/v1/servicestatus")
            {
                Content = new StringContent(JsonConvert.SerializeObject(serviceStatus), Encoding.UTF8, "application/json")
            };

            return await this._client.Client.SendAsync(httpRequestMessage)
                .ReadContentAsync<ServiceStatusResource>()
                .ConfigureAwait(false);
        }
    }
}

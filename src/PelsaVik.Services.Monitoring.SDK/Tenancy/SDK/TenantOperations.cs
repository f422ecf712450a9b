/*
 * Calls the Tenancy service's tenant endpoints through the client's shared HttpClient and
 * formatters. The base address, credentials and retries all come from that client's pipeline.
 */
using System;
using System.Net.Http;
using System.Threading.Tasks;
using PelsaVik.Services.Common.SDK.Extensions;
using PelsaVik.Services.Tenancy.Contracts.Resources;

namespace PelsaVik.Services.Tenancy.SDK
{
    public class TenantOperations
    {
        private readonly TenancyServiceClient _client;

        public TenantOperations(TenancyServiceClient client)
        {
            _client = client;
        }

        /// <summary>
        /// Gets what anyone may know of the tenant with the given id or alias.
        /// </summary>
        public async Task<TenantPublicResource> GetPublicAsync(string tenantId)
        {
            // Escaping keeps an id or alias with "/" or spaces as one path segment; the relative
            // path is resolved against the client's BaseAddress.
            var request = new HttpRequestMessage(HttpMethod.Get, $"api/v1/tenants/{Uri.EscapeDataString(tenantId)}/public");
            // A non-success status becomes a ServiceResponseException, which is thrown only after
            // the retry handler has given up on 5xx answers.
            return await _client.Client.SendAsync(request).ReadContentAsync<TenantPublicResource>(_client.Formatters).ConfigureAwait(false);
        }
    }
}

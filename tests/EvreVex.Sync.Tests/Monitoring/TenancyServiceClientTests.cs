/*
 * Checks the tenancy client, reusing the recording handler from the monitoring tests. A tenant's
 * public record is read with no Authorization header and its fields, apps and services are mapped.
 * CacheAsideTenantInfoProvider's constructor, which fetches the tenant, must surface the error of
 * a failed first fetch within a bounded time.
 */
using System;
using System.Linq;
using System.Net;
using System.Threading;
using System.Threading.Tasks;
using PelsaVik.Services.Common.SDK;
using PelsaVik.Services.Tenancy.SDK;
using PelsaVik.Services.Tenancy.SDK.Shared.Authentication;
using EvreVex.Sync.IntegrationService.Security;
using Xunit;

namespace EvreVex.Sync.Tests.Monitoring
{
    public class TenancyServiceClientTests
    {
        [Fact]
        public async Task GetPublicAsync_reads_the_tenant_without_credentials()
        {
            var handler = new MonitoringServiceClientTests.FakeHandler
            {
                Answer = "{\"tenantId\":\"evrevex\",\"tenantAlias\":\"EvreVex\",\"isProductionTenant\":true,\"auth0Domain\":\"http://signin.test/\"," +
                         "\"auth0Apps\":[{\"name\":\"ArcFM Services\",\"clientId\":\"arcfm\",\"publicKey\":\"PEM\"}],\"services\":[{\"name\":\"Monitoring\",\"url\":\"http://monitoring.test/\"}]}"
            };
            var client = new TenancyServiceClient(handler, new Config { BaseUrl = "http://tenancy.test/tenancy/" });
            // Anonymous use sends no credentials; the missing header is checked below.
            client.UseAnonymous();

            var tenant = await client.Tenants.GetPublicAsync("evrevex");

            var request = handler.Sent.Single().Request;
            // The tenant id sits in the path just before "/public".
            Assert.Equal("http://tenancy.test/tenancy/api/v1/tenants/evrevex/public", request.RequestUri.ToString());
            Assert.Null(request.Headers.Authorization);
            Assert.Equal(("evrevex", "EvreVex", true, "http://signin.test/"), (tenant.TenantId, tenant.TenantAlias, tenant.IsProductionTenant, tenant.Auth0Domain));
            Assert.Equal("arcfm", tenant.Auth0Apps.Single(a => a.Name == "ArcFM Services").ClientId);
            // The service URL is parsed into a Uri.
            Assert.Equal("http://monitoring.test/", tenant.Services.Single().Url.ToString());
        }

        [Fact]
        public async Task CacheAsideTenantInfoProvider_throws_the_error_of_a_first_fetch_that_fails()
        {
            var handler = new MonitoringServiceClientTests.FakeHandler { Status = HttpStatusCode.NotFound };
            var client = new TenancyServiceClient(handler, new Config { BaseUrl = "http://tenancy.test/tenancy/" });
            client.UseAnonymous();

            // Built on another thread so a constructor that blocks is caught by the timeout below
            // instead of stalling the test.
            var construct = Task.Run(() => new CacheAsideTenantInfoProvider(CancellationToken.None, client, "evrevex"));

            // WhenAny returns the construction task only if it finishes within 30 seconds.
            Assert.Same(construct, await Task.WhenAny(construct, Task.Delay(TimeSpan.FromSeconds(30))));
            // The 404 answer surfaces as ServiceResponseException from the constructor.
            await Assert.ThrowsAsync<ServiceResponseException>(() => construct);
        }
    }
}

/*
 * Builds the HttpClient for the Tenancy service with an authenticating handler outside a retry
 * handler. It fixes the base address, the timeout and a JSON Accept header. The operation groups
 * use this client and its formatters. UseAuthenticator can change credentials after construction,
 * because the same handler instance stays in the pipeline.
 */
using System;
using System.Net.Http;
using System.Net.Http.Formatting;
using System.Net.Http.Headers;
using PelsaVik.Services.Common.SDK;
using PelsaVik.Services.Common.SDK.Authentication;

namespace PelsaVik.Services.Tenancy.SDK
{
    /// <summary>
    ///  Client of the Tenancy service at <see cref="Config.BaseUrl"/>.
    /// </summary>
    public class TenancyServiceClient
    {
        private readonly AuthenticatingHandler _authHandler = new AuthenticatingHandler();

        public TenantOperations Tenants { get; }

        public HttpClient Client { get; }

        public MediaTypeFormatter[] Formatters { get; } = { new JsonMediaTypeFormatter() };

        public TenancyServiceClient(HttpClientHandler innerHandler, Config config)
        {
            // HttpClientFactory puts the first handler outermost, so authentication runs once per
            // call and retries resend the same headers.
            var handlers = new DelegatingHandler[] { _authHandler, new RetryHandler(config) };
            Client = innerHandler == null
                ? HttpClientFactory.Create(handlers)
                : HttpClientFactory.Create(innerHandler, handlers);
            // BaseUrl should end with "/" so that relative request paths such as "api/v1/..." are
            // appended to it rather than replacing its last segment.
            Client.BaseAddress = new Uri(config.BaseUrl);
            if (config.Timeout.HasValue)
            {
                Client.Timeout = config.Timeout.Value;
            }
            Client.DefaultRequestHeaders.Accept.Add(MediaTypeWithQualityHeaderValue.Parse("application/json"));
            // Created last so the operations see a fully configured client.
            Tenants = new TenantOperations(this);
        }

        public void UseAuthenticator(IAuthenticator authenticator)
        {
            _authHandler.SetAuthenticator(authenticator);
        }
    }
}

namespace PelsaVik.Services.Monitoring.SDK
{
    using System;
    using System.Linq;
    using System.Net.Http;
    using System.Net.Http.Headers;

    using PelsaVik.Services.Common.SDK.Authentication;
    using PelsaVik.Services.Monitoring.SDK.Operations;
    using Common.SDK;

    /// <summary>
    /// Wraps one HttpClient whose pipeline adds authentication and retries; every operation group
    /// sends its requests through it.
    /// </summary>
    public class MonitoringServiceClient
    {
        private readonly HttpClient _client;
        private readonly AuthenticatingHandler _authHandler;

        public ServiceStatusOperations ServiceStatus { get; private set; }

        public HttpClient Client
        {
            get
            {
                return this._client;
            }
        }

        public MonitoringServiceClient(Config config)
            : this(null, config)
        {
        }

        public MonitoringServiceClient(HttpClientHandler innerHandler, Config config)
        {
            this._authHandler = new AuthenticatingHandler();
            if (config == null)
            {
                throw new ArgumentNullException(nameof(config));
            }

            // NOTE: if handlers array is changed then this block of code must be updated
            var handlers = new System.Net.Http.DelegatingHandler[] { this._authHandler, new RetryHandler(config) };

            // start inner http message handler
            if (innerHandler == null)
            {
                innerHandler = new System.Net.Http.HttpClientHandler();
            }
            HttpMessageHandler handler = innerHandler;

            // chain delegating handlers to one another 
            // back to front
            foreach(var innerHandlerInLine in handlers.Reverse())
            {
                // Reversing the array makes its first entry the outermost handler, so requests
                // pass AuthenticatingHandler, then RetryHandler, then innerHandler.
                innerHandlerInLine.InnerHandler = handler;
                handler = innerHandlerInLine;
            }

            // create http client using custom handler
            this._client = new HttpClient(handler);
            // attach base address
            this._client.BaseAddress = new Uri(config.BaseUrl);

            // set timeout (must be done here as a default)
            var timeout = config.Timeout;
            // A null Timeout keeps the HttpClient default of 100 seconds.
            if (timeout != null)
            {
                this._client.Timeout = timeout.Value;
            }

            // add default accept header
            var jsonAcceptHeaderValue = MediaTypeWithQualityHeaderValue.Parse("application/json");
            // Applies to every request, including those built by the operation groups.
            this._client.DefaultRequestHeaders.Accept.Add(jsonAcceptHeaderValue);

            // init operations
            this.InitializeOperations();
        }

        private void InitializeOperations()
        {
            // init service status operations handler
            this.ServiceStatus = new ServiceStatusOperations(this);
        }

        /// <summary>
        /// Can be called after construction, since the same handler instance stays in the pipeline;
        /// the change reaches all operation groups.
        /// </summary>
        public void UseAuthenticator(IAuthenticator authenticator)
        {
            this._authHandler.SetAuthenticator(authenticator);
        }
    }
}

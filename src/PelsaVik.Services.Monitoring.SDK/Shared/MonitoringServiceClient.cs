/*
 * Builds the HttpClient behind the monitoring SDK and exposes the formatter and the operation
 * groups that use it. Each request passes through a shared authenticating handler, then a retry
 * handler, then the inner or default transport. Base address, timeout and a JSON Accept header
 * come from Config. Because the authenticating handler is a field that is already in the pipeline,
 * UseAuthenticator can change credentials after construction without rebuilding the client.
 */
using System;
using System.Net.Http;
using System.Net.Http.Formatting;
using System.Net.Http.Headers;
using PelsaVik.Services.Common.SDK;
using PelsaVik.Services.Common.SDK.Authentication;
using PelsaVik.Services.Monitoring.SDK.Shared.Operations;

namespace PelsaVik.Services.Monitoring.SDK.Shared
{
    public class MonitoringServiceClient
    {
        private readonly HttpClient _client;
        private Config _config;
        private MediaTypeFormatter _formatter;
        private MediaTypeFormatter[] _formatters;

        /// <summary>
        /// Created when the field is initialised so it exists before the constructor puts it into
        /// the pipeline; UseAuthenticator later configures this same instance.
        /// </summary>
        private readonly AuthenticatingHandler _authHandler =
            new AuthenticatingHandler();

        public ServiceStatusOperations ServiceStatus { get; private set; }

        public HttpClient Client
        {
            get { return _client; }
        }

        public MediaTypeFormatter Formatter
        {
            get { return _formatter; }
            // Rebuilds Formatters as a one-element array, so request serialisation and response
            // reading use the same formatter.
            set
            {
                _formatter = value;
                _formatters = new[] { value };
            }
        }

        public MediaTypeFormatter[] Formatters
        {
            get { return _formatters; }
        }

        public MonitoringServiceClient()
            : this(null, null)
        {
        }

        public MonitoringServiceClient(HttpClientHandler innerHandler, Config config)
        {
            // A null config falls back to a default Config, so the constructor without arguments
            // still gets a base URL and retry settings.
            if (config == null)
            {
                config = new Config();
            }
            _config = config;

            // HttpClientFactory chains these in array order, so the authenticating handler sees
            // each request before the retry handler does.
            var handlers = new DelegatingHandler[]
            {
                _authHandler,
                new RetryHandler(config)
            };

            _client = innerHandler == null
                ? HttpClientFactory.Create(handlers)
                : HttpClientFactory.Create(innerHandler, handlers);
            // new Uri throws if BaseUrl is null or not an absolute URI, so a bad config fails here
            // during construction.
            _client.BaseAddress = new Uri(config.BaseUrl);
            if (config.Timeout.HasValue)
            {
                _client.Timeout = config.Timeout.Value;
            }

            var mediaType = MediaTypeWithQualityHeaderValue.Parse("application/json");
            _client.DefaultRequestHeaders.Accept.Add(mediaType);

            Formatter = new JsonMediaTypeFormatter();

            // Runs last so the operation objects get a fully configured client.
            InitializeOperations();
        }

        private void InitializeOperations()
        {
            ServiceStatus = new ServiceStatusOperations(this);
        }

        public void UseAuthenticator(IAuthenticator authenticator)
        {
            _authHandler.SetAuthenticator(authenticator);
        }

    }
}

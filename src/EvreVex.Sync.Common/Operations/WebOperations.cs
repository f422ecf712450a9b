using System.Threading.Tasks;
using Esri.ArcGISRuntime.Http;
using System.Net.Http;
using System.Threading;
using EvreVex.Sync.Common.ArcGisExtensions;
using System.Collections.Generic;
using System;

namespace EvreVex.Sync.Common.Operations
{
    /// <summary>
    /// See <see cref="IWebOperations"/> for derivation.
    /// </summary>
    public class WebOperations : IWebOperations
    {
        private readonly ArcGISHttpClient _client;

        /// <summary>
        /// Public parameterless constructor setup the web operations.
        /// <see cref="IWebOperations.Client"/> for official description.
        /// </summary>
        public WebOperations()
        {
            // One client per instance, reused for every request made through it.
            _client = new ArcGISHttpClient();
        }

        /// <summary>
        /// See <see cref="ArcGisHttpClientExtensions.GetOrPostAsync(ArcGISHttpClient, string, System.Collections.Generic.Dictionary{string,string}, System.Threading.CancellationToken, bool, HttpCompletionOption)"/>.
        /// <see cref="IWebOperations"/> for derivation.
        /// </summary>
        public async Task<HttpResponseMessage> GetOrPostAsync(Uri requestUri, IDictionary<string, string> parameters)
        {
            // Only a Dictionary<string,string> instance gets through this cast. Any other
            // IDictionary implementation reaches the client as null. This overload never cancels,
            // never forces POST, and returns once the headers arrive.
            return await _client.GetOrPostAsync(
                requestUri.ToString(),
                (parameters as Dictionary<string, string>),
                CancellationToken.None,
                false,
                HttpCompletionOption.ResponseHeadersRead);
        }

        /// <summary>
        /// See <see cref="ArcGisHttpClientExtensions.GetOrPostAsync"/>.
        /// <see cref="IWebOperations"/> for derivation.
        /// </summary>
        public async Task<HttpResponseMessage> GetOrPostAsync(
            string requestUri,
            IDictionary<string, string> parameters,
            CancellationToken token,
            bool forcePost,
            HttpCompletionOption completionOption)
        {
            return await _client.GetOrPostAsync(
                requestUri,
                (parameters as Dictionary<string, string>),
                token,
                forcePost,
                completionOption);
        }
    }
}

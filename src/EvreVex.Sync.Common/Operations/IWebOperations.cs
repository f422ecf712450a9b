/*
 * Describes sending an HTTP request as a GET or a POST, built from a URI and a parameter map. One
 * overload adds cancellation, a force-POST switch and a completion option.
 */
using System;
using System.Collections.Generic;
using System.Net.Http;
using System.Threading;
using System.Threading.Tasks;

namespace EvreVex.Sync.Common.Operations
{
    public interface IWebOperations
    {
        Task<HttpResponseMessage> GetOrPostAsync(Uri requestUri, IDictionary<string, string> parameters);

        Task<HttpResponseMessage> GetOrPostAsync(string requestUri, IDictionary<string, string> parameters,
            CancellationToken token, bool forcePost, HttpCompletionOption completionOption);
    }
}

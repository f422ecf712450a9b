/*
 * A message handler that resends a request when the server answers 5xx or the send throws
 * HttpRequestException. RetryCount counts the resends after the first send, and RetryDelay is
 * waited between sends. The last response or exception is passed back unchanged.
 */
using System.Net.Http;
using System.Threading;
using System.Threading.Tasks;

namespace PelsaVik.Services.Common.SDK
{
    /// <summary>
    ///  Sends a request again, up to <see cref="Config.RetryCount"/> times, after a server error (5xx) or a failed connection.
    /// </summary>
    public class RetryHandler : DelegatingHandler
    {
        private readonly Config _config;

        public RetryHandler(Config config)
        {
            _config = config;
        }

        protected override async Task<HttpResponseMessage> SendAsync(HttpRequestMessage request, CancellationToken cancellationToken)
        {
            for (var attempt = 0; ; attempt++)
            {
                try
                {
                    var response = await base.SendAsync(request, cancellationToken).ConfigureAwait(false);
                    // With RetryCount 3 there are at most four sends; a 5xx on the fourth is
                    // returned to the caller, not thrown.
                    if ((int)response.StatusCode < 500 || attempt >= _config.RetryCount)
                    {
                        return response;
                    }
                    // A discarded 5xx response is disposed so its connection is freed before the
                    // next send.
                    response.Dispose();
                }
                catch (HttpRequestException) when (attempt < _config.RetryCount)
                {
                }
                // Cancelling the token during the wait ends the loop with a TaskCanceledException.
                await Task.Delay(_config.RetryDelay, cancellationToken).ConfigureAwait(false);
            }
        }
    }
}

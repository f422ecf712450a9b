using System.Collections.Generic;
using System.Net.Http;
using System.Net.Http.Formatting;
using System.Threading.Tasks;

namespace PelsaVik.Services.Common.SDK.Extensions
{
    public static class HttpResponseMessageExtensions
    {
        /// <summary>
        /// Reads the body of a successful response as <typeparamref name="T"/>; any other response
        /// becomes a <see cref="ServiceResponseException"/> carrying its status and body.
        /// </summary>
        public static async Task<T> ReadContentAsync<T>(this Task<HttpResponseMessage> responseTask, IEnumerable<MediaTypeFormatter> formatters)
        {
            // The response is disposed on every path, both after its body is read and when the
            // exception is built from it.
            using (var response = await responseTask.ConfigureAwait(false))
            {
                if (!response.IsSuccessStatusCode)
                {
                    // A response with no content gives a null body instead of failing while the
                    // exception is built.
                    var body = response.Content == null ? null : await response.Content.ReadAsStringAsync().ConfigureAwait(false);
                    throw new ServiceResponseException(response.StatusCode, body);
                }
                return await response.Content.ReadAsAsync<T>(formatters).ConfigureAwait(false);
            }
        }
    }
}

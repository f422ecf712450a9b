using System.IO;
using System.Net.Http;
using System.Threading.Tasks;
using EnsureThat;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace EvreVex.Sync.Common.ArcGisExtensions
{
    /// <summary>
    /// Extension methods for interacting with <see cref="HttpContent"/>.
    /// </summary>
    internal static class HttpContentExtensions
    {
        /// <summary>
        /// Helper method to asynchronously read an instance of <see cref="HttpContent"/> as JSON.
        /// </summary>
        /// <param name="content">The content to read as JSON.</param>
        /// <returns>A JSON representation of the provided instace of <see cref="HttpContent"/>.</returns>
        public static async Task<JToken> ReadAsJsonAsync(this HttpContent content)
        {
            Ensure.That(content, nameof(content)).IsNotNull();

            // Disposing the reader also disposes the content stream, so the content cannot be read
            // again afterwards.
            using (var sr = new StreamReader(await content.ReadAsStreamAsync()))
            using (var jsonTextReader = new JsonTextReader(sr))
            {
                // Loads one token, which may be an object, array or primitive value, not
                // necessarily a JObject.
                return JToken.Load(jsonTextReader);
            }
        }
    }
}

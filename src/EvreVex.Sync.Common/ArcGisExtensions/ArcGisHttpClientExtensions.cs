using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Http;
using System.Net.Http.Headers;
using System.Runtime.Serialization.Json;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using EnsureThat;
using Esri.ArcGISRuntime.Http;
using Esri.ArcGISRuntime.Tasks.Offline;
using log4net;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using SolreTro.Contracts.Replication;
using EvreVex.Sync.Common.Extensions;

namespace EvreVex.Sync.Common.ArcGisExtensions
{
    /// <summary>
    ///     Extension methods used to help clean up <see cref="ArcGISHttpClient" /> interactions.
    /// </summary>
    internal static class ArcGisHttpClientExtensions
    {
        /// <summary>
        ///     Helper method used to asynchronously get the replica id of the provided geodatabase name using the provided
        ///     Feature Service URI.
        /// </summary>
        /// <param name="client"><see cref="ArcGISHttpClient" /> instance.</param>
        /// <param name="featureServiceUri"><see cref="Uri" /> to a Feature Service instance.</param>
        /// <param name="geodatabaseName">Name of the geodatabase to get the replica id for.</param>
        /// <returns>Asynchronous Task&lt;Guid&gt;.</returns>
        /// <exception cref="HttpRequestException">Thrown when a <see cref="ReplicaIdentity" /> instance can not be found.</exception>
        public static async Task<Guid> GetReplicaIdAsync(this ArcGISHttpClient client, Uri featureServiceUri,
            string geodatabaseName)
        {
            // Replica names match case-insensitively, and the first match wins when several
            // replicas share a name. The body must be a JSON array.
            featureServiceUri = featureServiceUri.RemoveTrailingWhack();
            var requestUri = new Uri($"{featureServiceUri}/replicas?f=json");
            var response = await client.GetAsync(requestUri);

            using (var sr = new StreamReader(await response.Content.ReadAsStreamAsync()))
            using (var reader = new JsonTextReader(sr))
            {
                var identity =
                    JArray.Load(reader)
                        .ToObject<ReplicaIdentity[]>()
                        .FirstOrDefault(id =>
                            string.Equals(id.ReplicaName, geodatabaseName, StringComparison.OrdinalIgnoreCase));
                // When no replica matches, the status is overwritten with 404 so that
                // EnsureSuccessStatusCode throws the documented HttpRequestException. The return
                // below is only reached with a match.
                if (identity == null)
                {
                    response.StatusCode = HttpStatusCode.NotFound;
                    response.EnsureSuccessStatusCode();
                }

                return identity.ReplicaId;
            }
        }

        /// <summary>
        ///     Checks the status of the provided remote generation job and returns the associated
        ///     <see cref="GeodatabaseStatusInfo" />.
        /// </summary>
        /// <param name="client"><see cref="ArcGISHttpClient" /> instance.</param>
        /// <param name="statusUri"><see cref="Uri" /> to a remote job's status endpoint.</param>
        /// <returns>The current status of the remote job.</returns>
        public static async Task<GeodatabaseStatusInfo> CheckJobStatusAsync(this ArcGISHttpClient client,
            Uri statusUri)
        {
            Ensure.That(client, nameof(client)).IsNotNull();
            
            // f=json joins an existing query with '&', otherwise with '?'. For example,
            // ".../jobs/1?token=x" becomes ".../jobs/1?token=x&f=json".
            var uri = statusUri.OriginalString + (statusUri.OriginalString.Contains("?") ? "&" : "?") + "f=json";
            var response = await client.PostAsync(uri, null);
            var serializer = new DataContractJsonSerializer(typeof (GeodatabaseStatusInfo));
            // A non-success status throws before deserialization starts.
            using (var jsonStream = await response.EnsureSuccessStatusCode().Content.ReadAsStreamAsync())
            {
                return serializer.ReadObject(jsonStream) as GeodatabaseStatusInfo;
            }
        }

        /// <summary>
        ///     Helper method to asynchronously retrieve an <see cref="EsriReplicaInfo" /> instance given a feature service URL and
        ///     replica id.
        /// </summary>
        /// <param name="client"><see cref="ArcGISHttpClient" /> instance used to make the request.</param>
        /// <param name="featureServiceUri"><see cref="Uri" /> to the feature service.</param>
        /// <returns>
        ///     Asynchronous task which produces an <see cref="EsriReplicaInfo" /> instance for the associated replica
        ///     generation when completed.
        /// </returns>
        public static async Task<EsriReplicaInfo> GetReplicaInfoAsync(this ArcGISHttpClient client,
            Uri featureServiceUri, Guid replicaId)
        {
            featureServiceUri = featureServiceUri.RemoveTrailingWhack();
            // "D" gives the hyphenated 36-character form with no braces.
            var uri = new Uri($"{featureServiceUri}/replicas/{replicaId:D}?f=json");

            var response = await client.GetAsync(uri);
            using (var sr = new StreamReader(await response.Content.ReadAsStreamAsync()))
            using (var reader = new JsonTextReader(sr))
            {
                // The body must be a single JSON object.
                return
                    JObject.Load(reader)
                        .ToObject<EsriReplicaInfo>();
            }
        }

        /// <summary>
        /// Maps one entry of the replicas listing. Note the server's "replicaID" casing.
        /// </summary>
        public class ReplicaIdentity
        {
            /// <summary>
            ///     Gets or sets the name of the replica.
            /// </summary>
            [JsonProperty("replicaName")]
            public string ReplicaName { get; set; }

            /// <summary>
            ///     Gets or sets the replica id.
            /// </summary>
            [JsonProperty("replicaID")]
            public Guid ReplicaId { get; set; }
        }

        /// <summary>
        /// Sends the parameters as a GET query, or as a form POST when forced or when the URL would
        /// pass 2047 characters.
        /// </summary>
        public static Task<HttpResponseMessage> GetOrPostAsync(this ArcGISHttpClient client, string requestUri,
            Dictionary<string, string> parameters, CancellationToken cancellationToken, bool forcePost,
            HttpCompletionOption completionOption)
        {
            // An empty URI is rejected like null.
            if (string.IsNullOrEmpty(requestUri))
            {
                throw new ArgumentNullException(nameof(requestUri));
            }

            var sb = new StringBuilder(requestUri);
            if (parameters != null)
            {
                var sbParam = new StringBuilder();
                // Keys are appended as given and only values are escaped. A null value becomes a
                // bare key with no '='.
                foreach (var param in parameters)
                {
                    if (sbParam.Length > 0)
                    {
                        sbParam.Append("&");
                    }

                    if (param.Value != null)
                    {
                        sbParam.AppendFormat("{0}={1}", param.Key, EsriUriHelper.EscapeDataString(param.Value));
                    }
                    else
                    {
                        sbParam.AppendFormat("{0}", param.Key);
                    }
                }

                // For example, a 100-character URI with 1950 characters of parameters totals 2050,
                // so it is posted.
                if (forcePost || sb.Length + sbParam.Length > 2047)
                {
                    // The POST body is built from the same dictionary, but there a null value is
                    // sent as "key=" rather than a bare key.
                    var requestMessage = new HttpRequestMessage(HttpMethod.Post, requestUri)
                    {
                        Content = new EsriFormUrlEncodedContent(parameters)
                    };
                    return client.SendAsync(requestMessage, completionOption, cancellationToken);
                }

                // "a" becomes "a?" and "a?x=1" becomes "a?x=1&". "a?" and "a?x=1&" are left
                // unchanged.
                if (!requestUri.Contains("?"))
                {
                    sb.Append('?');
                }
                else if (!requestUri.EndsWith("&") && !requestUri.EndsWith("?"))
                {
                    sb.Append('&');
                }

                sb.Append(sbParam);
            }

            // With null parameters the URI is sent as a GET, unchanged.
            return client.GetAsync(sb.ToString(), completionOption, cancellationToken);
        }
    }

    /// <summary>
    /// Form-urlencoded body in UTF-8. Keys and values are both escaped, and spaces are sent as '+'.
    /// </summary>
    public class EsriFormUrlEncodedContent : ByteArrayContent
    {
        public EsriFormUrlEncodedContent(IEnumerable<KeyValuePair<string, string>> nameValueCollection)
            : base(GetContentByteArray(nameValueCollection))
        {
            Headers.ContentType = new MediaTypeHeaderValue("application/x-www-form-urlencoded");
        }

        private static string Encode(string data)
        {
            if (!string.IsNullOrEmpty(data))
            {
                // EscapeDataString has already turned a literal '+' into %2B, so '+' now means
                // only a space.
                return EsriUriHelper.EscapeDataString(data).Replace("%20", "+");
            }
            // Null and empty both encode to nothing, so such a pair is written as "key=".
            return string.Empty;
        }

        private static byte[] GetContentByteArray(IEnumerable<KeyValuePair<string, string>> nameValueCollection)
        {
            // An empty collection gives a zero-length body.
            if (nameValueCollection == null)
            {
                throw new ArgumentNullException(nameof(nameValueCollection));
            }

            var sb = new StringBuilder();
            foreach (var current in nameValueCollection)
            {
                if (sb.Length > 0)
                {
                    sb.Append('&');
                }
                sb.Append(Encode(current.Key));
                sb.Append('=');
                sb.Append(Encode(current.Value));
            }

            return Encoding.UTF8.GetBytes(sb.ToString());
        }
    }

    internal static class EsriUriHelper
    {
        /// <summary>
        /// Longer strings are escaped in chunks of this many characters and then concatenated.
        /// </summary>
        private const int MaximumLimit = 32000;

        public static string EscapeDataString(string stringToEscape)
        {
            // Null input throws at the length check.
            if (stringToEscape.Length < MaximumLimit)
            {
                return Uri.EscapeDataString(stringToEscape);
            }

            var sb = new StringBuilder();
            // For example, 70000 characters give chunk indexes 0 to 2: [0,32000), [32000,64000)
            // and [64000,70000). An exact multiple leaves an empty last chunk, which escapes to
            // nothing.
            var lastChunkIndex = stringToEscape.Length/MaximumLimit;
            for (var i = 0; i <= lastChunkIndex; i++)
            {
                if (i < lastChunkIndex)
                {
                    sb.Append(Uri.EscapeDataString(stringToEscape.Substring(MaximumLimit*i, MaximumLimit)));
                }
                else
                {
                    sb.Append(Uri.EscapeDataString(stringToEscape.Substring(MaximumLimit*i)));
                }
            }
            return sb.ToString();
        }
    }
}

/*
 * Serves a file from a Web API controller: the path overload checks its arguments and that the
 * file exists, opens the file for reading, and passes the stream to the ProgressiveDownload
 * overload that takes a stream. The helpers test for a ".gz" name, a Range header holding at least
 * one range, and an Accept-Encoding list that contains gzip.
 */
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Http;
using System.Net.Http.Headers;
using System.Web.Http;
using EnsureThat;

namespace EvreVex.Sync.Common.Extensions
{
    public static partial class ProgressiveDownloadExtensions
    {
        public static HttpResponseMessage ProgressiveDownload(this ApiController controller, string path)
        {
            Ensure.That(controller, nameof(controller)).IsNotNull();
            Ensure.That(path, nameof(path)).IsNotNullOrEmpty();

            var fileInfo = new FileInfo(path);

            if (!fileInfo.Exists)
            {
                // A missing file becomes a 404 response rather than an IO exception.
                throw new HttpResponseException(HttpStatusCode.NotFound);
            }

            // The stream is opened here and passed on; this method does not dispose it.
            var stream = fileInfo.OpenRead();
            return ProgressiveDownload(controller, stream);
        }

        private static bool IsGzipPrecompressed(FileInfo file) { return file.Name.EndsWith(".gz"); }
        private static bool IsRangeRequest(HttpRequestMessage request) { return request.Headers.Range != null && request.Headers.Range.Ranges.Any(); }

        // for now, we don't handle weird HTTP 1.1 Accept-Encoding content-encoding q values
        private static bool AcceptsGzip(HttpRequestHeaders headers)
        {
            Ensure.That(headers, nameof(headers)).IsNotNull();

            // The value must equal a plain "gzip" entry, so "gzip;q=0.5" does not match.
            return headers.AcceptEncoding.Contains(new StringWithQualityHeaderValue("gzip"));
        }
    }
}

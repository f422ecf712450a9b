/*
 * Extends Web API controllers to stream a file from disk. The path-based ProgressiveDownload
 * checks its arguments and returns 404 through HttpResponseException when the file does not exist.
 * It then opens the file for reading and passes the stream to the stream-taking
 * ProgressiveDownload overload of this partial class. The private helpers test whether a request
 * has a non-empty Range header, whether a file name ends in .gz, and whether the headers list gzip
 * in Accept-Encoding.
 */
using System;
using System.IO;
using System.IO.Compression;
using System.Linq;
using System.Net;
using System.Net.Http;
using System.Net.Http.Headers;
using System.Web;
using System.Web.Http;

namespace PelsaVik.Services.Common.ASPNet
{
    public static partial class ProgressiveDownloadExtensions
    {
        public static HttpResponseMessage ProgressiveDownload(this ApiController controller, string path)
        {
            if (controller == null)
                throw new ArgumentNullException("controller");

            if (string.IsNullOrEmpty(path))
                throw new ArgumentNullException("path", "Value cannot be null or empty");

            var request = controller.Request;

            var file = new FileInfo(path);

            if (!file.Exists)
                throw new HttpResponseException(HttpStatusCode.NotFound);

            // The stream opened here is not disposed in this method.
            var fileStream = file.OpenRead();

            return controller.ProgressiveDownload(fileStream);
        }

        private static bool IsGzipPrecompressed(FileInfo file)
        {
            return file.Name.EndsWith(".gz");
        }

        private static bool IsRangeRequest(HttpRequestMessage request)
        {
            return request.Headers.Range != null && request.Headers.Range.Ranges.Any();
        }

        private static bool AcceptsGzip(HttpRequestHeaders headers)
        {
            if (headers == null)
                throw new ArgumentNullException("headers");

            return headers.AcceptEncoding.Contains(new StringWithQualityHeaderValue("gzip"));
        }
    }
}

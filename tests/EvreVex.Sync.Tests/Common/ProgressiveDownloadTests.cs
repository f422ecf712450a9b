/*
 * Checks the ProgressiveDownload controller extension on a gzip file. With a Range header and gzip
 * accepted, it sends the stored compressed bytes as 206 Partial Content. Without gzip acceptance,
 * it sends the decompressed bytes as 200. A path that does not exist gives an
 * HttpResponseException carrying 404.
 */
using System.IO;
using System.IO.Compression;
using System.Linq;
using System.Net;
using System.Net.Http;
using System.Net.Http.Headers;
using System.Text;
using System.Web.Http;
using EvreVex.Sync.Common.Extensions;
using Xunit;

namespace EvreVex.Sync.Tests.Common
{
    public class ProgressiveDownloadTests
    {
        /// <summary>
        /// ApiController is abstract, so this empty subclass only gives the extension a controller
        /// that holds a Request.
        /// </summary>
        private class DownloadController : ApiController
        {
        }

        private static readonly byte[] Content = Encoding.ASCII.GetBytes("replica geodatabase bytes");

        private static string GzipFile()
        {
            var path = Path.Combine(Path.GetTempPath(), Path.GetRandomFileName() + ".geodatabase.gz");
            // Disposing the GZipStream at the end of the block flushes the compressed data and
            // closes the file before its path is returned.
            using (var gzip = new GZipStream(File.Create(path), CompressionMode.Compress))
            {
                gzip.Write(Content, 0, Content.Length);
            }
            return path;
        }

        private static DownloadController Controller(RangeHeaderValue range, bool acceptsGzip)
        {
            var request = new HttpRequestMessage(HttpMethod.Get, "http://127.0.0.1/api/replicas/x/1");
            request.SetConfiguration(new HttpConfiguration());
            request.Headers.Range = range;
            if (acceptsGzip)
            {
                request.Headers.AcceptEncoding.Add(new StringWithQualityHeaderValue("gzip"));
            }
            return new DownloadController { Request = request };
        }

        [Fact]
        public void A_range_of_a_gzip_file_is_answered_with_206_and_gzip_encoding()
        {
            var path = GzipFile();
            var whole = File.ReadAllBytes(path);

            // Range 2-5 is inclusive, so four bytes, indexes 2 to 5, are expected. The range
            // applies to the file's compressed bytes as stored, not to the decompressed content.
            var response = Controller(new RangeHeaderValue(2, 5), true).ProgressiveDownload(path);

            Assert.Equal(HttpStatusCode.PartialContent, response.StatusCode);
            Assert.Equal(new[] { "gzip" }, response.Content.Headers.ContentEncoding.ToArray());
            Assert.Equal(whole.Skip(2).Take(4).ToArray(), response.Content.ReadAsByteArrayAsync().Result);
            // The Content-Range total is the compressed file's length, matching the bytes being
            // served still gzip-encoded.
            Assert.Equal(whole.Length, response.Content.Headers.ContentRange.Length);
        }

        [Fact]
        public void A_gzip_file_is_decompressed_for_a_caller_not_accepting_gzip()
        {
            var response = Controller(null, false).ProgressiveDownload(GzipFile());

            Assert.Equal(HttpStatusCode.OK, response.StatusCode);
            Assert.Empty(response.Content.Headers.ContentEncoding);
            Assert.Equal(Content, response.Content.ReadAsByteArrayAsync().Result);
        }

        [Fact]
        public void A_missing_file_is_404()
        {
            var exception = Assert.Throws<HttpResponseException>(() => Controller(null, true).ProgressiveDownload("/nonexistent/file.gz"));

            Assert.Equal(HttpStatusCode.NotFound, exception.Response.StatusCode);
        }
    }
}

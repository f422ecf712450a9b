/*
 * Turns an open stream into the controller's HTTP response, which can take one of three paths. A
 * gzip file for a caller that does not take gzip is sent as a decompressing 200. A range request
 * gets a 206, and anything else gets a whole 200. The response content takes over the stream; this
 * method disposes it itself only when the requested range is invalid.
 */
using System.IO;
using System.IO.Compression;
using System.Net;
using System.Net.Http;
using System.Net.Http.Headers;
using System.Web.Http;
using EnsureThat;

namespace EvreVex.Sync.Common.Extensions
{
    public static partial class ProgressiveDownloadExtensions
    {
        /// <summary>
        /// Answers the controller's request with the stream: a byte range with 206 (Partial Content), else the whole stream.
        /// A precompressed <c>.gz</c> file is sent as is with <c>Content-Encoding: gzip</c> to a caller accepting gzip,
        /// and decompressed for any other caller.
        /// </summary>
        public static HttpResponseMessage ProgressiveDownload(this ApiController controller, Stream stream)
        {
            Ensure.That(controller, nameof(controller)).IsNotNull();
            Ensure.That(stream, nameof(stream)).IsNotNull();

            var request = controller.Request;
            var mediaType = new MediaTypeHeaderValue("application/octet-stream");
            var fileStream = stream as FileStream;
            // Only a FileStream carries a file name, so streams of any other kind are never
            // treated as precompressed.
            var isGzip = fileStream != null && IsGzipPrecompressed(new FileInfo(fileStream.Name));

            // This path returns before Accept-Ranges is added and ignores any Range header, since
            // a decompressing GZipStream cannot seek to an offset.
            if (isGzip && !AcceptsGzip(request.Headers))
            {
                var decompressed = request.CreateResponse(HttpStatusCode.OK);
                decompressed.Content = new StreamContent(new GZipStream(stream, CompressionMode.Decompress));
                decompressed.Content.Headers.ContentType = mediaType;
                return decompressed;
            }

            HttpResponseMessage response;
            if (IsRangeRequest(request))
            {
                try
                {
                    response = request.CreateResponse(HttpStatusCode.PartialContent);
                    // Range offsets count bytes of the stream as stored, so for a gzip file they
                    // address the compressed bytes.
                    response.Content = new ByteRangeStreamContent(stream, request.Headers.Range, mediaType);
                }
                catch (InvalidByteRangeException invalidByteRangeException)
                {
                    // No content has taken the stream yet, so it must be closed here or the file
                    // handle stays open.
                    stream.Dispose();
                    // Web API turns this exception into a 416 (Requested Range Not Satisfiable)
                    // error response.
                    return request.CreateErrorResponse(invalidByteRangeException);
                }
            }
            else
            {
                response = request.CreateResponse(HttpStatusCode.OK);
                response.Content = new StreamContent(stream);
                response.Content.Headers.ContentType = mediaType;
            }

            // Both 200 and 206 answers advertise byte ranges, so a client may resume an
            // interrupted download with a Range header.
            response.Headers.AcceptRanges.Add("bytes");
            if (isGzip)
            {
                response.Content.Headers.ContentEncoding.Add("gzip");
            }
            return response;
        }
    }
}

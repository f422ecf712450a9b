using System.Net;
using System.Net.Http;

namespace PelsaVik.Services.Common.SDK
{
    /// <summary>
    ///  A service answered with a status other than success: the status and the body it sent.
    /// </summary>
    public class ServiceResponseException : HttpRequestException
    {
        /// <summary>
        /// With 404 and body "x", the message reads "The service answered 404 NotFound: x".
        /// </summary>
        public ServiceResponseException(HttpStatusCode statusCode, string body)
            : base($"The service answered {(int)statusCode} {statusCode}: {body}")
        {
            StatusCode = statusCode;
            // Null when the response had no content.
            Body = body;
        }

        public HttpStatusCode StatusCode { get; }

        public string Body { get; }
    }
}

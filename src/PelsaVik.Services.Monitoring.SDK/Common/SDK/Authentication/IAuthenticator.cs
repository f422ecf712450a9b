using System.Net.Http;
using System.Threading;
using System.Threading.Tasks;

namespace PelsaVik.Services.Common.SDK.Authentication
{
    /// <summary>
    ///  Puts the caller's credentials on a request before it is sent.
    /// </summary>
    public interface IAuthenticator
    {
        /// <summary>
        /// Called for each request before it is sent. It may fetch a token first and then set the
        /// Authorization header.
        /// </summary>
        Task AuthenticateAsync(HttpRequestMessage request, CancellationToken cancellationToken);
    }
}

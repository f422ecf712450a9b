using SolreTro.Driver;
using SolreTro.Driver.Authentication;

namespace EvreVex.Sync.IntegrationService.Extentions
{
    internal static class RequestExtensions
    {
        /// <summary>
        /// Attaches the authenticator only when it holds a refresh token; otherwise the request is
        /// left unchanged.
        /// </summary>
        public static void UseIfHasRefreshToken(this Request request, EsriPortalAuthenticator authenticator)
        {
            if (authenticator.HasRefreshToken)
            {
                request.UseAuthenticator(authenticator);
            }
        }
    }
}

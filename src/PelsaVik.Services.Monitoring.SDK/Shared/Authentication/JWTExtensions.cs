/*
 * Extension method that configures a MonitoringServiceClient to authenticate with a given JWT by
 * passing a JWTAuthenticator to UseAuthenticator.
 */
using PelsaVik.Services.Common.SDK.Authentication;

namespace PelsaVik.Services.Monitoring.SDK.Shared.Authentication
{
    public static class JWTExtensions
    {
        public static void UseJWT(this MonitoringServiceClient client, string jwt)
        {
            client.UseAuthenticator(new JWTAuthenticator(jwt));
        }
    }
}

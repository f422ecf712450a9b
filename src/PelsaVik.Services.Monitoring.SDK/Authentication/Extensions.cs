/*
 * Extension method that configures a MonitoringServiceClient for email and password sign-in by
 * handing it a UsernamePasswordAuthenticator built from the credentials and the Auth0 client id
 * and domain.
 */
using PelsaVik.Services.Common.SDK.Authentication;
using PelsaVik.Services.Monitoring.SDK.Shared;

namespace PelsaVik.Services.Monitoring.SDK.Authentication
{
    public static class Extensions
    {
        public static void UseUsernamePassword(this MonitoringServiceClient client, string email, string password, string auth0ClientId, string auth0Domain)
        {
            client.UseAuthenticator(new UsernamePasswordAuthenticator(email, password, auth0ClientId, auth0Domain));
        }
    }
}

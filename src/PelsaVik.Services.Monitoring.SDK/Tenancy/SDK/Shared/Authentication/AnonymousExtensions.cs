namespace PelsaVik.Services.Tenancy.SDK.Shared.Authentication
{
    /// <summary>
    /// Setting null replaces this client's authenticator for every later request it sends.
    /// </summary>
    public static class AnonymousExtensions
    {
        /// <summary>
        /// Sends the requests without credentials (the public tenant information needs none).
        /// </summary>
        public static void UseAnonymous(this TenancyServiceClient client)
        {
            client.UseAuthenticator(null);
        }
    }
}

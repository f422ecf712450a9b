/*
 * Supplies the JSON key that parameter contracts use for refresh tokens.
 */
namespace EvreVex.Sync.Contracts.Parameters
{
    public static class AuthenticationConstants
    {
        public const string EsriAuthenticationRefreshToken = "esriAuthenticationRefreshToken";
    }
}

/*
 * Turns an Authorization header's scheme and credentials into a ClaimsPrincipal, using the
 * application name and tenant info provider taken from SecurityConfiguration at construction. Its
 * string constants are the request property keys and scheme names that the authentication handler,
 * the authorization attributes and SecurityExtensions use to share the principal, its scheme and
 * any error.
 */
using System.Security.Claims;
using PelsaVik.Services.Common.Security;


namespace PelsaVik.Services.Common.ASPNet.Security
{
    public class Authentication
    {
        const string DefaultIssuer = "LOCAL AUTHORITY";
        public const string Federated = "Federated";
        public const string Bearer = "Bearer";
        public const string TestingAudience = "MobileSync";
        public const string Issuer = "SEGeoQA";
        public const string MessagePrincipalKey = "identity.currentprincipal";
        public const string MessagePrincipalKeyError = "identity.currentprincipal.error";
        public const string MessagePrincipalKeyScheme = "identity.currentprincipal.scheme";
        private readonly string _appName;
        private readonly ITenantInfoProvider _tenantInfoProvider;

        public Authentication(SecurityConfiguration config)
        {
            _appName = config.ApplicationName;
            _tenantInfoProvider = config.TenantInfoProvider;
        }

        //used by runtime for self contained tokens
        public ClaimsPrincipal CreateClaimsPrincipal(string scheme, string credentials)
        {
            ClaimsPrincipal principal = null;

            //only bearer tokens are validated; other schemes yield no principal
            if (string.Compare(scheme, Authentication.Bearer, System.StringComparison.InvariantCultureIgnoreCase) == 0)
            {
                // This is reached for any casing of the scheme, such as "bearer". Every other
                // scheme leaves the principal null.
                principal = JsonWebToken.ValidateToken(credentials, _tenantInfoProvider, _appName);
            }

            return principal;
        }

    }

}

/*
 * Wires authentication into a Web API configuration. It validates SecurityConfiguration against
 * its data annotations, registers the authentication message handler, and then hands the security
 * group provider to AuthorizePrivilege.
 */
using System.Web.Http;
using System.Web.Http.Filters;
using System.Collections.Generic;
using System.ComponentModel.DataAnnotations;
using System.Linq;
using System.Net.Http;

namespace PelsaVik.Services.Common.ASPNet.Security
{
    public static class AuthenticationConfiguration
    {
        public static void Configure(HttpConfiguration config, SecurityConfiguration securityConfig)
        {
            // Validate Security Configuration Parameters
            var results = new List<ValidationResult>();
            var validationContext = new ValidationContext(securityConfig, null, null);
            // The final true validates every annotated property, not only the Required ones, and
            // all failures are joined into one exception message.
            if (!Validator.TryValidateObject(securityConfig, validationContext, results, true))
            {
                throw new AuthenticationConfigurationException(
                    "Security configuration did not supply all needed config: " + string.Join(", ", results.Select(e => e.ErrorMessage)));
            }

            config.MessageHandlers.Add(new Auth0AuthenticationHandler(securityConfig));

            AuthorizePrivilege.Configure(securityConfig.SecurityGroupProvider);
        }
    }
}

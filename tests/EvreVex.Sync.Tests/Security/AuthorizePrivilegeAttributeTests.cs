/*
 * Checks the AuthorizePrivilege attributes for Web API and MVC. A principal whose group grants
 * DownloadReplica in its tenant passes with no response set. No principal gets 401, and a
 * principal lacking the privilege or the tenant claim gets 403. The constructor configures one
 * in-memory group through the static Configure before each test.
 */
using System.IO;
using System.Net;
using System.Net.Http;
using System.Security.Claims;
using System.Web;
using System.Web.Http;
using System.Web.Http.Controllers;
using System.Web.Mvc;
using System.Web.Routing;
using PelsaVik.Services.Common.ASPNet.Security;
using Xunit;

namespace EvreVex.Sync.Tests.Security
{
    public class AuthorizePrivilegeAttributeTests
    {
        public AuthorizePrivilegeAttributeTests()
        {
            // xUnit builds a new instance per test, so this configuration is reapplied for every
            // test.
            AuthorizePrivilege.Configure(new InMemorySecurityGroupProvider(new[]
            {
                new InMemorySecurityGroupProviderTests.Group("evrevex", "Mobile.Sync.User", "DownloadReplica", "DownloadDelta")
            }));
        }

        // A principal as JsonWebToken gives it.
        private static ClaimsPrincipal Principal(string tenantId, string group)
        {
            // A non-null authentication type makes the identity authenticated.
            var identity = new ClaimsIdentity("Federation");
            identity.AddClaim(new Claim("groups", group));
            // A null tenant leaves the tenant claim out, which tests the forbidden path.
            if (tenantId != null)
            {
                identity.AddClaim(new Claim("http://schemas.miner.com/claims/TenantID", tenantId));
            }
            return new ClaimsPrincipal(identity);
        }

        private static HttpStatusCode? Authorize(ClaimsPrincipal principal)
        {
            HttpContext.Current = new HttpContext(new HttpRequest("", "http://localhost/", ""), new HttpResponse(TextWriter.Null));
            var request = new HttpRequestMessage();
            request.SetConfiguration(new HttpConfiguration());
            if (principal != null)
            {
                // The principal travels in the request properties; it is left out to test the
                // unauthorized case.
                request.Properties[Authentication.MessagePrincipalKey] = principal;
            }
            var context = new HttpActionContext { ControllerContext = new HttpControllerContext { Request = request } };

            new AuthorizePrivilegeAttribute("DownloadReplica").OnAuthorization(context);

            // Null means the attribute let the request through; otherwise it is the status the
            // attribute set.
            return context.Response?.StatusCode;
        }

        [Fact]
        public void A_caller_holding_the_privilege_passes()
        {
            Assert.Null(Authorize(Principal("evrevex", "Mobile.Sync.User")));
        }

        [Fact]
        public void A_caller_without_a_principal_is_unauthorized()
        {
            Assert.Equal(HttpStatusCode.Unauthorized, Authorize(null));
        }

        [Fact]
        public void A_caller_without_the_privilege_or_a_tenant_is_forbidden()
        {
            // A wrong group and the right group without a tenant claim are both forbidden.
            Assert.Equal(HttpStatusCode.Forbidden, Authorize(Principal("evrevex", "Portal.Viewer")));
            Assert.Equal(HttpStatusCode.Forbidden, Authorize(Principal(null, "Mobile.Sync.User")));
        }

        [Fact]
        public void The_MVC_attribute_forbids_a_signed_in_caller_without_the_privilege()
        {
            // The MVC attribute reads the caller from HttpContext.User.
            var http = new HttpContext(new HttpRequest("", "http://localhost/", ""), new HttpResponse(TextWriter.Null)) { User = Principal("evrevex", "Portal.Viewer") };
            var context = new AuthorizationContext { HttpContext = new HttpContextWrapper(http), RouteData = new RouteData() };

            new AuthorizePrivilegeMVCAttribute("DownloadReplica").OnAuthorization(context);

            // The MVC attribute sets a status-code result rather than a response message.
            Assert.Equal(403, Assert.IsType<HttpStatusCodeResult>(context.Result).StatusCode);
        }
    }
}

using System;
using System.Net;
using System.Net.Http;
using System.Security.Claims;
using System.Web;
using System.Web.Http.Controllers;
using System.Web.Http.Filters;
using System.Web.Mvc;
using PelsaVik.Services.Common.Security;
using ActionFilterAttribute = System.Web.Http.Filters.ActionFilterAttribute;

namespace PelsaVik.Services.Common.ASPNet.Security
{
    /// <summary>
    /// Each attribute is its own filter, so a method with several attributes needs every listed
    /// privilege. LinkService collects the same set.
    /// </summary>
    [AttributeUsage(AttributeTargets.Method, AllowMultiple = true)]
    public sealed class AuthorizePrivilegeAttribute : AuthorizationFilterAttribute
    {
        public Privilege RequiredPrivilege { get; set; }

        public AuthorizePrivilegeAttribute(string privilege)
        {
            RequiredPrivilege = new Privilege(privilege);
        }

        /// <summary>
        /// The principal is read from the request properties first, then from
        /// HttpContext.Current.User.
        /// </summary>
        public override void OnAuthorization(HttpActionContext actionContext)
        {
            // try to pull the claims off the context.
            actionContext.Request.Properties.TryGetValue(Authentication.MessagePrincipalKey, out var principalObject);

            // backup in case it really is MVC command.
            if (principalObject == null)
            {
                // not in context so check for MVC pattern
                principalObject = HttpContext.Current.User;
            }

            // ok we tried we have nothing but null reference at this point
            var identity = GetIdentity(principalObject as ClaimsPrincipal);

            if (identity == null)
            {
                // The handler may store a specific reason under the error key; otherwise a generic
                // message is used.
                if (!actionContext.Request.Properties.TryGetValue(Authentication.MessagePrincipalKeyError, out var principalError))
                {
                    principalError = "Token expired or no token information provided";
                }
                // No identity means 401. An identity without tenant or privilege gets 403 below.
                var response = actionContext.Request.CreateErrorResponse(HttpStatusCode.Unauthorized, principalError.ToString());

                //this header is to suppress AD's authentication challenge (which would kick in Windows SSO) 
                response.Headers.Add("X-FormsRedirect-Suppress", "true");

                actionContext.Response = response;

                // The base call still runs after Response is set; the response set here is what
                // ends the request.
                base.OnAuthorization(actionContext);
                return;
            }

            // Both checks are needed: a tenant id claim first, then the privilege.
            if (!identity.Claims.HasTenantId() ||  // claims has tenantid
                !AuthorizePrivilege.HasPrivilege(identity.Claims, RequiredPrivilege)) // claims contains required privilege
            {
                const string message = "Not Authorized";
                actionContext.Response = actionContext.Request.CreateErrorResponse(HttpStatusCode.Forbidden, message);
                base.OnAuthorization(actionContext);
                return;
            }
            base.OnAuthorization(actionContext);
        }

        private static ClaimsIdentity GetIdentity(ClaimsPrincipal principal)
        {
            ClaimsIdentity identity = null;
            if (principal != null)
                identity = principal.Identity as ClaimsIdentity;
            return identity;
        }
    }
}

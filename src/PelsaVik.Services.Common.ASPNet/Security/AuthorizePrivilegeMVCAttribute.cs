/*
 * Guards MVC actions by requiring a privilege. MVC's AuthorizeAttribute first checks
 * authentication. After that, the user's claims must carry a tenant ID and pass
 * AuthorizePrivilege.HasPrivilege for the privilege named in the constructor; otherwise the result
 * becomes 403 Forbidden.
 */
using System;
using System.Net;
using System.Security.Claims;
using System.Web.Mvc;
using System.Web.Security;
using PelsaVik.Services.Common.Security;

namespace PelsaVik.Services.Common.ASPNet.Security
{
    [AttributeUsage(AttributeTargets.Method)]
    public sealed class AuthorizePrivilegeMVCAttribute : AuthorizeAttribute
    {
        public Privilege RequiredPrivilege { get; set; }

        public AuthorizePrivilegeMVCAttribute(string privilege)
        {
            RequiredPrivilege = new Privilege(privilege);
        }

        public override void OnAuthorization(AuthorizationContext authContext)
        {
            base.OnAuthorization(authContext);

            // if user is not authorized or not logged in we need to forward on the result
            if(authContext.Result != null)
            {
                // The base result is executed at once so that its status is written to the
                // response. Only a 401 stops here; any other status falls through to the privilege
                // check.
                authContext.Result.ExecuteResult(authContext.Controller.ControllerContext);
                if (authContext.HttpContext.Response.StatusCode == (int) HttpStatusCode.Unauthorized)
                    return;
            }

            var identity = authContext.HttpContext.User.Identity as ClaimsIdentity;
            
            if (!identity.Claims.HasTenantId() || // claims has tenantid
                !AuthorizePrivilege.HasPrivilege(identity.Claims, RequiredPrivilege)) // claims contains required privilege
            {
                const string message = "Not Authorized";
                authContext.Result = new HttpStatusCodeResult((int) HttpStatusCode.Forbidden, message);
            }
        }


    }
}

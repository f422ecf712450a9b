// Stand-in for Microsoft.AspNet.WebApi.Cors's EnableCorsAttribute (not served): it answers each response of the
// controller with the CORS headers for the origins, headers and methods it names.
using System.Web.Http.Filters;

namespace System.Web.Http.Cors
{
    [AttributeUsage(AttributeTargets.Class | AttributeTargets.Method, AllowMultiple = false)]
    public sealed class EnableCorsAttribute : ActionFilterAttribute
    {
        private readonly string _origins;
        private readonly string _headers;
        private readonly string _methods;

        public EnableCorsAttribute(string origins, string headers, string methods)
        {
            _origins = origins;
            _headers = headers;
            _methods = methods;
        }

        public override void OnActionExecuted(HttpActionExecutedContext actionExecutedContext)
        {
            var response = actionExecutedContext.Response;
            if (response != null && actionExecutedContext.Request.Headers.Contains("Origin"))
            {
                response.Headers.Add("Access-Control-Allow-Origin", _origins);
                response.Headers.Add("Access-Control-Allow-Headers", _headers);
                response.Headers.Add("Access-Control-Allow-Methods", _methods);
            }
        }
    }
}

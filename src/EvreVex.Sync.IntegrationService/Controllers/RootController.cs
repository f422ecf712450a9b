using System;
using System.Reflection;
using System.Web.Http;
using System.Web.Http.Cors;
using log4net;
using Newtonsoft.Json.Linq;

namespace EvreVex.Sync.IntegrationService.Controllers
{
    /// <summary>
    /// API route describing the service and its version.
    /// </summary>
    [EnableCors(origins: "*", headers: "*", methods: "*")]
    [RoutePrefix("")]
    public class RootController : ApiController
    {
        /// <summary>
        /// Read once per process from the assembly containing this controller, so the reported
        /// value is the deployed build's version.
        /// </summary>
        private static readonly Version _version = Assembly.GetExecutingAssembly().GetName().Version;

        /// <summary>
        /// Return the service name, assembly version and API version.
        /// </summary>
        [Route("")]
        [HttpGet]
        public IHttpActionResult GetVersion()
        {
            // Body is {"mobile.sync":{"service":"intsvc","assembly-version":...,"api-version":1}};
            // api-version is a fixed literal, not taken from the assembly.
            return Ok(new JObject(
                new JProperty("mobile.sync",
                    new JObject(
                        new JProperty("service", "intsvc"), 
                        new JProperty("assembly-version", _version.ToString()),
                        new JProperty("api-version", 1)
                    )
                )
            ));
        }
    }
}

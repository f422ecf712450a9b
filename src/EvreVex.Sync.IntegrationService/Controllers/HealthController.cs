using System.Web.Http;
using System.Web.Http.Cors;
using Newtonsoft.Json.Linq;

namespace EvreVex.Sync.IntegrationService.Controllers
{
    /// <summary>
    /// API routes to check the health of the service.
    /// </summary>
    [EnableCors(origins: "*", headers: "*", methods: "*")]
    [RoutePrefix("api/health")]
    public class HealthController : ApiController
    {
        /// <summary>
        /// Return a 'ok' status message to indicate service is reachable.
        /// </summary>
        [HttpGet]
        public IHttpActionResult HealthCheck()
        {
            // Answers 200 with {"status":"ok"} and checks no dependencies, so it only shows that
            // the process is serving requests.
            return this.Ok(new JObject(new JProperty("status", "ok")));
        }
    }
}

using System.Web.Http;

namespace EvreVex.Sync.IntegrationService.App_Start
{
    /// <summary>
    ///     Web API routes and the Unity resolver that builds the controllers.
    /// </summary>
    public static class WebApiConfig
    {
        public static void Register(HttpConfiguration config)
        {
            // Installs the Unity resolver before routes are mapped, so controllers come from the
            // container.
            UnityWebApiActivator.Start();

            config.MapHttpAttributeRoutes();

            config.Routes.MapHttpRoute(
                name: "DefaultApi",
                routeTemplate: "api/{controller}/{id}",
                defaults: new { id = RouteParameter.Optional });
        }
    }
}

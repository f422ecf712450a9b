// Stand-in servers for the services the integration service talks to (none can be had here): each area maps
// its own paths on one listener, by default http://127.0.0.1:5100 (the first argument overrides it).
var builder = WebApplication.CreateBuilder(args);
var app = builder.Build();
Stubs.Map(app, Path.Combine(AppContext.BaseDirectory, "data"));
app.Run(args.Length > 0 ? args[0] : "http://127.0.0.1:5100");

static partial class Stubs
{
    public static void Map(WebApplication app, string dataFolder)
    {
        MapIdentity(app, dataFolder);
        MapArcGis(app, dataFolder);
    }

    // Tenancy, Monitoring and the Auth0 sign-in stand-in.
    static partial void MapIdentity(WebApplication app, string dataFolder);

    // The ArcGIS Server feature service and the ArcGIS portal's token exchange.
    static partial void MapArcGis(WebApplication app, string dataFolder);
}

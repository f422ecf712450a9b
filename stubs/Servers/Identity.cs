// Stand-in for the Tenancy service, the Monitoring service and the Auth0 sign-in (password grant), none of which
// can be had here. Data: data/tenants.json (tenants: alias, Auth0 domain, Auth0 apps, services), data/users.json
// (who can sign in: email, password, name, tenant, groups, an ArcGIS refresh token) and data/auth0.pfx (the certificate and key that sign
// the RS256 tokens; each tenant app carries that certificate, PEM, as its publicKey). Statuses are kept in memory.
using System.Buffers.Text;
using System.Collections.Concurrent;
using System.Security.Cryptography;
using System.Security.Cryptography.X509Certificates;
using System.Text;
using System.Text.Json.Nodes;

static partial class Stubs
{
    static partial void MapIdentity(WebApplication app, string dataFolder)
    {
        var tenants = JsonNode.Parse(File.ReadAllText(Path.Combine(dataFolder, "tenants.json"))).AsArray();
        var users = JsonNode.Parse(File.ReadAllText(Path.Combine(dataFolder, "users.json"))).AsArray();
        var certificate = X509CertificateLoader.LoadPkcs12FromFile(Path.Combine(dataFolder, "auth0.pfx"), "");
        var statuses = new ConcurrentDictionary<string, JsonObject>();

        JsonNode FindTenant(string id) => tenants.FirstOrDefault(t =>
            string.Equals((string)t["tenantId"], id, StringComparison.OrdinalIgnoreCase) ||
            string.Equals((string)t["tenantAlias"], id, StringComparison.OrdinalIgnoreCase));

        bool IsAppOf(JsonNode tenant, string clientId) => tenant["auth0Apps"].AsArray().Any(a => (string)a["clientId"] == clientId);

        // A token is good when this stand-in signed it, it has not expired, and its issuer and audience are its tenant's.
        bool IsSignedIn(HttpRequest request)
        {
            var header = request.Headers.Authorization.ToString();
            var parts = header.StartsWith("Bearer ", StringComparison.OrdinalIgnoreCase) ? header[7..].Split('.') : [];
            if (parts.Length != 3)
            {
                return false;
            }
            using var rsa = certificate.GetRSAPublicKey();
            if (!rsa.VerifyData(Encoding.ASCII.GetBytes(parts[0] + "." + parts[1]), Base64Url.DecodeFromChars(parts[2]), HashAlgorithmName.SHA256, RSASignaturePadding.Pkcs1))
            {
                return false;
            }
            var claims = JsonNode.Parse(Base64Url.DecodeFromChars(parts[1]));
            var tenant = FindTenant((string)claims["tenantId"]);
            return tenant != null && (string)claims["iss"] == (string)tenant["auth0Domain"] && IsAppOf(tenant, (string)claims["aud"])
                && (long)claims["exp"] > DateTimeOffset.UtcNow.ToUnixTimeSeconds();
        }

        app.MapGet("/tenancy/api/v1/tenants/{id}/public", (string id) => FindTenant(id) is JsonNode tenant ? Results.Json(tenant) : Results.NotFound());

        app.MapPost("/auth0/oauth/token", async (HttpRequest request) =>
        {
            var form = await request.ReadFormAsync();
            // Only the password grant is answered here, while Auth0 itself also accepts other
            // grants such as client_credentials, authorization_code and refresh_token.
            if (form["grant_type"] != "password")
            {
                return Results.Json(new { error = "unsupported_grant_type" }, statusCode: 400);
            }
            var user = users.FirstOrDefault(u => string.Equals((string)u["email"], form["username"], StringComparison.OrdinalIgnoreCase) && (string)u["password"] == form["password"]);
            var tenant = user == null ? null : FindTenant((string)user["tenantId"]);
            if (tenant == null)
            {
                return Results.Json(new { error = "invalid_grant", error_description = "Wrong email or password." }, statusCode: 403);
            }
            if (!IsAppOf(tenant, form["client_id"]))
            {
                return Results.Json(new { error = "unauthorized_client", error_description = "Unknown client_id for this tenant." }, statusCode: 401);
            }
            var now = DateTimeOffset.UtcNow.ToUnixTimeSeconds();
            // The form's scope and audience are never read, so every sign-in gets the same claims,
            // while Auth0 shapes its tokens by them.
            var payload = new JsonObject
            {
                ["iss"] = (string)tenant["auth0Domain"],
                ["sub"] = "auth0|" + (string)user["email"],
                ["aud"] = form["client_id"].ToString(),
                ["iat"] = now,
                ["exp"] = now + 3600,
                ["name"] = (string)user["name"],
                ["email"] = (string)user["email"],
                ["tenantId"] = (string)tenant["tenantId"],
                ["groups"] = user["groups"].DeepClone()
            };
            if (user["esriAuthenticationRefreshToken"] != null)
            {
                payload["esriAuthenticationRefreshToken"] = (string)user["esriAuthenticationRefreshToken"];
            }
            // This header carries no kid, which Auth0 puts in the header of each token it signs.
            var unsigned = Base64Url.EncodeToString(Encoding.UTF8.GetBytes("{\"alg\":\"RS256\",\"typ\":\"JWT\"}")) + "." + Base64Url.EncodeToString(Encoding.UTF8.GetBytes(payload.ToJsonString()));
            using var rsa = certificate.GetRSAPrivateKey();
            var token = unsigned + "." + Base64Url.EncodeToString(rsa.SignData(Encoding.ASCII.GetBytes(unsigned), HashAlgorithmName.SHA256, RSASignaturePadding.Pkcs1));
            // One token is sent as both access_token and id_token, whereas Auth0 issues two
            // distinct tokens and gives an id_token only when the openid scope is asked for.
            return Results.Json(new { access_token = token, id_token = token, token_type = "Bearer", expires_in = 3600 });
        });

        app.MapPost("/monitoring/api/v1/servicestatus", async (HttpRequest request) =>
        {
            if (!IsSignedIn(request))
            {
                return Results.Unauthorized();
            }
            var status = (await JsonNode.ParseAsync(request.Body)).AsObject();
            var id = $"{status["serviceName"]}|{status["serverName"]}|{status["tenantId"]}".ToLowerInvariant();
            status["id"] = id;
            status["updatedOn"] = DateTimeOffset.UtcNow;
            statuses[id] = status;
            return Results.Json(status);
        });

        app.MapGet("/monitoring/api/v1/servicestatus", (HttpRequest request, string serviceName, string serverName, string tenantId) =>
        {
            if (!IsSignedIn(request))
            {
                return Results.Unauthorized();
            }
            bool Matches(JsonObject s, string key, string wanted) => string.IsNullOrEmpty(wanted) || string.Equals((string)s[key], wanted, StringComparison.OrdinalIgnoreCase);
            var values = statuses.Values.Where(s => Matches(s, "serviceName", serviceName) && Matches(s, "serverName", serverName) && Matches(s, "tenantId", tenantId));
            return Results.Json(new { values });
        });
    }
}

/*
 * Runs HTTP requests against an in-memory HttpServer built from the service's own route and
 * security setup, over a temporary storage directory. Static fields are initialised in declaration
 * order, so Storage exists before Configure registers it in the Unity container that replaces
 * UnityConfig's. Get sends every request with gzip accepted, plus an optional byte range and
 * bearer token. Store writes replica and delta files at the paths the storage helper builds, which
 * is where the controllers look for them.
 */
using System;
using System.IO;
using System.IO.Compression;
using System.Linq;
using System.Net;
using System.Net.Http;
using System.Net.Http.Headers;
using System.Reflection;
using System.Text;
using System.Threading.Tasks;
using System.Web;
using System.Web.Http;
using EvreVex.Sync.Common.Storage;
using EvreVex.Sync.IntegrationService;
using EvreVex.Sync.IntegrationService.App_Start;
using EvreVex.Sync.Tests.Security;
using Newtonsoft.Json.Linq;
using PelsaVik.Services.Common.ASPNet.Security;
using PelsaVik.Services.Common.Security;
using Unity;
using Xunit;

namespace EvreVex.Sync.Tests.Service
{
    // Each HTTP job through the service's own WebApiConfig, SecurityConfig and controllers, in memory.
    public class HttpJobsTests
    {
        /// <summary>
        /// A random temporary folder shared by every test here; it also supplies the website
        /// address used in the redirect test.
        /// </summary>
        private static readonly IStorageHelper Storage = StorageHelperTests.Helper(Path.Combine(Path.GetTempPath(), Path.GetRandomFileName()));
        private static readonly HttpServer Server = Configure();
        /// <summary>
        /// Tests that share this id use different generations (replica 1 and 2, delta 4), so their
        /// files do not overwrite each other.
        /// </summary>
        private static readonly Guid ReplicaId = Guid.NewGuid();

        // UnityConfig's container asks the Tenancy service; the test gives it a container of its own instead.
        private static HttpServer Configure()
        {
            var container = new UnityContainer();
            container.RegisterInstance(Storage);
            container.RegisterInstance(JsonWebTokenTests._tenants);
            // The groups come from the service's own SecurityConfig for tenant "evrevex", so the
            // 401 and 403 tests check the service's real privilege rules.
            container.RegisterInstance<ISecurityGroupProvider>(new InMemorySecurityGroupProvider(SecurityConfig.GetSecurityGroups("evrevex")));
            // The field's value is replaced through reflection with a Lazy that returns the test
            // container; the value must be a Lazy<IUnityContainer> or SetValue throws.
            typeof(UnityConfig).GetField("container", BindingFlags.NonPublic | BindingFlags.Static).SetValue(null, new Lazy<IUnityContainer>(() => container));

            var config = new HttpConfiguration();
            WebApiConfig.Register(config);
            SecurityConfig.Register(config);
            config.DependencyResolver = GlobalConfiguration.Configuration.DependencyResolver;
            return new HttpServer(config);
        }

        /// <summary>
        /// Writes the 11 ASCII bytes of "geodatabase" through gzip and returns the compressed file
        /// bytes, which the service is expected to send back unchanged.
        /// </summary>
        private static byte[] Store(string path)
        {
            Directory.CreateDirectory(Path.GetDirectoryName(path));
            // Disposing the GZipStream flushes the gzip trailer and closes the file before
            // ReadAllBytes reads it back.
            using (var gzip = new GZipStream(File.Create(path), CompressionMode.Compress))
            {
                gzip.Write(Encoding.ASCII.GetBytes("geodatabase"), 0, 11);
            }
            return File.ReadAllBytes(path);
        }

        private static Task<HttpResponseMessage> Get(string path, string token = null, RangeHeaderValue range = null)
        {
            // Gives code that reads HttpContext.Current a localhost request and a response whose
            // output is discarded; it is set again on each call.
            HttpContext.Current = new HttpContext(new HttpRequest("", "http://localhost/", ""), new HttpResponse(TextWriter.Null));
            var request = new HttpRequestMessage(HttpMethod.Get, "http://localhost/" + path);
            request.Headers.AcceptEncoding.Add(new StringWithQualityHeaderValue("gzip"));
            request.Headers.Range = range;
            if (token != null)
            {
                request.Headers.Authorization = new AuthenticationHeaderValue("Bearer", token);
            }
            return new HttpClient(Server).SendAsync(request);
        }

        [Fact]
        public async Task Root_names_the_service_and_api_version()
        {
            // The root response nests its fields under the "mobile.sync" key.
            var body = JObject.Parse(await (await Get("")).Content.ReadAsStringAsync())["mobile.sync"];

            Assert.Equal("intsvc", (string)body["service"]);
            Assert.Equal(typeof(WebApiApplication).Assembly.GetName().Version.ToString(), (string)body["assembly-version"]);
            Assert.Equal(1, (int)body["api-version"]);
        }

        [Fact]
        public async Task Health_is_ok()
        {
            Assert.Equal("ok", (string)JObject.Parse(await (await Get("api/health")).Content.ReadAsStringAsync())["status"]);
        }

        [Fact]
        public async Task A_replica_is_downloaded_gzipped()
        {
            var bytes = Store(Storage.BuildFullZippedReplicaPath(ReplicaId, 1));

            var response = await Get($"api/replicas/{ReplicaId}/1", JsonWebTokenTests.Token());

            Assert.Equal(HttpStatusCode.OK, response.StatusCode);
            // The body equals the stored compressed bytes while Content-Encoding says gzip, so the
            // file is served as it is on disk and not compressed a second time.
            Assert.Equal("gzip", response.Content.Headers.ContentEncoding.Single());
            Assert.Equal(bytes, await response.Content.ReadAsByteArrayAsync());
        }

        [Fact]
        public async Task A_range_of_a_replica_is_206()
        {
            var bytes = Store(Storage.BuildFullZippedReplicaPath(ReplicaId, 2));

            // RangeHeaderValue(1, 4) asks for bytes 1 to 4 inclusive, which is four bytes, so the
            // expected body is Skip(1).Take(4).
            var response = await Get($"api/replicas/{ReplicaId}/2", JsonWebTokenTests.Token(), new RangeHeaderValue(1, 4));

            Assert.Equal(HttpStatusCode.PartialContent, response.StatusCode);
            Assert.Equal(bytes.Skip(1).Take(4), await response.Content.ReadAsByteArrayAsync());
        }

        [Fact]
        public async Task An_older_generation_moves_to_the_one_the_redirect_file_names()
        {
            var id = Guid.NewGuid();
            Directory.CreateDirectory(Storage.BuildReplicaDirectoryPath(id));
            Storage.SetupReplicaRedirect(5, Storage.BuildReplicaDirectoryPath(id));

            var response = await Get($"api/replicas/{id}/3", JsonWebTokenTests.Token());

            Assert.Equal(HttpStatusCode.MovedPermanently, response.StatusCode);
            Assert.Equal($"http://127.0.0.1:8080/api/replicas/{id}/5", response.Headers.Location.ToString());
        }

        [Fact]
        public async Task A_missing_replica_is_404()
        {
            // A fresh GUID has no directory or file, so the response is 404.
            Assert.Equal(HttpStatusCode.NotFound, (await Get($"api/replicas/{Guid.NewGuid()}/1", JsonWebTokenTests.Token())).StatusCode);
        }

        [Fact]
        public async Task Without_a_token_is_401()
        {
            Assert.Equal(HttpStatusCode.Unauthorized, (await Get($"api/replicas/{ReplicaId}/1")).StatusCode);
        }

        [Fact]
        public async Task Without_the_privilege_is_403()
        {
            // This token passes authentication but its group lacks the privilege, which gives 403
            // rather than the 401 returned when there is no token.
            Assert.Equal(HttpStatusCode.Forbidden, (await Get($"api/replicas/{ReplicaId}/1", JsonWebTokenTests.Token(group: "Portal.Viewer"))).StatusCode);
        }

        [Fact]
        public async Task A_delta_is_downloaded_gzipped()
        {
            var bytes = Store(Storage.BuildFullZippedDeltaPath(ReplicaId, 4));

            var response = await Get($"api/replicas/{ReplicaId}/deltas/4", JsonWebTokenTests.Token());

            Assert.Equal(HttpStatusCode.OK, response.StatusCode);
            Assert.Equal(bytes, await response.Content.ReadAsByteArrayAsync());
        }
    }
}

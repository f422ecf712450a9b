/*
 * Runs the integration service's message bus inside a test over a throwaway folder, so that
 * handlers run for real and the test observes them through files. Each queued message is a JSON
 * file in a folder named after its type's full name under BusFolder, and Event, Due and Handled
 * poll those folders through Until. Handlers resolve their collaborators from the Unity container.
 * The container's ArcGisClient is wired to the in-process ArcGisServer, so every HTTP call is
 * answered from replies the test registers and is recorded for assertions. Replica, Delta and
 * StoreZipped build the SQLite geodatabase files that the storage handlers read and put them in
 * place.
 */
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Configuration;
using System.Data.SQLite;
using System.IdentityModel.Tokens.Jwt;
using System.IO;
using System.IO.Compression;
using System.Linq;
using System.Net;
using System.Net.Http;
using System.Reflection;
using System.Security.Claims;
using System.Threading;
using System.Threading.Tasks;
using System.Web;
using log4net;
using Newtonsoft.Json.Linq;
using Nimbus;
using Nimbus.Configuration;
using Nimbus.Infrastructure;
using Nimbus.Interceptors;
using Nimbus.Unity.Configuration;
using PelsaVik.Services.Common.ASPNet.Security;
using PelsaVik.Services.Common.ResourceObjects;
using PelsaVik.Services.Common.Security;
using SolreTro.Driver;
using Unity;
using EvreVex.Sync.Common.Nimbus;
using EvreVex.Sync.Common.Operations;
using EvreVex.Sync.Common.Settings;
using EvreVex.Sync.Common.Storage;
using EvreVex.Sync.IntegrationService;
using EvreVex.Sync.IntegrationService.Infrastructure;
using EvreVex.Sync.IntegrationService.Operations;
using EvreVex.Sync.IntegrationService.Security;
using Xunit;

namespace EvreVex.Sync.Tests.Handlers
{
    /// <summary>
    /// The program's bus as WebApiApplication and UnityConfig join it (same types, handlers, interceptors), over a
    /// temporary bus folder and storage folder, with an ArcGIS server that answers from the test.
    /// </summary>
    sealed class BusHarness : IDisposable
    {
        /// <summary>
        /// The feature service URL that tests put in commands; its job status path ends in j1, a
        /// resource ArcGisServer answers by default.
        /// </summary>
        public static readonly Uri Service = new Uri("http://127.0.0.1:5100/arcgis/rest/services/Water/FeatureServer");
        /// <summary>
        /// Settings returns this for every setting name other than the storage location, so the
        /// content URLs that tests expect start with it.
        /// </summary>
        public const string Website = "http://127.0.0.1/sync/";
        /// <summary>
        /// The Type column value that Replica writes into the GDB_Items row of the replica.
        /// </summary>
        const string SyncReplicaType = "{5B966567-FB87-4DDE-938B-B4B37423539D}";

        /// <summary>
        /// Unique for each harness, so separate tests do not share bus or storage folders; Dispose
        /// deletes the whole tree.
        /// </summary>
        readonly string _root = Path.Combine(Path.GetTempPath(), "bus-" + Guid.NewGuid().ToString("N"));
        readonly Bus _bus;

        /// <summary>
        /// The handlers read ConfigurationManager.AppSettings (here the test's App.config). Under Mono the first HttpContext
        /// built in the process (the Security tests build some) hands ConfigurationManager to System.Web, which outside a web
        /// host reads no application settings: have that happen now, once, and give ConfigurationManager its client one back.
        /// </summary>
        static BusHarness()
        {
            // Only the side effect of building the context matters; the object itself is
            // discarded.
            new HttpContext(new HttpRequest("", "http://localhost/", ""), new HttpResponse(TextWriter.Null));
            // The client configuration system has a non-public constructor, hence the true
            // argument, and it is installed by reflection through ConfigurationManager's private
            // static ChangeConfigurationSystem.
            var client = Activator.CreateInstance(Type.GetType("System.Configuration.ClientConfigurationSystem, System.Configuration"), true);
            typeof(ConfigurationManager).GetMethod("ChangeConfigurationSystem", BindingFlags.NonPublic | BindingFlags.Static).Invoke(null, new[] { client });
        }

        public BusHarness()
        {
            // The auto-property initialisers for Container and Server have already run, so both
            // can be used below; Storage is created before Settings hands it out as the storage
            // location.
            Directory.CreateDirectory(Storage);
            var log = LogManager.GetLogger("EvreVex.Sync.IntegrationService");
            // An in-memory tenant whose portal URL is on the same local host as Service, given to
            // InMemoryTenantInfoProvider further down.
            var tenant = new TenantInfo
            {
                TenantId = "evrevex",
                Auth0Apps = new[] { new Auth0AppInfoResource { Name = "ArcFM Services", ClientId = "arcfm" } },
                Services = new[] { new ServiceResource { Name = "Portal", Url = new Uri("http://127.0.0.1:5100/portal/sharing/rest/") } }
            };

            // UnityConfig.RegisterTypes, with instances for what its InitializeInstances gets over HTTP.
            Container.RegisterInstance(log);
            Container.RegisterType<IConfigReader, AppConfigReader>();
            Container.RegisterType<IEnvironmentReader, EnvironmentReader>();
            // Storage settings are read through the nested Settings class instead of App.config.
            Container.RegisterInstance(new NetworkFileStorageSettings(new Settings(Storage), null));
            Container.RegisterType<IWebOperations, WebOperations>();
            Container.RegisterType<IGeodatabaseOperations, GeodatabaseOperations>();
            Container.RegisterType<IStorageHelper, StorageHelper>();
            Container.RegisterType<ILargeMessageBodyStore, OnSiteAzureBlobStorageLargeMessageBodyStore>();
            Container.RegisterInstance<ITenantInfoProvider>(new InMemoryTenantInfoProvider(new[] { tenant }));
            // The HttpClient sends through the in-process handler, so requests never leave the
            // process and each one lands in Server.Requests.
            Container.RegisterInstance(new ArcGisClient(new HttpClient(Server)));

            // WebApiApplication.InitializeMessageBusAsync
            var typeProvider = new AssemblyScanningTypeProvider(typeof(WebApiApplication).Assembly, Assembly.Load("EvreVex.Sync.Messages"));
            // The endpoint in the connection string is BusFolder, which is where every
            // file-watching helper below looks.
            _bus = new BusBuilder().Configure()
                .WithConnectionString("Endpoint=" + BusFolder)
                .WithNames("mobile.sync.intsvc", Environment.MachineName)
                .WithTypesFrom(typeProvider)
                .WithDefaultTimeout(TimeSpan.FromSeconds(10))
                .WithDefaultMessageLockDuration(TimeSpan.FromSeconds(30))
                .WithUnityDependencyResolver(typeProvider, Container)
                .WithGlobalInboundInterceptorTypes(typeof(UnhandledExceptionInterceptor), typeof(PollingExpirationAssigner), typeof(LargeMessageBodyCleanupInterceptor))
                .WithLargeMessageStorage(c => c.WithLargeMessageBodyStore(Container.Resolve<ILargeMessageBodyStore>()).WithMaxSmallMessageSize(268435456).WithMaxLargeMessageSize(268435456))
                .Build();
            // Handlers resolve the logging decorator, while the undecorated bus stays in _bus for
            // Start, Stop and the tests' own sends.
            Container.RegisterInstance<IBus>(new LoggingBusDecorator(_bus, log));
            // Blocks until the bus has started, so a test can send as soon as the constructor
            // returns.
            _bus.Start().Wait();
        }

        public IUnityContainer Container { get; } = new UnityContainer();

        public ArcGisServer Server { get; } = new ArcGisServer();

        public IBus Bus => _bus;

        public string BusFolder => Path.Combine(_root, "bus");

        public string Storage => Path.Combine(_root, "storage");

        public IStorageHelper StorageHelper => Container.Resolve<IStorageHelper>();

        /// <summary>The first event of type <paramref name="eventType"/> published to the bus's event folder.</summary>
        public async Task<JObject> Event(Type eventType)
        {
            // Polls until the type's folder exists and holds a JSON file; when there are several,
            // the path that sorts first is read.
            var folder = Path.Combine(BusFolder, eventType.FullName);
            var file = await Until(() => Directory.Exists(folder) ? Directory.GetFiles(folder, "*.json").OrderBy(f => f).FirstOrDefault() : null);
            return JObject.Parse(File.ReadAllText(file));
        }

        public async Task<T> Event<T>()
        {
            return (await Event(typeof(T))).ToObject<T>();
        }

        /// <summary>
        /// A command a handler sent with SendAfter: checks its delay, then makes it due at once (the bus takes a file at its
        /// last-write time) instead of waiting, and waits until the bus has taken it.
        /// </summary>
        public async Task<T> Due<T>(TimeSpan delay)
        {
            var folder = Path.Combine(BusFolder, typeof(T).FullName);
            var file = await Until(() => Directory.Exists(folder) ? Directory.GetFiles(folder, "*.json").FirstOrDefault() : null);
            // Example: a handler sends with a 30 s delay, so a moment later the file's last-write
            // time is about 29.8 s ahead, which falls inside the accepted range of 20 s to 30 s.
            Assert.InRange(File.GetLastWriteTimeUtc(file) - DateTime.UtcNow, delay - TimeSpan.FromSeconds(10), delay);
            var command = JObject.Parse(File.ReadAllText(file)).ToObject<T>();
            // Setting the last-write time to now makes the command due at once instead of after
            // the delay.
            File.SetLastWriteTimeUtc(file, DateTime.UtcNow);
            // The test is inverted: the wait ends when the file is gone, which is when the bus has
            // taken the command.
            await Until(() => File.Exists(file) ? null : file);
            return command;
        }

        /// <summary>Waits until the bus has handled every <typeparamref name="T"/> in its queue.</summary>
        public Task Handled<T>()
        {
            // Ends once the queue folder holds no files at all; the folder must already exist,
            // because Directory.GetFiles is called on it directly.
            var folder = Path.Combine(BusFolder, typeof(T).FullName);
            return Until(() => Directory.GetFiles(folder).Any() ? null : folder);
        }

        /// <summary>
        /// Calls found every 50 ms, up to 200 times, which is about 10 s plus the time found itself
        /// takes. A non-null result ends the wait and is returned, null keeps waiting, and running
        /// out of attempts throws TimeoutException.
        /// </summary>
        public static async Task<string> Until(Func<string> found)
        {
            for (var waited = 0; waited < 10000; waited += 50)
            {
                var result = found();
                if (result != null)
                {
                    return result;
                }

                await Task.Delay(50);
            }

            throw new TimeoutException("Nothing came from the bus within 10 s");
        }

        /// <summary>
        /// Builds a token with no signing credentials, carrying no claims except the refresh-token
        /// claim when refreshToken is given; tests put it into each command's Jwt.
        /// </summary>
        public static string Jwt(string refreshToken = null)
        {
            var claims = refreshToken == null ? new Claim[0] : new[] { new Claim("esriAuthenticationRefreshToken", refreshToken) };
            return new JwtSecurityTokenHandler().WriteToken(new JwtSecurityToken(claims: claims));
        }

        /// <summary>A replica mobile geodatabase at generation <paramref name="gen"/> with one Hydrants row.</summary>
        public byte[] Replica(Guid replicaId, long gen)
        {
            // The definition XML carries gen twice, once for the whole replica and once for layer
            // 0's Hydrants dataset; it contains no single quote, so it can sit inside the SQL
            // string literal below.
            var definition = "<esri:GPSyncReplica xmlns:esri=\"http://www.esri.com/schemas/ArcGIS/10.1\"><ReplicaServerGen>" + gen +
                "</ReplicaServerGen><SyncModel>esriSyncModelPerReplica</SyncModel><GPSyncDatasets><GPSyncDataset><LayerID>0</LayerID>" +
                "<DatasetName>Hydrants</DatasetName><ReplicaServerGen>" + gen + "</ReplicaServerGen></GPSyncDataset></GPSyncDatasets></esri:GPSyncReplica>";
            // The replica id is written in braced form into the UUID column.
            return Gdb("create table GDB_Items(ObjectID INTEGER PRIMARY KEY, UUID TEXT, Type TEXT, Name TEXT, Definition TEXT)",
                $"insert into GDB_Items(UUID, Type, Name, Definition) values('{replicaId:B}', '{SyncReplicaType}', 'r1', '{definition}')",
                "create table Hydrants(OBJECTID INTEGER PRIMARY KEY, GlobalID TEXT, Status TEXT, Shape TEXT)",
                "insert into Hydrants values(1, '{0A2B3C4D-0000-0000-0000-000000000001}', 'Active', '{\"x\":1,\"y\":2}')");
        }

        /// <summary>A delta mobile geodatabase to generation <paramref name="gen"/> updating the Hydrants row.</summary>
        public byte[] Delta(long gen)
        {
            // The change tables record gen both overall and for layer 0, and the Hydrants row
            // keeps its GlobalID while its Status goes from Active to Retired.
            return Gdb("create table GDB_DataChanges(ID INTEGER PRIMARY KEY, ServerGen INTEGER)",
                $"insert into GDB_DataChanges values(1, {gen})",
                "create table GDB_DataChangesDatasets(ID INTEGER PRIMARY KEY, Name TEXT, LayerId INTEGER, ServerGen INTEGER)",
                $"insert into GDB_DataChangesDatasets values(1, 'Hydrants', 0, {gen})",
                "create table Hydrants(OBJECTID INTEGER PRIMARY KEY, GlobalID TEXT, Status TEXT, Shape TEXT)",
                "insert into Hydrants values(1, '{0A2B3C4D-0000-0000-0000-000000000001}', 'Retired', '{\"x\":1,\"y\":2}')");
        }

        /// <summary>Stores <paramref name="content"/> gzipped at <paramref name="path"/> (a stored replica or delta).</summary>
        public static void StoreZipped(string path, byte[] content)
        {
            // Creates the whole parent path, so the folder for a new storage id needs no
            // preparation.
            Directory.CreateDirectory(Path.GetDirectoryName(path));
            // Disposing the GZipStream also closes the underlying file stream, so the file is
            // complete once the using block ends.
            using (var gzip = new GZipStream(File.Create(path), CompressionMode.Compress))
            {
                gzip.Write(content, 0, content.Length);
            }
        }

        byte[] Gdb(params string[] statements)
        {
            // Each call writes a new file under _root, and these files stay until Dispose removes
            // the folder.
            var path = Path.Combine(_root, Guid.NewGuid().ToString("N") + ".geodatabase");
            using (var connection = new SQLiteConnection("Data Source=" + path))
            {
                connection.Open();
                foreach (var sql in statements)
                {
                    using (var command = new SQLiteCommand(sql, connection))
                    {
                        // Statements run in order, each committed on its own, so later inserts can
                        // rely on the tables created by earlier statements.
                        command.ExecuteNonQuery();
                    }
                }
            }

            // The file is read only after the connection has been disposed, so its bytes include
            // every statement's result.
            return File.ReadAllBytes(path);
        }

        public void Dispose()
        {
            // The bus is stopped before its folder is deleted.
            _bus.Stop().Wait();
            try
            {
                // A delete that throws IOException is ignored and leaves the folder in the temp
                // directory.
                Directory.Delete(_root, true);
            }
            catch (IOException)
            {
            }
        }

        class Settings : IConfigReader
        {
            readonly string _storage;

            public Settings(string storage)
            {
                _storage = storage;
            }

            public string GetSetting(string name)
            {
                return name == "NetworkFileStorage.StorageLocation" ? _storage : Website;
            }
        }

        /// <summary>
        /// Answers ArcGIS requests by the last segment of their path with the answers the test gives (a list is given out
        /// in turn, its last answer kept), serves the job result file and keeps every request.
        /// </summary>
        public sealed class ArcGisServer : HttpMessageHandler
        {
            /// <summary>
            /// Holds one answer queue per resource name; Reply replaces a whole queue, which
            /// restarts the turn order for that resource.
            /// </summary>
            readonly ConcurrentDictionary<string, ConcurrentQueue<string>> _answers = new ConcurrentDictionary<string, ConcurrentQueue<string>>();

            public ArcGisServer()
            {
                // These defaults cover one successful run end to end, and a test overrides single
                // resources with Reply.
                Reply("token", "{\"access_token\":\"portal-token\",\"expires_in\":1800}");
                Reply("FeatureServer", "{\"capabilities\":\"Query,Sync\",\"syncCapabilities\":{\"supportsPerReplicaSync\":true},\"layers\":[{\"id\":0}]}");
                Reply("createReplica", "{\"statusUrl\":\"" + Service + "/jobs/j1\"}");
                Reply("synchronizeReplica", "{\"statusUrl\":\"" + Service + "/jobs/j1\"}");
                Reply("j1", Completed);
                Reply("unregisterReplica", "{\"success\":true}");
            }

            /// <summary>
            /// The resultUrl ends in j1.geodatabase, the file that SendAsync serves from
            /// ResultFile.
            /// </summary>
            public const string Completed = "{\"replicaName\":\"r1\",\"status\":\"Completed\",\"resultUrl\":\"http://127.0.0.1:5100/arcgis/rest/directories/arcgisoutput/j1.geodatabase\"}";

            /// <summary>The file <c>j1.geodatabase</c> downloads (none: 404).</summary>
            public byte[] ResultFile { get; set; }

            /// <summary>Each request: the last segment of its path and its decoded form.</summary>
            public ConcurrentQueue<KeyValuePair<string, string>> Requests { get; } = new ConcurrentQueue<KeyValuePair<string, string>>();

            /// <summary>
            /// Returns the decoded form bodies for one resource name, in the order the requests
            /// arrived.
            /// </summary>
            public IEnumerable<string> Posted(string resource)
            {
                return Requests.Where(r => r.Key == resource).Select(r => r.Value);
            }

            public void Reply(string resource, params string[] answers)
            {
                // Replaces any earlier answers for the resource; a call with no answers leaves an
                // empty queue, which makes the resource answer with the not-found error.
                _answers[resource] = new ConcurrentQueue<string>(answers);
            }

            protected override async Task<HttpResponseMessage> SendAsync(HttpRequestMessage request, CancellationToken cancellationToken)
            {
                // Example: .../FeatureServer/jobs/j1 gives "j1" and .../FeatureServer gives
                // "FeatureServer", so neither the host nor the rest of the path is used for
                // matching.
                var resource = request.RequestUri.Segments.Last();
                // Every request is recorded before it is answered, the result file included, with
                // its URL-decoded body or an empty string when there is no content.
                Requests.Enqueue(new KeyValuePair<string, string>(resource, WebUtility.UrlDecode(request.Content == null ? "" : await request.Content.ReadAsStringAsync())));
                if (resource == "j1.geodatabase")
                {
                    // A null ResultFile gives HTTP 404 with an empty body.
                    return new HttpResponseMessage(ResultFile == null ? HttpStatusCode.NotFound : HttpStatusCode.OK) { Content = new ByteArrayContent(ResultFile ?? new byte[0]) };
                }

                ConcurrentQueue<string> answers;
                string answer;
                // While more than one answer is queued the head is removed; the last answer is
                // only peeked, so it repeats. Example: Reply("j1", a, b) answers a, then b for
                // every later call.
                if (!_answers.TryGetValue(resource, out answers) || !(answers.Count > 1 ? answers.TryDequeue(out answer) : answers.TryPeek(out answer)))
                {
                    // An unknown resource or an empty queue gets this error body, still with HTTP
                    // status 200, so the failure shows only in the JSON.
                    answer = "{\"error\":{\"code\":404,\"message\":\"Not found: " + resource + "\",\"details\":[]}}";
                }

                return new HttpResponseMessage(HttpStatusCode.OK) { Content = new StringContent(answer) };
            }
        }
    }
}

// Stand-in for ArcGIS Server (feature services: FeatureServer?f=json, createReplica and synchronizeReplica as async jobs,
// job status, result files, replicas, replicas/{id}, unregisterReplica, layer applyEdits) and for the ArcGIS portal's
// oauth2/token refresh-token exchange. Services, layers and rows come from data/arcgis.json; edits, replicas and jobs
// live in memory; replica and delta files are SQLite mobile geodatabases written to the temp folder.
using System.Collections.Concurrent;
using System.Security.Cryptography;
using System.Text;
using System.Text.Json.Nodes;
using System.Xml.Linq;
using Microsoft.Data.Sqlite;

static partial class Stubs
{
    static partial void MapArcGis(WebApplication app, string dataFolder)
    {
        var data = JsonNode.Parse(File.ReadAllText(Path.Combine(dataFolder, "arcgis.json")));
        new ArcGisServer(data, Path.Combine(Path.GetTempPath(), "arcgis-stand-in-output")).Map(app);
    }
}

class ArcGisServer
{
    const string SyncReplicaType = "{5B966567-FB87-4DDE-938B-B4B37423539D}";
    static readonly string[] GetPost = { "GET", "POST" };

    readonly Dictionary<string, FeatureService> _services = new(StringComparer.OrdinalIgnoreCase);
    readonly HashSet<string> _accounts;
    readonly Dictionary<string, string> _refreshTokens;
    readonly ConcurrentDictionary<string, string> _tokens = new();
    readonly ConcurrentDictionary<string, Job> _jobs = new();
    readonly string _output;

    public ArcGisServer(JsonNode data, string output)
    {
        _output = output;
        Directory.CreateDirectory(output);
        _accounts = data["serviceAccounts"].AsArray().Select(a => $"{a["username"]}:{a["password"]}").ToHashSet();
        _refreshTokens = data["refreshTokens"].AsObject().ToDictionary(t => t.Key, t => (string)t.Value);
        foreach (var s in data["services"].AsArray())
        {
            var service = new FeatureService { Name = (string)s["name"], PerReplica = (string)s["syncModel"] == "perReplica", Capabilities = (string)s["capabilities"], Gen = (long)s["serverGen"] };
            service.Layers = data["layers"].AsArray().Select(l => new FeatureLayer
            {
                Id = (int)l["id"],
                Name = (string)l["name"],
                GeometryType = (string)l["geometryType"],
                Fields = l["fields"].AsObject().ToDictionary(f => f.Key, f => (string)f.Value),
                Rows = l["features"].AsArray().Select((f, i) => new Feature { ObjectId = i + 1, GlobalId = NewId(), Attributes = f["attributes"].DeepClone().AsObject(), Geometry = f["geometry"].DeepClone(), Gen = service.Gen }).ToList()
            }).ToList();
            _services[service.Name] = service;
        }
    }

    public void Map(WebApplication app)
    {
        var services = app.MapGroup("/arcgis/rest/services/{name}/FeatureServer").AddEndpointFilter(async (context, next) =>
        {
            var request = context.HttpContext.Request;
            var p = await Params(request);
            // A request with no token passes here; a secured ArcGIS Server service refuses it with
            // 499, Token required.
            if (p.TryGetValue("token", out var token) && !_tokens.ContainsKey(token))
            {
                return Error(498, "Invalid token.");
            }

            var authorization = request.Headers.Authorization.ToString();
            if (authorization.StartsWith("Basic ") && !_accounts.Contains(Encoding.UTF8.GetString(Convert.FromBase64String(authorization[6..]))))
            {
                return Results.Unauthorized();
            }

            return _services.ContainsKey((string)request.RouteValues["name"]) ? await next(context) : Error(404, "Service not found.");
        });

        services.MapMethods("", GetPost, (string name) => Json(Info(_services[name])));
        services.MapMethods("createReplica", GetPost, async (string name, HttpRequest request) =>
        {
            var p = await Params(request);
            // Every createReplica runs as a job and answers with a statusUrl, whatever async says;
            // ArcGIS Server returns the replica in the response itself when async is false.
            return Submit(request, _services[name], (path, job) => CreateReplica(_services[name], p, path, job));
        });
        services.MapMethods("synchronizeReplica", GetPost, async (string name, HttpRequest request) =>
        {
            var p = await Params(request);
            var replica = FindReplica(_services[name], p.GetValueOrDefault("replicaID"));
            return replica == null ? Error(400, "Replica does not exist.")
                : Submit(request, _services[name], (path, job) => Synchronize(_services[name], replica, p, path, job));
        });
        services.MapMethods("jobs/{jobId}", GetPost, (string jobId) => _jobs.TryGetValue(jobId, out var job) ? Json(job.ToJson()) : Error(404, "Job not found."));
        services.MapMethods("replicas", GetPost, (string name) =>
            Json(new JsonArray(_services[name].Replicas.Values.Select(r => (JsonNode)new JsonObject { ["replicaName"] = r.Name, ["replicaID"] = Id(r.Id) }).ToArray())));
        services.MapMethods("replicas/{id}", GetPost, (string name, string id) =>
        {
            var replica = FindReplica(_services[name], id);
            return replica == null ? Error(400, "Replica does not exist.") : Json(ReplicaJson(replica));
        });
        services.MapMethods("unregisterReplica", GetPost, async (string name, HttpRequest request) =>
        {
            // A replicaID of * is refused here; ArcGIS Server takes it as a request to unregister
            // every replica of the service.
            var replica = FindReplica(_services[name], (await Params(request)).GetValueOrDefault("replicaID"));
            return replica != null && _services[name].Replicas.TryRemove(replica.Id, out _) ? Json(new JsonObject { ["success"] = true }) : Error(400, "Replica does not exist.");
        });
        services.MapMethods("{layerId:int}/applyEdits", GetPost, async (string name, int layerId, HttpRequest request) =>
        {
            var service = _services[name];
            var layer = service.Layers.FirstOrDefault(l => l.Id == layerId);
            return layer == null ? Error(400, "Layer not found.") : Json(ApplyEdits(service, layer, await Params(request)));
        });

        app.MapGet("/arcgis/rest/directories/arcgisoutput/{file}", (string file) =>
        {
            var path = Path.Combine(_output, Path.GetFileName(file));
            return File.Exists(path) ? Results.File(path, "application/octet-stream", file) : Results.NotFound();
        });

        app.MapMethods("/portal/sharing/rest/oauth2/token", GetPost, async (HttpRequest request) =>
        {
            var p = await Params(request);
            if (p.GetValueOrDefault("grant_type") != "refresh_token" || string.IsNullOrEmpty(p.GetValueOrDefault("client_id")))
            {
                return Error(400, "Invalid request: grant_type refresh_token and client_id are required.");
            }

            if (!_refreshTokens.TryGetValue(p.GetValueOrDefault("refresh_token") ?? "", out var user))
            {
                return Error(400, "Invalid refresh_token.");
            }

            // The token stays valid for as long as the process runs, whatever expires_in says; a
            // portal token lapses after expires_in seconds.
            var token = Convert.ToHexString(RandomNumberGenerator.GetBytes(24));
            _tokens[token] = user;
            return Json(new JsonObject { ["access_token"] = token, ["expires_in"] = 1800, ["username"] = user });
        });
    }

    static JsonObject Info(FeatureService s)
    {
        // Version, spatial reference, syncEnabled and the empty tables list are the same fixed
        // values for every service, where ArcGIS Server reports each service's own.
        return new JsonObject
        {
            ["currentVersion"] = 10.91,
            ["serviceDescription"] = s.Name,
            ["syncEnabled"] = true,
            ["syncCapabilities"] = new JsonObject
            {
                ["supportsAsync"] = true,
                ["supportsPerReplicaSync"] = s.PerReplica,
                ["supportsPerLayerSync"] = !s.PerReplica,
                ["supportsRollbackOnFailure"] = false,
                ["supportsSyncDirectionControl"] = true
            },
            ["capabilities"] = s.Capabilities,
            ["spatialReference"] = new JsonObject { ["wkid"] = 102100, ["latestWkid"] = 3857 },
            ["layers"] = new JsonArray(s.Layers.Select(l => (JsonNode)new JsonObject { ["id"] = l.Id, ["name"] = l.Name, ["geometryType"] = l.GeometryType }).ToArray()),
            ["tables"] = new JsonArray()
        };
    }

    /// <summary>Starts a job (Pending, then InProgress) that ends Completed, with a result URL when it wrote a file, or Failed.</summary>
    IResult Submit(HttpRequest request, FeatureService service, Func<string, Job, bool> work)
    {
        var id = "j" + Guid.NewGuid().ToString("N");
        var job = new Job();
        _jobs[id] = job;
        var baseUrl = $"{request.Scheme}://{request.Host}";
        Task.Run(() =>
        {
            job.Status = "InProgress";
            try
            {
                bool wrote;
                lock (service)
                {
                    wrote = work(Path.Combine(_output, id + ".geodatabase"), job);
                }

                job.ResultUrl = wrote ? $"{baseUrl}/arcgis/rest/directories/arcgisoutput/{id}.geodatabase" : null;
                job.Status = "Completed";
            }
            catch (Exception e)
            {
                job.Error = e.Message;
                job.Status = "Failed";
            }

            job.Updated = Now();
        });
        return Json(new JsonObject { ["statusUrl"] = $"{baseUrl}/arcgis/rest/services/{service.Name}/FeatureServer/jobs/{id}" });
    }

    static bool CreateReplica(FeatureService s, Dictionary<string, string> p, string path, Job job)
    {
        var syncModel = p.GetValueOrDefault("syncModel", "none");
        // syncModel none is refused here; ArcGIS Server accepts it and makes a replica that is not
        // registered for sync.
        if (syncModel != (s.PerReplica ? "perReplica" : "perLayer"))
        {
            throw new InvalidOperationException($"Sync model '{syncModel}' is not supported by this service.");
        }

        var layerIds = p["layers"].Trim('[', ']').Split(',', StringSplitOptions.RemoveEmptyEntries).Select(int.Parse).ToList();
        var layers = layerIds.Select(id => s.Layers.FirstOrDefault(l => l.Id == id) ?? throw new InvalidOperationException($"Layer {id} does not exist.")).ToList();
        double[] area = null;
        if (!string.IsNullOrEmpty(p.GetValueOrDefault("geometry")))
        {
            // The geometry's own spatial reference and inSR are ignored, so its coordinates are
            // compared with the rows' as they stand; ArcGIS Server projects them first.
            area = Extent(JsonNode.Parse(p["geometry"]), p.GetValueOrDefault("geometryType", "esriGeometryEnvelope")) ?? throw new InvalidOperationException("Invalid geometry.");
        }

        // Only queryOption is read from layerQueries; a where clause or useGeometry in it has no
        // effect, unlike ArcGIS Server, which filters rows by them.
        var queries = string.IsNullOrEmpty(p.GetValueOrDefault("layerQueries")) ? new JsonObject() : JsonNode.Parse(p["layerQueries"]).AsObject();
        var replica = new Replica
        {
            Id = Guid.NewGuid(),
            SyncModel = syncModel,
            ServerGen = s.Gen,
            Area = area,
            QueryOptions = layerIds.ToDictionary(id => id, id => (string)queries[id.ToString()]?["queryOption"] ?? "useFilter"),
            LayerGens = layerIds.ToDictionary(id => id, id => s.Gen),
            Created = Now()
        };
        replica.Name = p.GetValueOrDefault("replicaName") ?? $"{s.Name}_{replica.Id:N}";
        job.ReplicaName = replica.Name;
        job.ReplicaId = replica.Id;

        using (var c = Open(path))
        {
            // Only GDB_Items and the layer tables are written, far fewer than the system tables of
            // a real mobile geodatabase.
            Execute(c, "create table GDB_Items(ObjectID INTEGER PRIMARY KEY, UUID TEXT, Type TEXT, Name TEXT, PhysicalName TEXT, Path TEXT, Url TEXT, Properties INTEGER, " +
                "Defaults BLOB, DatasetSubtype1 INTEGER, DatasetSubtype2 INTEGER, DatasetInfo1 TEXT, DatasetInfo2 TEXT, Definition TEXT, Documentation TEXT, ItemInfo TEXT, Shape BLOB)");
            Execute(c, "insert into GDB_Items(UUID, Type, Name, Definition) values ($0, $1, $2, $3)", Id(replica.Id), SyncReplicaType, replica.Name, Definition(s, replica));
            foreach (var layer in layers)
            {
                WriteLayer(c, layer, layer.Rows.Where(r => replica.Includes(layer.Id, r)));
            }
        }

        s.Replicas[replica.Id] = replica;
        return true;
    }

    /// <summary>Writes the rows changed since the generations asked for (syncLayers, else replicaServerGen); none, no file.</summary>
    static bool Synchronize(FeatureService s, Replica replica, Dictionary<string, string> p, string path, Job job)
    {
        job.ReplicaName = replica.Name;
        job.ReplicaId = replica.Id;
        // Only server changes go down: uploaded edits and syncDirection are not read, where ArcGIS
        // Server applies a client's edits too.
        var asked = !string.IsNullOrEmpty(p.GetValueOrDefault("syncLayers"))
            ? JsonNode.Parse(p["syncLayers"]).AsArray().ToDictionary(l => (int)l["id"], l => (long)l["serverGen"])
            : replica.LayerGens.Keys.ToDictionary(id => id, id => long.Parse(p["replicaServerGen"]));
        foreach (var id in asked.Keys.Where(id => !replica.LayerGens.ContainsKey(id)))
        {
            throw new InvalidOperationException($"Layer {id} is not in the replica.");
        }

        var changes = asked.Select(a => (Layer: s.Layers.First(l => l.Id == a.Key), Gen: a.Value))
            .Select(a => (a.Layer, Rows: a.Layer.Rows.Where(r => r.Gen > a.Gen && replica.Includes(a.Layer.Id, r)).ToList()))
            .Where(c => c.Rows.Count > 0).ToList();
        var sourceGen = asked.Values.DefaultIfEmpty(s.Gen).Min();
        foreach (var id in asked.Keys)
        {
            replica.LayerGens[id] = s.Gen;
        }

        replica.ServerGen = s.Gen;
        replica.LastSync = Now();
        if (changes.Count == 0)
        {
            return false;
        }

        using (var c = Open(path))
        {
            Execute(c, "create table GDB_DataChanges(ID INTEGER PRIMARY KEY, ParentConnectionInfo TEXT, ParentID INTEGER, ReplicaGUID TEXT, ReplicaModelType INTEGER, Major INTEGER, " +
                "Minor INTEGER, Bugfix INTEGER, SourceGenStart INTEGER, SourceGenEnd INTEGER, TargetGen INTEGER, ServerGen INTEGER)");
            Execute(c, "insert into GDB_DataChanges values (1, null, 0, $0, $1, 3, 0, 0, $2, $3, null, $3)", Id(replica.Id), replica.SyncModel == "perLayer" ? 1 : 0, sourceGen, s.Gen);
            Execute(c, "create table GDB_DataChangesDatasets(ID INTEGER PRIMARY KEY, ParentDB TEXT, ParentOwner TEXT, Name TEXT, TopoID INTEGER, LayerId INTEGER, ServerGen INTEGER)");
            foreach (var change in changes)
            {
                Execute(c, "insert into GDB_DataChangesDatasets(Name, LayerId, ServerGen) values ($0, $1, $2)", change.Layer.Name, change.Layer.Id, s.Gen);
                WriteLayer(c, change.Layer, change.Rows);
            }
        }

        return true;
    }

    /// <summary>Adds and updates features; each call that changes something advances the service's generation.</summary>
    static JsonObject ApplyEdits(FeatureService s, FeatureLayer layer, Dictionary<string, string> p)
    {
        lock (s)
        {
            var gen = s.Gen + 1;
            var addResults = new JsonArray();
            foreach (var feature in Features(p, "adds"))
            {
                var error = Check(layer, feature, feature["geometry"] ?? new JsonObject());
                var row = error == null ? new Feature { ObjectId = layer.Rows.Select(r => r.ObjectId).DefaultIfEmpty().Max() + 1, GlobalId = NewId(), Attributes = new JsonObject(), Gen = gen } : null;
                if (row != null)
                {
                    layer.Rows.Add(Merge(row, feature));
                }

                addResults.Add(EditResult(row, error));
            }

            var updateResults = new JsonArray();
            foreach (var feature in Features(p, "updates"))
            {
                // Updates are matched by OBJECTID only and useGlobalIds is not read; ArcGIS Server
                // can match them by GlobalID.
                var objectId = feature["attributes"]?.AsObject().FirstOrDefault(a => a.Key.Equals("OBJECTID", StringComparison.OrdinalIgnoreCase)).Value;
                var row = objectId == null ? null : layer.Rows.FirstOrDefault(r => r.ObjectId == (long)objectId);
                var error = row == null ? "Object is missing." : Check(layer, feature, feature["geometry"]);
                if (error == null)
                {
                    Merge(row, feature).Gen = gen;
                }

                updateResults.Add(EditResult(error == null ? row : null, error));
            }

            if (addResults.Concat(updateResults).Any(r => (bool)r["success"]))
            {
                s.Gen = gen;
            }

            // The deletes parameter is never read, so deleteResults is always empty; ArcGIS
            // Server's applyEdits deletes the listed object IDs.
            return new JsonObject { ["addResults"] = addResults, ["updateResults"] = updateResults, ["deleteResults"] = new JsonArray() };
        }
    }

    static IEnumerable<JsonNode> Features(Dictionary<string, string> p, string key)
    {
        return string.IsNullOrEmpty(p.GetValueOrDefault(key)) ? Enumerable.Empty<JsonNode>() : JsonNode.Parse(p[key]).AsArray().ToList();
    }

    static string Check(FeatureLayer layer, JsonNode feature, JsonNode geometry)
    {
        var unknown = (feature["attributes"]?.AsObject() ?? new JsonObject()).Select(a => a.Key)
            .FirstOrDefault(k => !layer.Fields.ContainsKey(k) && !k.Equals("OBJECTID", StringComparison.OrdinalIgnoreCase) && !k.Equals("GlobalID", StringComparison.OrdinalIgnoreCase));
        return unknown != null ? $"Field '{unknown}' does not exist."
            : geometry != null && Extent(geometry, layer.GeometryType) == null ? "Invalid geometry." : null;
    }

    static Feature Merge(Feature row, JsonNode feature)
    {
        foreach (var a in feature["attributes"]?.AsObject() ?? new JsonObject())
        {
            if (!a.Key.Equals("OBJECTID", StringComparison.OrdinalIgnoreCase) && !a.Key.Equals("GlobalID", StringComparison.OrdinalIgnoreCase))
            {
                row.Attributes[a.Key] = a.Value?.DeepClone();
            }
        }

        row.Geometry = feature["geometry"]?.DeepClone() ?? row.Geometry;
        return row;
    }

    static JsonObject EditResult(Feature row, string error)
    {
        return row != null
            ? new JsonObject { ["objectId"] = row.ObjectId, ["globalId"] = row.GlobalId, ["success"] = true }
            : new JsonObject { ["success"] = false, ["error"] = new JsonObject { ["code"] = 1000, ["description"] = error } };
    }

    static JsonObject ReplicaJson(Replica r)
    {
        var json = new JsonObject
        {
            ["replicaName"] = r.Name,
            ["replicaID"] = Id(r.Id),
            ["syncModel"] = r.SyncModel,
            ["replicaServerGen"] = r.ServerGen,
            ["creationDate"] = r.Created,
            ["lastSyncDate"] = r.LastSync,
            ["targetType"] = "client",
            ["spatialReference"] = new JsonObject { ["wkid"] = 102100, ["latestWkid"] = 3857 },
            ["layers"] = new JsonArray(r.QueryOptions.Select(q => (JsonNode)new JsonObject { ["id"] = q.Key, ["queryOption"] = q.Value, ["useGeometry"] = r.Area != null }).ToArray())
        };
        if (r.SyncModel == "perLayer")
        {
            json["layerServerGens"] = new JsonArray(r.LayerGens.Select(l => (JsonNode)new JsonObject { ["id"] = l.Key, ["serverGen"] = l.Value }).ToArray());
        }

        return json;
    }

    static string Definition(FeatureService s, Replica r)
    {
        XNamespace esri = "http://www.esri.com/schemas/ArcGIS/10.1";
        return new XElement(esri + "GPSyncReplica", new XAttribute(XNamespace.Xmlns + "esri", esri),
            new XElement("ReplicaServerGen", r.ServerGen),
            new XElement("SyncModel", r.SyncModel == "perLayer" ? "esriSyncModelPerLayer" : "esriSyncModelPerReplica"),
            new XElement("GPSyncDatasets", r.LayerGens.Select(l => new XElement("GPSyncDataset",
                new XElement("LayerID", l.Key),
                new XElement("DatasetName", s.Layers.First(x => x.Id == l.Key).Name),
                new XElement("ReplicaServerGen", l.Value))))).ToString(SaveOptions.DisableFormatting);
    }

    /// <summary>A layer's table: OBJECTID, GlobalID, its fields and Shape (Esri JSON).</summary>
    static void WriteLayer(SqliteConnection c, FeatureLayer layer, IEnumerable<Feature> rows)
    {
        // Shape holds the Esri JSON geometry as text, where a real mobile geodatabase stores
        // geometry in binary form.
        var columns = new[] { "OBJECTID INTEGER PRIMARY KEY", "GlobalID TEXT" }.Concat(layer.Fields.Select(f => $"\"{f.Key}\" {f.Value}")).Append("Shape TEXT");
        Execute(c, $"create table \"{layer.Name}\"({string.Join(", ", columns)})");
        foreach (var row in rows)
        {
            var values = new object[] { row.ObjectId, row.GlobalId }.Concat(layer.Fields.Keys.Select(f => Value(row.Attributes[f]))).Append(row.Geometry?.ToJsonString()).ToArray();
            Execute(c, $"insert into \"{layer.Name}\" values ({string.Join(", ", values.Select((v, i) => "$" + i))})", values);
        }
    }

    static object Value(JsonNode node)
    {
        if (node is JsonValue value && value.TryGetValue(out string text))
        {
            return text;
        }

        if (node is JsonValue flag && flag.TryGetValue(out bool b))
        {
            return b ? 1 : 0;
        }

        return node == null ? null : (double)node;
    }

    /// <summary>The extent [xmin, ymin, xmax, ymax] of an Esri JSON geometry of the given type (any, when null); null when it is not one.</summary>
    static double[] Extent(JsonNode g, string geometryType = null)
    {
        try
        {
            var key = geometryType switch
            {
                null => null,
                "esriGeometryEnvelope" => "xmin",
                "esriGeometryPoint" => "x",
                "esriGeometryPolyline" => "paths",
                "esriGeometryPolygon" => "rings",
                "esriGeometryMultipoint" => "points",
                _ => "unsupported"
            };
            if (key != null && g[key] == null)
            {
                return null;
            }

            var points = g["xmin"] != null ? new[] { ((double)g["xmin"], (double)g["ymin"]), ((double)g["xmax"], (double)g["ymax"]) }
                : g["x"] != null ? new[] { ((double)g["x"], (double)g["y"]) }
                : Points(g["rings"] ?? g["paths"] ?? g["points"]).ToArray();
            return new[] { points.Min(p => p.Item1), points.Min(p => p.Item2), points.Max(p => p.Item1), points.Max(p => p.Item2) };
        }
        catch (Exception)
        {
            return null;
        }
    }

    static IEnumerable<(double, double)> Points(JsonNode node)
    {
        var array = node.AsArray();
        return array.Count > 0 && array[0] is JsonValue ? new[] { ((double)array[0], (double)array[1]) } : array.SelectMany(Points);
    }

    static Replica FindReplica(FeatureService s, string id)
    {
        return Guid.TryParse(id, out var guid) && s.Replicas.TryGetValue(guid, out var replica) ? replica : null;
    }

    static async Task<Dictionary<string, string>> Params(HttpRequest request)
    {
        var p = request.Query.ToDictionary(q => q.Key, q => q.Value.ToString());
        if (request.HasFormContentType)
        {
            foreach (var f in await request.ReadFormAsync())
            {
                p[f.Key] = f.Value.ToString();
            }
        }

        return p;
    }

    static SqliteConnection Open(string path)
    {
        var c = new SqliteConnection($"Data Source={path};Pooling=False");
        c.Open();
        return c;
    }

    static void Execute(SqliteConnection c, string sql, params object[] values)
    {
        using var command = c.CreateCommand();
        command.CommandText = sql;
        for (var i = 0; i < values.Length; i++)
        {
            command.Parameters.AddWithValue("$" + i, values[i] ?? DBNull.Value);
        }

        command.ExecuteNonQuery();
    }

    static IResult Json(JsonNode node) => Results.Text(node.ToJsonString(), "application/json");

    static IResult Error(int code, string message) =>
        Json(new JsonObject { ["error"] = new JsonObject { ["code"] = code, ["message"] = message, ["details"] = new JsonArray() } });

    static string Id(Guid id) => id.ToString("B").ToUpperInvariant();

    static string NewId() => Id(Guid.NewGuid());

    static long Now() => DateTimeOffset.UtcNow.ToUnixTimeMilliseconds();

    class FeatureService
    {
        public string Name;
        public bool PerReplica;
        public string Capabilities;
        public long Gen;
        public List<FeatureLayer> Layers;
        public readonly ConcurrentDictionary<Guid, Replica> Replicas = new();
    }

    class FeatureLayer
    {
        public int Id;
        public string Name;
        public string GeometryType;
        public Dictionary<string, string> Fields;
        public List<Feature> Rows;
    }

    class Feature
    {
        public long ObjectId;
        public string GlobalId;
        public JsonObject Attributes;
        public JsonNode Geometry;
        public long Gen;
    }

    class Replica
    {
        public Guid Id;
        public string Name;
        public string SyncModel;
        public long ServerGen;
        public double[] Area;
        public Dictionary<int, string> QueryOptions;
        public Dictionary<int, long> LayerGens;
        public long Created;
        public long LastSync;

        /// <summary>Whether a layer's row belongs in the replica: queryOption "all", "none", else inside the replica's area.</summary>
        public bool Includes(int layerId, Feature row)
        {
            var option = QueryOptions[layerId];
            var extent = Extent(row.Geometry);
            return option == "all" || option != "none" && (Area == null || extent != null &&
                extent[0] <= Area[2] && extent[2] >= Area[0] && extent[1] <= Area[3] && extent[3] >= Area[1]);
        }
    }

    class Job
    {
        public string Status = "Pending";
        public string ReplicaName;
        public Guid ReplicaId;
        public string ResultUrl;
        public string Error;
        public readonly long Submitted = Now();
        public long Updated = Now();

        public JsonObject ToJson()
        {
            var json = new JsonObject
            {
                ["transportType"] = "esriTransportTypeUrl",
                ["responseType"] = "esriReplicaResponseTypeData",
                ["replicaName"] = ReplicaName,
                ["replicaID"] = ReplicaId == Guid.Empty ? null : Id(ReplicaId),
                ["submissionTime"] = Submitted,
                ["lastUpdatedTime"] = Updated,
                ["status"] = Status
            };
            if (ResultUrl != null)
            {
                json["resultUrl"] = ResultUrl;
            }

            if (Error != null)
            {
                json["messages"] = new JsonArray(new JsonObject { ["type"] = "esriJobMessageTypeError", ["description"] = Error });
            }

            return json;
        }
    }
}

/*
 * Maps a replica id and generation to storage paths and parses them back, gzips and unzips single
 * files, zips whole directories, and keeps a redirect JSON file in each replica directory. Full
 * paths are always the configured StorageLocation plus the relative path, and zipped paths add
 * ".gz". The parsers undo the relative layout, so the relative builders and the Get methods must
 * change together. The only state is the settings object passed to the constructor.
 */
using System;
using System.IO;
using System.IO.Compression;
using System.Threading.Tasks;
using EnsureThat;
using Newtonsoft.Json;
using SolreTro.Contracts.Replication;
using EvreVex.Sync.Common.Settings;

namespace EvreVex.Sync.Common.Storage
{
    /// <summary>
    ///     Lays replicas and deltas out on the network file storage: a replica generation is
    ///     <c>{storage}/{replicaStorageId}/{gen}.geodatabase</c>, a delta generation
    ///     <c>{storage}/{replicaStorageId}/Deltas/{gen}.geodatabase</c>, each with a gzipped <c>.gz</c> form,
    ///     and both are downloaded through the replicas routes under the website address.
    /// </summary>
    public class StorageHelper : IStorageHelper
    {
        /// <summary>
        /// GetGen finds the generation as the text in front of this extension, so a file name must
        /// start with the number.
        /// </summary>
        private const string GeodatabaseExtension = ".geodatabase";
        private const string ZippedExtension = ".gz";
        private const string DeltasFolder = "Deltas";
        /// <summary>
        /// Sits directly inside a replica's directory; SetupReplicaRedirect writes it and
        /// GetReplicaRedirect reads it.
        /// </summary>
        private const string RedirectFileName = "redirect.json";

        private readonly NetworkFileStorageSettings _settings;

        public StorageHelper(NetworkFileStorageSettings settings)
        {
            Ensure.That(settings, nameof(settings)).IsNotNull();
            _settings = settings;
        }

        public string BuildFullReplicaPath(Guid id, long genId)
        {
            return Path.Combine(_settings.StorageLocation, BuildRelativeReplicaPath(id, genId));
        }

        public string BuildFullDeltaPath(Guid replicaId, long deltaGenId)
        {
            return Path.Combine(_settings.StorageLocation, BuildRelativeDeltaPath(replicaId, deltaGenId));
        }

        public string BuildRelativeReplicaPath(Guid id, long genId)
        {
            // The "D" format gives the hyphenated lowercase GUID, so generation 42 of replica {id}
            // becomes "{id}\42.geodatabase" with the platform's separator.
            return Path.Combine(id.ToString("D"), genId + GeodatabaseExtension);
        }

        public string BuildRelativeDeltaPath(Guid replicaId, long deltaGenId)
        {
            return Path.Combine(replicaId.ToString("D"), DeltasFolder, deltaGenId + GeodatabaseExtension);
        }

        /// <summary>
        /// The relative path is combined as given; a rooted relative path would make Path.Combine
        /// drop StorageLocation.
        /// </summary>
        public string BuildFullReplicaPathFromRelativePath(string relativePath)
        {
            return Path.Combine(_settings.StorageLocation, relativePath);
        }

        public string BuildFullDeltaPathFromRelativePath(string relativePath)
        {
            return Path.Combine(_settings.StorageLocation, relativePath);
        }

        public string BuildFullZippedReplicaPath(Guid id, long genId)
        {
            return BuildFullReplicaPath(id, genId) + ZippedExtension;
        }

        public string BuildRelativeZippedReplicaPath(Guid id, long genId)
        {
            return BuildRelativeReplicaPath(id, genId) + ZippedExtension;
        }

        public string BuildFullZippedDeltaPath(Guid replicaId, long deltaGenId)
        {
            return BuildFullDeltaPath(replicaId, deltaGenId) + ZippedExtension;
        }

        public string BuildRelativeZippedDeltaPath(Guid replicaId, long deltaGenId)
        {
            return BuildRelativeDeltaPath(replicaId, deltaGenId) + ZippedExtension;
        }

        public string BuildReplicaDirectoryPath(Guid replicaId)
        {
            return Path.Combine(_settings.StorageLocation, replicaId.ToString("D"));
        }

        public long GetReplicaGenFromRelativeReplicaPath(string replicaPath)
        {
            return GetGen(replicaPath);
        }

        public long GetDeltaGenFromRelativeDeltaPath(string deltaPath)
        {
            return GetGen(deltaPath);
        }

        public Guid GetReplicaIdFromRelativeReplicaPath(string replicaPath)
        {
            // The parent folder of "{id}\42.geodatabase" is "{id}"; Guid.Parse throws
            // FormatException if that folder name is not a GUID.
            return Guid.Parse(Path.GetFileName(Path.GetDirectoryName(replicaPath)));
        }

        /// <summary>
        ///     A delta is stored by its replica and generation only, so its path holds no id of its own.
        /// </summary>
        public Guid GetDeltaIdFromRelativeDeltaPath(string deltaPath)
        {
            return Guid.Empty;
        }

        public Guid GetReplicaIdFromRelativeDeltaPath(string deltaPath)
        {
            // Two levels up from "{id}\Deltas\7.geodatabase" skips the Deltas folder and reaches
            // the replica id.
            return Guid.Parse(Path.GetFileName(Path.GetDirectoryName(Path.GetDirectoryName(deltaPath))));
        }

        public Uri BuildReplicaHttpLink(Guid replicaStorageId, long serverGenId)
        {
            // The link is resolved against WebsiteAddress, so that base must end with "/" or its
            // last path segment is replaced.
            return new Uri(_settings.WebsiteAddress, $"api/replicas/{replicaStorageId:D}/{serverGenId}");
        }

        public Uri BuildDeltaHttpLink(Guid replicaStorageId, SyncGenerationInfo syncGenInfo)
        {
            Ensure.That(syncGenInfo, nameof(syncGenInfo)).IsNotNull();
            // The server generation of the sync info selects the delta, matching the delta
            // generation used in storage paths.
            return new Uri(_settings.WebsiteAddress, $"api/replicas/{replicaStorageId:D}/deltas/{syncGenInfo.ServerGen}");
        }

        public FileStream OpenFile(FileInfo file)
        {
            // FileShare.Read lets other readers open the file at the same time but makes writers
            // fail while it is open.
            return file.Open(FileMode.Open, FileAccess.Read, FileShare.Read);
        }

        public Task<Uri> CompressAsync(DirectoryInfo selectedDirectory)
        {
            return Task.Run(() =>
            {
                // Trimming a trailing separator puts the zip beside the directory ("C:\r\" gives
                // "C:\r.zip") instead of inside the folder being zipped.
                var zipPath = selectedDirectory.FullName.TrimEnd(Path.DirectorySeparatorChar) + ".zip";
                // ZipFile.CreateFromDirectory throws when the zip already exists, so an old one is
                // removed first; File.Delete does nothing when there is none.
                File.Delete(zipPath);
                ZipFile.CreateFromDirectory(selectedDirectory.FullName, zipPath);
                return new Uri(zipPath);
            });
        }

        public async Task<Uri> CompressAsync(FileInfo fileToCompress)
        {
            // "7.geodatabase" becomes "7.geodatabase.gz", the same name the BuildFullZipped
            // methods produce; File.Create overwrites an existing file.
            var zippedPath = fileToCompress.FullName + ZippedExtension;
            using (var source = OpenFile(fileToCompress))
            using (var target = File.Create(zippedPath))
            using (var gzip = new GZipStream(target, CompressionMode.Compress))
            {
                // The usings dispose the gzip stream before the target file, so the last
                // compressed block is flushed before the file closes.
                await source.CopyToAsync(gzip).ConfigureAwait(false);
            }
            return new Uri(zippedPath);
        }

        public async Task<Uri> DecompressAsync(FileInfo fileToDecompress)
        {
            var path = fileToDecompress.FullName;
            // "7.geodatabase.gz" unzips to "7.geodatabase"; any other name gets ".unzipped"
            // appended so the source is never the target.
            var unzippedPath = path.EndsWith(ZippedExtension, StringComparison.OrdinalIgnoreCase)
                ? path.Substring(0, path.Length - ZippedExtension.Length)
                : path + ".unzipped";
            using (var source = OpenFile(fileToDecompress))
            using (var gzip = new GZipStream(source, CompressionMode.Decompress))
            using (var target = File.Create(unzippedPath))
            {
                await gzip.CopyToAsync(target).ConfigureAwait(false);
            }
            return new Uri(unzippedPath);
        }

        public Task DeleteAsync(string path)
        {
            return Task.Run(() =>
            {
                // A directory is deleted with everything inside it; a path that is neither a
                // directory nor a file is left alone without error.
                if (Directory.Exists(path))
                {
                    Directory.Delete(path, true);
                }
                else if (File.Exists(path))
                {
                    File.Delete(path);
                }
            });
        }

        public void SetupReplicaRedirect(long genId, string replicaDirectory)
        {
            var redirect = new ReplicaRedirect { LatestReplicaGenId = genId };
            // Any earlier redirect in the directory is overwritten, so only the latest generation
            // is kept.
            File.WriteAllText(Path.Combine(replicaDirectory, RedirectFileName), JsonConvert.SerializeObject(redirect));
        }

        public ReplicaRedirect GetReplicaRedirect(string replicaDirectory)
        {
            var path = Path.Combine(replicaDirectory, RedirectFileName);
            // A missing file reads as an empty object, and DefaultValueHandling.Populate gives
            // every member its default value.
            var json = File.Exists(path) ? File.ReadAllText(path) : "{}";
            return JsonConvert.DeserializeObject<ReplicaRedirect>(json,
                new JsonSerializerSettings { DefaultValueHandling = DefaultValueHandling.Populate });
        }

        private static long GetGen(string path)
        {
            var name = Path.GetFileName(path);
            // "42.geodatabase.gz" yields 42; a name without ".geodatabase" makes IndexOf return -1
            // and Substring throw, and non-digits make long.Parse throw.
            return long.Parse(name.Substring(0, name.IndexOf(GeodatabaseExtension, StringComparison.OrdinalIgnoreCase)));
        }
    }
}

/*
 * Builds a StorageHelper over a fresh random temp folder, using a fake settings reader that
 * supplies the storage location and website address. HttpJobsTests calls Helper too. The tests
 * check the file layout by replica id and generation, parsing ids and generations back out of
 * relative paths, HTTP links, a gzip round trip and the redirect file.
 */
using System;
using System.IO;
using System.Threading.Tasks;
using EvreVex.Sync.Common.Settings;
using EvreVex.Sync.Common.Storage;
using EvreVex.Sync.Tests.Common;
using SolreTro.Contracts.Replication;
using Xunit;

namespace EvreVex.Sync.Tests.Service
{
    public class StorageHelperTests
    {
        private static readonly Guid Id = new Guid("0f8fad5b-d9cb-469f-a165-70867728950e");
        /// <summary>
        /// xUnit makes a new instance for each test, so each test gets its own random storage
        /// folder.
        /// </summary>
        private readonly string _storage = Path.Combine(Path.GetTempPath(), Path.GetRandomFileName());
        private readonly IStorageHelper _helper;

        public StorageHelperTests()
        {
            _helper = Helper(_storage);
        }

        internal static IStorageHelper Helper(string storage)
        {
            var reader = new NetworkFileStorageSettingsTests.Reader();
            reader.Values["NetworkFileStorage.StorageLocation"] = storage;
            reader.Values["NetworkFileStorage.WebsiteAddress"] = "http://127.0.0.1:8080";
            // The same fake reader fills both constructor arguments of the settings.
            return new StorageHelper(new NetworkFileStorageSettings(reader, reader));
        }

        [Fact]
        public void Replicas_and_deltas_are_laid_out_by_replica_and_generation()
        {
            var replica = _helper.BuildRelativeZippedReplicaPath(Id, 3);
            var delta = _helper.BuildRelativeDeltaPath(Id, 7);

            // Relative paths join with "/": id 3 gives "{Id}/3.geodatabase.gz", and deltas sit in
            // a Deltas folder under the replica's folder.
            Assert.Equal(Id + "/3.geodatabase.gz", replica);
            Assert.Equal(Path.Combine(_storage, Id + "/Deltas/7.geodatabase.gz"), _helper.BuildFullZippedDeltaPath(Id, 7));
            Assert.Equal(Path.Combine(_storage, delta), _helper.BuildFullDeltaPathFromRelativePath(delta));
            // Parsing the relative paths gives back generations 3 and 7 and the same replica id.
            Assert.Equal(3, _helper.GetReplicaGenFromRelativeReplicaPath(replica));
            Assert.Equal(Id, _helper.GetReplicaIdFromRelativeReplicaPath(replica));
            Assert.Equal(7, _helper.GetDeltaGenFromRelativeDeltaPath(delta));
            Assert.Equal(Id, _helper.GetReplicaIdFromRelativeDeltaPath(delta));
        }

        [Fact]
        public void Links_follow_the_replicas_routes_under_the_website_address()
        {
            Assert.Equal($"http://127.0.0.1:8080/api/replicas/{Id}/3", _helper.BuildReplicaHttpLink(Id, 3).ToString());
            // The delta link uses only the ServerGen of the generation info, here 7.
            Assert.Equal($"http://127.0.0.1:8080/api/replicas/{Id}/deltas/7", _helper.BuildDeltaHttpLink(Id, new SyncGenerationInfo { ServerGen = 7 }).ToString());
        }

        [Fact]
        public async Task A_compressed_file_decompresses_to_its_bytes()
        {
            var path = _helper.BuildFullReplicaPath(Id, 1);
            Directory.CreateDirectory(Path.GetDirectoryName(path));
            File.WriteAllText(path, "geodatabase");

            // CompressAsync returns a Uri whose LocalPath is the zipped path. The original is
            // deleted next, so the decompressed content can only come from the .gz file.
            var zipped = await _helper.CompressAsync(new FileInfo(path));
            File.Delete(path);
            var unzipped = await _helper.DecompressAsync(new FileInfo(zipped.LocalPath));

            Assert.Equal(_helper.BuildFullZippedReplicaPath(Id, 1), zipped.LocalPath);
            Assert.Equal("geodatabase", File.ReadAllText(unzipped.LocalPath));
        }

        [Fact]
        public void The_redirect_reads_minus_one_until_written()
        {
            var directory = Directory.CreateDirectory(_helper.BuildReplicaDirectoryPath(Id)).FullName;

            // Before any redirect is written, the reported latest generation is -1.
            Assert.Equal(-1, _helper.GetReplicaRedirect(directory).LatestReplicaGenId);
            _helper.SetupReplicaRedirect(9, directory);
            Assert.Equal(9, _helper.GetReplicaRedirect(directory).LatestReplicaGenId);
        }
    }
}

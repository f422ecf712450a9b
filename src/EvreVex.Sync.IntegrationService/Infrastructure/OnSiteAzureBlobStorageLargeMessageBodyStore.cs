using System;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using log4net;
using Microsoft.WindowsAzure.Storage.Blob;
using Nimbus;

namespace EvreVex.Sync.IntegrationService.Infrastructure
{
    internal class OnSiteAzureBlobStorageLargeMessageBodyStore : ILargeMessageBodyStore
    {
        private readonly ILog _log;

        public OnSiteAzureBlobStorageLargeMessageBodyStore(ILog log)
        {
            _log = log;
        }

        public Task<string> Store(string messageId, byte[] messageBodyBytes, DateTimeOffset expiresAfter)
        {
            // This store only reads and deletes blobs; any attempt to store a body throws.
            throw new NotSupportedException();
        }

        public async Task<byte[]> Retrieve(string blobId)
        {
            // blobId is used as an absolute blob URI; a malformed value makes the Uri constructor
            // throw.
            var blob = new CloudBlockBlob(new Uri(blobId));
            _log.DebugFormat("Reading large message blob {0}", blob.Uri);

            using (var ms = new MemoryStream())
            {
                await blob.DownloadToStreamAsync(ms).ConfigureAwait(false);
                // GetBuffer returns the whole backing array, which can be longer than the data;
                // Take trims it to the bytes actually downloaded.
                return ms.GetBuffer().Take((int)ms.Length).ToArray();
            }
        }

        public async Task Delete(string blobId)
        {
            var blob = new CloudBlockBlob(new Uri(blobId));
            _log.DebugFormat("Deleting large message blob {0}", blob.Uri);

            await blob.DeleteAsync().ConfigureAwait(false);
        }
    }
}

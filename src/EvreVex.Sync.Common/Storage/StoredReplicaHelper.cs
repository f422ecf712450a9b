/*
 * Uses the same lazy pattern for a stored replica. The storage id and generation are parsed from
 * the replica storage URI's original string on first read when not yet set, then cached until
 * overwritten. With no URI, both keep their sentinels.
 */
using System;

namespace EvreVex.Sync.Common.Storage
{
    public class StoredReplicaHelper
    {
        private readonly IStorageHelper _storage;
        private Uri _replicaStorageUri;
        private Guid _storageId = Guid.Empty;
        private long _genId = long.MinValue;

        public StoredReplicaHelper(IStorageHelper storage)
        {
            _storage = storage;
        }

        public Guid StorageId
        {
            get
            {
                // Guid.Empty is the "unknown" marker, so assigning Guid.Empty makes the next read
                // parse the URI again if one is set.
                if (_storageId == Guid.Empty && _replicaStorageUri != null)
                {
                    _storageId = _storage.GetReplicaIdFromRelativeReplicaPath(_replicaStorageUri.OriginalString);
                }
                return _storageId;
            }
            set { _storageId = value; }
        }

        public long GenId
        {
            get
            {
                if (_genId == long.MinValue && _replicaStorageUri != null)
                {
                    _genId = _storage.GetReplicaGenFromRelativeReplicaPath(_replicaStorageUri.OriginalString);
                }
                return _genId;
            }
            set { _genId = value; }
        }

        public Uri ReplicaStorageUri
        {
            get { return _replicaStorageUri; }
            set { _replicaStorageUri = value; }
        }
    }
}

/*
 * Holds the identifiers of a stored delta: replica id, delta id and generation. Each can be set
 * directly. Otherwise, while it still holds its sentinel (Guid.Empty or long.MinValue) and a
 * storage URI is present, it is parsed on first read from the URI's original string through the
 * storage helper and then cached.
 */
using System;

namespace EvreVex.Sync.Common.Storage
{
    public class StoredDeltaHelper
    {
        private readonly IStorageHelper _storage;
        private Uri _deltaStorageUri;
        private Guid _replicaStorageId = Guid.Empty;
        private Guid _deltaStorageId = Guid.Empty;
        /// <summary>
        /// long.MinValue means "not yet known", so a parsed generation equal to it would be parsed
        /// again on every read.
        /// </summary>
        private long _genId = long.MinValue;

        public StoredDeltaHelper(IStorageHelper storage)
        {
            _storage = storage;
        }

        public Guid ReplicaStorageId
        {
            get
            {
                if (_replicaStorageId == Guid.Empty && _deltaStorageUri != null)
                {
                    _replicaStorageId = _storage.GetReplicaIdFromRelativeDeltaPath(_deltaStorageUri.OriginalString);
                }
                return _replicaStorageId;
            }
            set { _replicaStorageId = value; }
        }

        public Guid DeltaStorageId
        {
            get
            {
                if (_deltaStorageId == Guid.Empty && _deltaStorageUri != null)
                {
                    _deltaStorageId = _storage.GetDeltaIdFromRelativeDeltaPath(_deltaStorageUri.OriginalString);
                }
                return _deltaStorageId;
            }
            set { _deltaStorageId = value; }
        }

        public long GenId
        {
            get
            {
                if (_genId == long.MinValue && _deltaStorageUri != null)
                {
                    _genId = _storage.GetDeltaGenFromRelativeDeltaPath(_deltaStorageUri.OriginalString);
                }
                return _genId;
            }
            set { _genId = value; }
        }

        /// <summary>
        /// Setting a new URI does not clear values already cached from the previous one; they stay
        /// until set directly.
        /// </summary>
        public Uri DeltaStorageUri
        {
            get { return _deltaStorageUri; }
            set { _deltaStorageUri = value; }
        }
    }
}

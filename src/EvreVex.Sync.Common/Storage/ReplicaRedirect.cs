using System.ComponentModel;

namespace EvreVex.Sync.Common.Storage
{
    // Class member names are the exact strings respresented in the observed redirect replica file.
    // Styling exception: implictness required for correct deserialization.
    public class ReplicaRedirect
    {
        /// <summary>
        /// The attribute does not initialise the property. A new instance holds 0 unless a
        /// serializer that honours DefaultValue applies -1.
        /// </summary>
        [DefaultValue(-1)]
        // ReSharper disable once UnusedAutoPropertyAccessor.Global
        public long LatestReplicaGenId { get; set; }
    }
}

/*
 * Configuration section exposing a keyed collection of replica elements, read from the child
 * element named by ReplicaCollectionName, whose entries use the "ReplicaElement" tag.
 */
using System.Configuration;

namespace EvreVex.Sync.Common.Settings
{
    public class GlobalReplicaElement : ConfigurationSection
    {
        public const string SectionName = "GlobalReplicaElement";
        private const string ReplicaCollectionName = "ReplicaElementCollection";

        [ConfigurationProperty(ReplicaCollectionName)]
        [ConfigurationCollection(typeof(ReplicaElementCollection), AddItemName = "ReplicaElement")]
        public ReplicaElementCollection Replicas
        {
            get { return (ReplicaElementCollection) this[ReplicaCollectionName]; }
        }
    }
}

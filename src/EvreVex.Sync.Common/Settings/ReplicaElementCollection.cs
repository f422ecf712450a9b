/*
 * Collection of replica configuration entries that creates ReplicaElement items and uses each
 * item's Name as its key.
 */
using System.Configuration;

namespace EvreVex.Sync.Common.Settings
{
    public class ReplicaElementCollection : ConfigurationElementCollection
    {
        protected override ConfigurationElement CreateNewElement()
        {
            return new ReplicaElement();
        }

        protected override object GetElementKey(ConfigurationElement element)
        {
            var replicaElement = (ReplicaElement)element;
            return replicaElement.Name;
        }
    }
}

/*
 * Configuration element for one replica entry; its required Name is the element's key within its
 * collection.
 */
using System.Configuration;

namespace EvreVex.Sync.Common.Settings
{
    public class ReplicaElement : ConfigurationElement
    {
        private const string NameProperty = "Name";

        [ConfigurationProperty(NameProperty, IsKey = true, IsRequired = true)]
        public string Name
        {
            get { return (string) this[NameProperty]; }
            set { this[NameProperty] = value; }
        }
    }
}

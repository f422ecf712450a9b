using System.Configuration;

namespace EvreVex.Sync.Common.Settings
{
    /// <summary>
    /// See <see cref="IConfigReader"/>.
    /// </summary>
    public class AppConfigReader : IConfigReader
    {
        /// <summary>
        /// See <see cref="IConfigReader"/>.
        /// </summary>
        public string GetSetting(string name)
        {
            // Returns null when the key is absent from appSettings.
            return ConfigurationManager.AppSettings[name];
        }
    }
}

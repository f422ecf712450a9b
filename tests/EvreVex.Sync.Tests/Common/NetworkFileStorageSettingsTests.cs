using System.Collections.Generic;
using EvreVex.Sync.Common.Settings;
using Xunit;

namespace EvreVex.Sync.Tests.Common
{
    public class NetworkFileStorageSettingsTests
    {
        /// <summary>
        /// Serves both configuration settings and environment variables from one dictionary under
        /// the same names; an absent key gives null.
        /// </summary>
        internal class Reader : IConfigReader, IEnvironmentReader
        {
            public readonly Dictionary<string, string> Values = new Dictionary<string, string>();

            public string GetSetting(string name) => Values.TryGetValue(name, out var value) ? value : null;

            public string GetEnvironmentVariable(string variable) => GetSetting(variable);
        }

        private static NetworkFileStorageSettings Settings(string websiteAddress, string computerName, string domain)
        {
            var reader = new Reader();
            reader.Values["NetworkFileStorage.StorageLocation"] = "/srv/replicas";
            reader.Values["NetworkFileStorage.WebsiteAddress"] = websiteAddress;
            reader.Values["COMPUTERNAME"] = computerName;
            reader.Values["USERDNSDOMAIN"] = domain;
            return new NetworkFileStorageSettings(reader, reader);
        }

        [Fact]
        public void Website_address_expands_variables_and_ends_with_a_slash()
        {
            var settings = Settings("http://{COMPUTERNAME}.{USERDNSDOMAIN}:8080/sync", "host", "example.org");

            Assert.Equal("http://host.example.org:8080/sync/", settings.WebsiteAddress.ToString());
            Assert.Equal("/srv/replicas", settings.StorageLocation);
        }

        [Fact]
        public void An_empty_variable_leaves_no_trailing_dot_on_the_host()
        {
            var settings = Settings("http://{COMPUTERNAME}.{USERDNSDOMAIN}/", "host", "");

            Assert.Equal("http://host/", settings.WebsiteAddress.ToString());
        }

        [Fact]
        public void No_website_address_means_localhost()
        {
            // Null is stored under the website address key, which reads the same as an absent
            // setting.
            Assert.Equal("https://localhost/", Settings(null, "host", "example.org").WebsiteAddress.ToString());
        }
    }
}

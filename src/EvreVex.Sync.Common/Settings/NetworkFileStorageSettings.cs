using System;
using System.Text.RegularExpressions;
using System.Configuration;

namespace EvreVex.Sync.Common.Settings
{
    // Styling exception: Protected by DI.
    // ReSharper disable once MemberCanBePrivate.Global
    public class NetworkFileStorageSettings
    {
        private readonly IEnvironmentReader _environmentReader;

        public NetworkFileStorageSettings(IConfigReader configReader, IEnvironmentReader environmentReader)
        {
            _environmentReader = environmentReader;
            StorageLocation = configReader.GetSetting("NetworkFileStorage.StorageLocation");
            WebsiteAddress = PrepareWebsiteAddress(configReader.GetSetting("NetworkFileStorage.WebsiteAddress"));
        }

        private GlobalReplicaElement _globalReplicaElement;

        public GlobalReplicaElement GlobalReplicaElement
        {
            // The section is read on first access and cached. A null result, such as a missing
            // section, is not cached, so the next read tries again.
            get { return _globalReplicaElement ?? (_globalReplicaElement = ConfigurationManager.GetSection(GlobalReplicaElement.SectionName) as GlobalReplicaElement); }
            set { _globalReplicaElement = value; }
        }
        public string StorageLocation { get; private set; }

        public Uri WebsiteAddress { get; private set; }

        private Uri PrepareWebsiteAddress(string value)
        {
            value = ExpandVariables(value);
            if (!string.IsNullOrEmpty(value))
            {
                var builder = new UriBuilder(value);
                if (builder.Host.EndsWith("."))
                {
                    builder.Host = builder.Host.TrimEnd('.');
                    value = builder.Uri.ToString();
                }
                if (!value.EndsWith("/"))
                {
                    value += "/";
                }
            }

            // Protect against null: if no website address is configured then assume a localhost site testing use case:
            if (string.IsNullOrEmpty(value))
            {
                value = "https://localhost/";
            }
            return new Uri(value);
        }

        private string ExpandVariables(string value)
        {
            if (!string.IsNullOrEmpty(value))
            {
                MatchEvaluator expand = match =>
                {
                    string variable = match.Groups["variable"].Value;
                    return _environmentReader.GetEnvironmentVariable(variable);
                };
                // Placeholder names may hold only word characters. A variable that resolves to
                // null becomes an empty string, so "{X}" with X unset yields "" and then falls to
                // the localhost default.
                value = Regex.Replace(value, @"\{(?<variable>[\w_]*)\}", expand, RegexOptions.ExplicitCapture | RegexOptions.IgnoreCase);
            }
            return value;
        }
    }
}

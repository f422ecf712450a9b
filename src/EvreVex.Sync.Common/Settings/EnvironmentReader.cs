/*
 * Reads environment variables, with one fallback: when USERDNSDOMAIN is unset, the name of the
 * domain the computer belongs to is returned instead. That domain lookup runs at most once per
 * process through a lazily initialised static, and it gives null when the lookup reports that no
 * domain object was found.
 */
using log4net;

using System;
using System.Reflection;
using System.DirectoryServices.ActiveDirectory;

namespace EvreVex.Sync.Common.Settings
{
    public class EnvironmentReader : IEnvironmentReader
    {
        private static readonly ILog Log = LogManager.GetLogger(MethodBase.GetCurrentMethod().DeclaringType);
        public const string UserDnsDomainVariableName = "USERDNSDOMAIN";
        private static readonly Lazy<string> ComputerDomain = new Lazy<string>(GetComputerDomain);

        /// <summary>
        /// See <see cref="IEnvironmentReader.GetEnvironmentVariable(string)"/>.
        /// </summary>
        /// <param name="variable">The environment variable to get.</param>
        /// <returns>The value of the environment variable.</returns>
        public string GetEnvironmentVariable(string variable)
        {
            string value = Environment.GetEnvironmentVariable(variable);
            // The name is compared ignoring case, so "userdnsdomain" also gets the fallback. Only
            // null triggers it, so a variable that is set to an empty string is returned
            // unchanged.
            if (string.Equals(variable, UserDnsDomainVariableName, StringComparison.OrdinalIgnoreCase) && value == null)
            {
                value = ComputerDomain.Value;
                if (value != null)
                {
                    Log.DebugFormat("Environment variable [{0}] is not set, using computer domain [{1}] instead", UserDnsDomainVariableName, value);
                }
            }
            return value;
        }

        private static string GetComputerDomain()
        {
            try
            {
                return Domain.GetComputerDomain().Name;
            }
            catch (ActiveDirectoryObjectNotFoundException)
            {
                return null;
            }
        }
    }
}

/*
 * Sets a SQLite connection string's data source from a path that may be a file URI or a UNC path.
 * File URIs become Windows paths, and any path that then starts with two backslashes gets two more
 * prepended.
 */
using System;
using System.Data.SQLite;
using System.Text.RegularExpressions;

using EnsureThat;

namespace EvreVex.Sync.IntegrationService.SQLiteExtensions
{
    internal static class SQLiteConnectionStringBuilderExtensions
    {
        public static void SetFilePathDataSource(this SQLiteConnectionStringBuilder builder, string path)
        {
            Ensure.That(path, nameof(path)).IsNotNullOrEmpty();

            // StartsWith is case-sensitive here, so only a lowercase "file" prefix is converted.
            if (path.StartsWith(Uri.UriSchemeFile))
            {
                path = ConvertUriToUnc(path);
            }

            if (IsUncPath(path))
            {
                path = @"\\" + path;
            }

            builder.DataSource = path;
        }

        private static bool IsUncPath(string path)
        {
            return Regex.IsMatch(
                path,
                @"^\\{2}\b",
                RegexOptions.Singleline | RegexOptions.IgnoreCase | RegexOptions.ExplicitCapture);
        }

        private static string ConvertUriToUnc(string path)
        {
            // A local drive (file:///C:/...) keeps its drive path; anything else names a share.
            path = Regex.Replace(
                path,
                "^file:/*(?=[a-z]:)",
                string.Empty,
                RegexOptions.Singleline | RegexOptions.IgnoreCase | RegexOptions.ExplicitCapture);
            path = Regex.Replace(
                path,
                "^file:/*",
                @"\\",
                RegexOptions.Singleline | RegexOptions.IgnoreCase | RegexOptions.ExplicitCapture);
            path = path.Replace('/', '\\');
            return path;
        }
    }
}

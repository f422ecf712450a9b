/*
 * Validates that a string or Uri value is empty or is an http or https address ending in a
 * FeatureServer segment, reading a Uri by its original text.
 */
using System;
using System.ComponentModel.DataAnnotations;
using System.Text.RegularExpressions;

namespace EvreVex.Sync.Contracts.Validation
{
    /// <summary>
    /// This custom validation accepts an empty value or an http(s) URI whose path ends with FeatureServer.
    /// </summary>
    [AttributeUsage(AttributeTargets.Field | AttributeTargets.Property, AllowMultiple = false)]
    public class FeatureServiceUriAttribute : ValidationAttribute
    {
        public override Boolean IsValid(Object value)
        {
            String uriStr = GetUriString(value);
            return string.IsNullOrEmpty(uriStr) ||
                Regex.IsMatch(uriStr, @"^https?://.*/FeatureServer/?$",
                                          RegexOptions.IgnoreCase
                                        | RegexOptions.ExplicitCapture
                                        | RegexOptions.Singleline);
        }

        private String GetUriString(Object value)
        {
            String uriStr = value as String;
            // Any other type yields null and therefore passes.
            Uri uri = value as Uri;
            if (uri != null)
            {
                uriStr = uri.OriginalString;
            }
            return uriStr;
        }
    }
}

/*
 * Validation attribute that accepts null, empty strings and values that are neither string nor
 * Uri. Any other value must be an http or https address ending in FeatureServer, with an optional
 * trailing slash.
 */
using System;
using System.ComponentModel.DataAnnotations;
using System.Text.RegularExpressions;

namespace SolreTro.Contracts.Validation
{
    /// <summary>
    /// Asserts a field, when set, holds the address of a feature service.
    /// </summary>
    [AttributeUsage(AttributeTargets.Field | AttributeTargets.Property, AllowMultiple = false)]
    public class FeatureServiceUriAttribute : ValidationAttribute
    {
        public override bool IsValid(Object value)
        {
            bool valid;

            var uriString = GetUriString(value);

            if (string.IsNullOrEmpty(uriString))
            {
                // Only needs to be a feature service address when present
                valid = true;
            }
            else
            {
                var pattern = "^https?://.*/FeatureServer/?$";
                var options = RegexOptions.IgnoreCase | RegexOptions.ExplicitCapture | RegexOptions.Singleline;

                valid = Regex.IsMatch(uriString, pattern, options);
            }

            return valid;
        }

        private string GetUriString(object value)
        {
            var uriString = value as String;

            var uri = value as Uri;

            if (uri != null)
            {
                // A Uri is checked by its original text, not by a normalized form.
                uriString = uri.OriginalString;
            }

            return uriString;
        }
    }
}

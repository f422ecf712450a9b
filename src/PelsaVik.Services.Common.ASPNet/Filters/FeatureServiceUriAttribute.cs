using System;
using System.ComponentModel.DataAnnotations;
using System.Text.RegularExpressions;

namespace PelsaVik.Services.Common.ASPNet.Filters
{
    /// <summary>
    /// Used to verify a value is a valid Feature Service URL
    /// </summary>
    [AttributeUsage(AttributeTargets.Field | AttributeTargets.Property)]
    public class FeatureServiceUriAttribute : ValidationAttribute
    {
        // validates https.. and http..
        // validates .../FeatureServer or .../FeatureServer/
        // case insensitive
        private const string RegEx = @"^https?://.*/FeatureServer/?$";

        // match that ends with "FeatureServer" with nothing else is valid
        public override bool IsValid(object value)
        {
            // Null, empty, or a value that is neither a string nor a Uri counts as valid. A value
            // can only be required through another attribute.
            string uriString = GetUriString(value);
            if (string.IsNullOrEmpty(uriString))
                return true;

            const RegexOptions options = RegexOptions.Singleline | RegexOptions.ExplicitCapture | RegexOptions.IgnoreCase;
            return Regex.IsMatch(uriString, RegEx, options);
        }

        private string GetUriString(object value)
        {
            string result = value as string;
            Uri uri = value as Uri;
            // The text is checked exactly as it was given, not in the Uri's normalized form.
            if (uri != null) result = uri.OriginalString;
            return result;
        }
    }
}

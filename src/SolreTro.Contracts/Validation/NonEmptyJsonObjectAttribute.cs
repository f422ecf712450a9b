/*
 * Validation attribute that passes null, a JObject with at least one property, or a string that
 * parses into such an object. Any other value fails, including an empty object, an unparseable
 * string and values of other types.
 */
using System;
using System.ComponentModel.DataAnnotations;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace SolreTro.Contracts.Validation
{
    /// <summary>
    /// Asserts a JSON object field is non-empty.
    /// </summary>
    [AttributeUsage(AttributeTargets.Field | AttributeTargets.Property, AllowMultiple = false)]
    public class NonEmptyJsonObjectAttribute : ValidationAttribute
    {
        public override bool IsValid(Object value)
        {
            bool valid = false;

            if (value == null)
            {
                // Only needs to be non-empty, messasure isn't required
                valid = true;
            }
            else
            {
                var jobject = ToJObjectOrNull(value);

                if (jobject != null && jobject.HasValues)
                {
                    valid = true;
                }
            }

            return valid;
        }

        public override string FormatErrorMessage(string name)
        {
            return string.Format("The {0} field must be a non-empty JSON object.", name);
        }

        private JObject ToJObjectOrNull(object value)
        {
            JObject jobject;

            var stringValue = value as String;

            // A string that fails to parse falls through to the JObject cast, which yields null
            // for a string, so the value fails validation.
            if (stringValue != null)
            {
                if (TryParseJObject(stringValue, out jobject))
                {
                    return jobject;
                }
            }

            jobject = value as JObject;
            
            return jobject;
        }

        private bool TryParseJObject(string value, out JObject jobject)
        {
            jobject = null;

            try
            {
                if (value != null)
                {
                    // JObject.Parse throws JsonReaderException for text that is not a JSON object,
                    // such as "[1]" or "abc"; "{}" parses but then fails the HasValues check.
                    jobject = JObject.Parse(value);
                }
            }
            catch (JsonReaderException)
            {
                // Not a valid JSON object.
            }

            return jobject != null;
        }
    }
}

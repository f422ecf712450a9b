/*
 * Validates that a value, given as a JObject or as JSON text, is an object with at least one
 * property, while letting null through.
 */
using System;
using System.ComponentModel.DataAnnotations;
using Newtonsoft.Json.Linq;

namespace EvreVex.Sync.Contracts.Validation
{
    [AttributeUsage(AttributeTargets.Field | AttributeTargets.Property, AllowMultiple = false)]
    public class NonEmptyJsonObjectAttribute : ValidationAttribute
    {
        public override bool IsValid(object value)
        {
            var result = false;
            // Null counts as valid; text like {} or a value of another type fails.
            if (value == null)
            {
                result = true;
            }
            else
            {
                var jobj = ToJObjectOrNull(value);
                if (jobj != null && jobj.HasValues)
                {
                    result = true;
                }
            }
            return result;
        }

        public override string FormatErrorMessage(string name)
        {
            return string.Format("The {0} field must be a non-empty JSON object.", name);
        }
		
        JObject ToJObjectOrNull(object value)
        {
            JObject jobj;
            var str = value as string;
            // Strings are parsed as JSON; otherwise, or if parsing fails, the value is used only
            // if it is already a JObject.
            if (str != null && TryParseJObject(str, out jobj))
            {
                return jobj;
            }
            return value as JObject;
        }

        private bool TryParseJObject(string value, out JObject jobject)
        {
            jobject = null;
            try
            {
                if(value !=null)
                {
                    // Malformed JSON raises JsonReaderException, caught below so the method
                    // reports false instead of throwing.
                    jobject = JObject.Parse(value);
                }
            }
            catch (Newtonsoft.Json.JsonReaderException)
            {

            }

            return jobject != null;
        }
    }
}

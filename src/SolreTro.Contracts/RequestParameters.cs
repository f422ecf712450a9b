/*
 * Turns a request object's JSON-serialized properties into name/value pairs and then a URL query
 * string. Subclasses declare their parameters with JsonProperty attributes, and serializer rules
 * such as NullValueHandling decide which pairs exist.
 */
using System;
using System.Net;
using System.Collections.Generic;
using Newtonsoft.Json;
using Newtonsoft.Json.Converters;
using Newtonsoft.Json.Linq;
using System.Linq;

namespace SolreTro.Contracts
{
    public abstract class RequestParameters
    {
        public virtual IEnumerable<KeyValuePair<string, string>> GetRequestParameters()
        {
            // Serializing through JObject applies each property's converters and ignore rules, so
            // enums arrive as their EnumMember strings.
            var jobject = JObject.FromObject(this);

            foreach (var property in jobject.Properties())
            {
                string parameterValue;

                // When converting a JSON object to name/value pairs somne type conversion is required, mainly for converting strings vs others.
                switch (property.Value.Type)
                {
                    case JTokenType.String:
                        parameterValue = property.Value.Value<string>();
                        break;
                    case JTokenType.Guid:
                        // Guids use the braced "B" format instead of the default dashed form.
                        parameterValue = property.Value.Value<Guid>().ToString("B");
                        break;
                    default:
                        // Other tokens become compact JSON text: true stays true, 5 stays 5, and
                        // arrays or objects become unindented JSON.
                        parameterValue = property.Value.ToString(Formatting.None);
                        break;
                }

                yield return new KeyValuePair<string, string>(property.Name, parameterValue);
            }
        }

        public virtual string ToUrlQueryString()
        {
            IEnumerable<KeyValuePair<string, string>> requestParameters = GetRequestParameters();

            // Keys and values are URL-encoded separately and joined in property order, for example
            // f=json&async=true.
            Func<KeyValuePair<string, string>, string> selectQueryPair = 
                (pair) => string.Format("{0}={1}", WebUtility.UrlEncode(pair.Key), WebUtility.UrlEncode(pair.Value));

            var queryPairs = requestParameters.Select(selectQueryPair);
            return string.Join("&", queryPairs);
        }
    }
}

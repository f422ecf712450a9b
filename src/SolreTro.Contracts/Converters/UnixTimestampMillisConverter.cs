/*
 * Writes DateTime, DateTimeOffset, long and int values as a JSON integer counting milliseconds
 * since 1970-01-01 UTC, and reads such integers back into the requested type. WriteJson uses the
 * AsUnixTimestampMillis extensions and ReadJson uses UnixDateTimeHelpers for the reverse step.
 * Reading also accepts Date tokens the reader has already parsed, and null for Nullable<T>
 * targets.
 */
using System;
using System.Linq;
using Newtonsoft.Json;
using SolreTro.Contracts.Extensions;

namespace SolreTro.Contracts.Converters
{
    /// <summary>
    /// Converts dates to and from Unix timestamps expressed in milliseconds.
    /// </summary>
    public class UnixTimestampMillisConverter : JsonConverter
    {
        /// <summary>
        /// Types reported by CanConvert, compared by exact equality, so nullable forms such as
        /// DateTimeOffset? are not in this list even though ReadJson unwraps them.
        /// </summary>
        private readonly Type[] _types = { typeof(DateTime), typeof(DateTimeOffset), typeof(long), typeof(int) };

        public override void WriteJson(JsonWriter writer, object value, JsonSerializer serializer)
        {
            long millis;

            // The DateTime is taken to UTC before the epoch is subtracted, so a Local value is
            // shifted by its offset; one second past the epoch writes 1000.
            if (value is DateTime)
            {
                millis = ((DateTime)value).AsUnixTimestampMillis();
            }
            else if (value is DateTimeOffset)
            {
                millis = ((DateTimeOffset)value).AsUnixTimestampMillis();
            }
            else if (value is long || value is int)
            {
                // Numbers pass through unchanged as milliseconds; an int widens to long.
                millis = Convert.ToInt64(value);
            }
            else
            {
                throw new JsonSerializationException(string.Format("Unexpected value when converting date. Expected DateTime, DateTimeOffset, long or int, got {0}.", value.GetType().Name));
            }

            writer.WriteValue(millis);
        }

        public override object ReadJson(JsonReader reader, Type objectType, object existingValue, JsonSerializer serializer)
        {
            // Nullable<T> targets are unwrapped, so DateTimeOffset? is converted like
            // DateTimeOffset; any other type stays as declared.
            bool isNullable = IsNullableType(objectType);
            Type targetType = isNullable ? Nullable.GetUnderlyingType(objectType) : objectType;
            object result;

            switch (reader.TokenType)
            {
                // Null is accepted only for Nullable<T>; a null for a non-nullable DateTimeOffset
                // property throws.
                case JsonToken.Null:
                    if (IsNullableType(objectType))
                    {
                        result = null;
                    }
                    else
                    {
                        throw new JsonSerializationException(string.Format("Cannot convert null value to {0}.", objectType));
                    }
                    break;
                // Date tokens appear when the reader has already parsed a date string; a DateTime
                // is lifted to DateTimeOffset, with its Kind choosing the offset.
                case JsonToken.Date:
                    if (targetType == typeof(DateTimeOffset) && !(reader.Value is DateTimeOffset))
                    {
                        result = new DateTimeOffset((DateTime)reader.Value);
                    }
                    else
                    {
                        result = reader.Value;
                    }
                    break;
                case JsonToken.Integer:
                    string text = reader.Value.ToString();

                    if (string.IsNullOrEmpty(text) && isNullable)
                    {
                        result = null;
                    }
                    else
                    {
                        // For example, 1000 becomes 1970-01-01 00:00:01 UTC for either date
                        // target.
                        long millis = long.Parse(text);

                        if (targetType == typeof(DateTimeOffset))
                        {
                            result = UnixDateTimeHelpers.DateTimeOffsetFromUnixTimestampMillis(millis);
                        }
                        else if (targetType == typeof(DateTime))
                        {
                            result = UnixDateTimeHelpers.DateTimeFromUnixTimestampMillis(millis);
                        }
                        else
                        {
                            // For long and int targets the raw count is returned; narrowing to int
                            // throws OverflowException outside the Int32 range.
                            result = Convert.ChangeType(millis, targetType);
                        }
                    }
                    break;
                default:
                    throw new JsonSerializationException(string.Format("Unexpected token parsing date. Expected String, got {0}.", reader.TokenType));
            }

            return result;
        }

        public override bool CanConvert(Type objectType)
        {
            return _types.Any(t => t == objectType);
        }

        private static bool IsNullableType(Type t)
        {
            if (t == null)
            {
                throw new ArgumentNullException("t");
            }

            return t.IsGenericType && t.GetGenericTypeDefinition() == typeof(Nullable<>);
        }
    }
}

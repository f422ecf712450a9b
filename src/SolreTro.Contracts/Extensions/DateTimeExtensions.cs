/*
 * Converts a DateTime to whole seconds or milliseconds since 1970-01-01 UTC. The value is first
 * converted to UTC, and the cast to long truncates any fraction toward zero.
 */
using System;

namespace SolreTro.Contracts.Extensions
{
    public static class DateTimeExtensions
    {
        private static readonly DateTime UnixEpoch = new DateTime(1970, 1, 1, 0, 0, 0, DateTimeKind.Utc);

        public static long AsUnixTimestampSeconds(this DateTime value)
        {
            return (long)(value.ToUniversalTime() - UnixEpoch).TotalSeconds;
        }

        public static long AsUnixTimestampMillis(this DateTime value)
        {
            return (long)(value.ToUniversalTime() - UnixEpoch).TotalMilliseconds;
        }
    }
}

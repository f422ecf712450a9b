/*
 * Converts a DateTimeOffset to whole seconds or milliseconds since 1970-01-01 UTC. The UTC epoch
 * becomes a zero-offset DateTimeOffset, so the difference is taken between UTC instants and the
 * value's own offset does not change the result.
 */
using System;
// ReSharper disable StaticMemberInGenericType

namespace SolreTro.Contracts.Extensions
{
// ReSharper disable InconsistentNaming
    public static class DateTimeOffsetExtensions
    {
        private static readonly DateTime UnixEpoch = new DateTime(1970, 1, 1, 0, 0, 0, DateTimeKind.Utc);

        public static long AsUnixTimestampSeconds(this DateTimeOffset value)
        {
            return (long)(value.ToUniversalTime() - UnixEpoch).TotalSeconds;
        }

        public static long AsUnixTimestampMillis(this DateTimeOffset value)
        {
            return (long)(value.ToUniversalTime() - UnixEpoch).TotalMilliseconds;
        }
    }
}

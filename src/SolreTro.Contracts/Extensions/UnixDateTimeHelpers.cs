/*
 * Turns a millisecond count since 1970-01-01 UTC back into a UTC DateTime, or into a zero-offset
 * DateTimeOffset through the implicit conversion; 86400000, for example, gives 1970-01-02 00:00
 * UTC.
 */
using System;
// ReSharper disable StaticMemberInGenericType

namespace SolreTro.Contracts.Extensions
{
// ReSharper disable once InconsistentNaming
    public static class UnixDateTimeHelpers
    {
        private static readonly DateTime UnixEpoch = new DateTime(1970, 1, 1, 0, 0, 0, DateTimeKind.Utc);

        public static DateTime DateTimeFromUnixTimestampMillis(long millis)
        {
            return UnixEpoch.AddMilliseconds(millis);
        }

        public static DateTimeOffset DateTimeOffsetFromUnixTimestampMillis(long millis)
        {
            return UnixEpoch.AddMilliseconds(millis);
        }
    }
}

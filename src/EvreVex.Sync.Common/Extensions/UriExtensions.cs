/*
 * Removes one trailing slash from a Uri's original string and rebuilds the Uri, so
 * ".../FeatureServer/" becomes ".../FeatureServer" and "x//" keeps one slash; null returns null.
 */
using System;
using System.Collections.Generic;

namespace EvreVex.Sync.Common.Extensions
{
    public static class UriExtensions
    {
        public static Uri RemoveTrailingWhack(this Uri uri)
        {
            if (uri == null)
                return null;

            var stringUri = uri.OriginalString;
            if (!string.IsNullOrEmpty(stringUri) && stringUri.EndsWith("/"))
            {
                stringUri = stringUri.Remove(stringUri.Length - 1, 1);
            }
            return new Uri(stringUri);
        }
    }
}

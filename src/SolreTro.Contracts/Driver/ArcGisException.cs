using System;
using SolreTro.Contracts;

namespace SolreTro.Driver
{
    /// <summary>
    /// An error that ArcGIS answered with (<c>{"error": {"code": ..., "message": ...}}</c>).
    /// </summary>
    public class ArcGisException : Exception
    {
        /// <summary>
        /// With Code 400 and Message "Bad request", the message reads "ArcGIS error 400: Bad
        /// request".
        /// </summary>
        public ArcGisException(EsriError error)
            : base($"ArcGIS error {error.Code}: {error.Message}")
        {
            Error = error;
        }

        public EsriError Error { get; }
    }
}

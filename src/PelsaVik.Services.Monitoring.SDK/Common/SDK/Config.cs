using System;

namespace PelsaVik.Services.Common.SDK
{
    /// <summary>
    ///  Where a service client sends its requests and how long and how often it tries.
    /// </summary>
    public class Config
    {
        public string BaseUrl { get; set; }

        public TimeSpan? Timeout { get; set; }

        /// <summary>
        /// How many more times a request is sent after a server error or a failed connection.
        /// </summary>
        public int RetryCount { get; set; } = 3;

        /// <summary>
        /// The wait between tries. With the defaults, a failing request is sent up to four times.
        /// </summary>
        public TimeSpan RetryDelay { get; set; } = TimeSpan.FromSeconds(1);
    }
}

using System;

namespace EvreVex.Sync.Messages.Interfaces
{
    /// <summary>
    /// Attaches a polling timeout to the message. There is no way to announce the expiry
    /// so it will just need to be handled in the consumer.
    /// </summary>
    public interface ISupportsPollingExpiration
    {
        /// <summary>
        /// Gets or sets the polling expires on.
        /// </summary>
        /// <value>
        /// The polling expires on.
        /// </value>
        DateTimeOffset? PollingExpiresOnUtc { get; set; }

        /// <summary>
        /// Gets the polling time to live. Defined by the implementation class.
        /// </summary>
        /// <value>
        /// The polling time to live.
        /// </value>
        TimeSpan PollingTimeToLive { get; }
    }
}

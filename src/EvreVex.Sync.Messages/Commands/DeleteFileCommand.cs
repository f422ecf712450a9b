using System;
using Nimbus.MessageContracts;
using EvreVex.Sync.Messages.Events;
using EvreVex.Sync.Messages.Interfaces;
// ReSharper disable DoNotCallOverridableMethodsInConstructor

namespace EvreVex.Sync.Messages.Commands
{
    /// <summary>
    /// Command class that is sent to a Microsoft Service Bus queue that tells the server to clean up files.
    /// </summary>
    /// <seealso cref="IBusCommand" />
    /// <!--TYPE {"IsCommand":true,"Version":1,"Title":"DeleteFileCommand","Description":"Command that tells the server to cleanup files on the local network."} -->
    public class DeleteFileCommand : IBusCommand, IRequireAuthorization, ISupportsPollingExpiration
    {
        /// <summary>
        /// Required by IRequireAuthorization. This command carries no StorageId.
        /// </summary>
        public string Jwt { get; set; }

        /// <summary>
        /// This command does not implement ISupportsFailurePublication, so the polling expiry is
        /// the only limit attached to it.
        /// </summary>
        public DateTimeOffset? PollingExpiresOnUtc { get; set; }
        /// <summary>
        /// Fixed at 24 hours for every message, the same window AwaitReplicaCommand uses.
        /// </summary>
        public TimeSpan PollingTimeToLive => TimeSpan.FromHours(24);

        /// <summary>
        /// Gets or sets the file location. Can be a path to a local directory or Microsoft Azure Storage account.
        /// </summary>
        /// <value>
        /// The file location.
        /// </value>
        public string FileLocation { get; set; }
    }
}

using System;
using Nimbus.MessageContracts;
using EvreVex.Sync.Messages.Interfaces;
// ReSharper disable MemberCanBePrivate.Global

namespace EvreVex.Sync.Messages.Events
{
    /// <summary>
    /// Event that lets the geodatabase sync pipeline know that something went wrong in the replica sync process.
    /// </summary>
    /// <seealso cref="Nimbus.MessageContracts.IBusEvent" />
    /// <!--TYPE {"IsCommand":false,"Version":1,"Title":"ReplicaFailedEvent","Description":"Defines the message to let the geodatabase sync pipeline know that something went wrong in the replica sync process."} -->
    public class ReplicaFailedEvent : IBusEvent, IRequireAuthorization
    {

        /// <summary>
        /// Gets or sets the unique identifier to of the original replica request. We just need to let the client know
        /// that something went wrong and so delta can complete.
        /// </summary>
        /// <value>
        /// The storage unique identifier.
        /// </value>
        public Guid StorageId { get; set; }

        /// <summary>
        /// Gets or sets the error.
        /// </summary>
        /// <value>
        /// The error.
        /// </value>
        public string Error { get; set; }

        /// <summary>
        /// Copied from whichever message failed: AwaitReplicaCommand, CreateReplicaCommand,
        /// TransferReplicaCommand or ReplicaTransferredEvent. Error comes from ToDisplayableString,
        /// one "► " line per exception.
        /// </summary>
        public string Jwt { get; set; }
    }
}

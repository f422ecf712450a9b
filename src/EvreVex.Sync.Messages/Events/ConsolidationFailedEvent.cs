using System;
using Nimbus.MessageContracts;
using EvreVex.Sync.Messages.Interfaces;
// ReSharper disable MemberCanBePrivate.Global

namespace EvreVex.Sync.Messages.Events
{
    /// <summary>
    /// Event that announces that consolidation failed.
    /// </summary>
    /// <seealso cref="Nimbus.MessageContracts.IBusEvent" />
    /// <!--TYPE {"IsCommand":false,"Version":1,"Title":"ConsolidationFailedEvent","Description":"Defines the message to announce that consolidation failed."} -->
    public class ConsolidationFailedEvent : IBusEvent, IRequireAuthorization
    {
        /// <summary>
        /// Gets or sets the unique identifier remote replica that could not consolidate. This is the msg unique id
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
        /// Filled from ConsolidateReplicaCommand.CreateFailureEvent, which copies the command's Jwt
        /// so the failure goes out under the request's authorization. Error holds one "► " line per
        /// exception in the chain.
        /// </summary>
        public string Jwt { get; set; }
    }
}

using System;
using Nimbus.MessageContracts;
using EvreVex.Sync.Messages.Interfaces;
// ReSharper disable MemberCanBePrivate.Global

namespace EvreVex.Sync.Messages.Events
{
    /// <summary>
    /// Event that describes that a replica has been deleted.
    /// </summary>
    /// <seealso cref="Nimbus.MessageContracts.IBusEvent" />
    /// <!--TYPE {"IsCommand":false,"Version":1,"Title":"ReplicaDeletedEvent","Description":"Event that describes that a replica has been deleted."} -->
    public class ReplicaDeletedEvent : IBusEvent, IRequireAuthorization
    {
        /// <summary>
        /// Gets or sets the unique identifier of the replica that was deleted.
        /// </summary>
        /// <value>
        /// The replica storage unique identifier.
        /// </value>
        public Guid StorageId { get; set; }
        /// <summary>
        /// Required by IRequireAuthorization. StorageId and this token are all the event carries.
        /// </summary>
        public string Jwt { get; set; }
    }
}

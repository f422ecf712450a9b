using System;
using Nimbus.MessageContracts;
using SolreTro.Contracts.Replication;
using EvreVex.Sync.Messages.Interfaces;
// ReSharper disable MemberCanBePrivate.Global

namespace EvreVex.Sync.Messages.Events
{
    /// <summary>
    /// Event that describes that a delta has been created.
    /// </summary>
    /// <seealso cref="Nimbus.MessageContracts.IBusEvent" />
    /// <!--TYPE {"IsCommand":false,"Version":1,"Title":"DeltaCreatedEvent","Description":"Event that describes what to do when a delta is created."} -->
    public class DeltaCreatedEvent : IBusEvent, IRequireAuthorization
    {
        /// <summary>
        /// Gets or sets the unique identifier replica to create a delta from. This is the msg unique id
        /// </summary>
        /// <value>
        /// The storage unique identifier.
        /// </value>
        public Guid StorageId { get; set; }

        /// <summary>
        /// Gets or sets the name of the geodatabase.
        /// </summary>
        /// <value>
        /// The name of the geodatabase.
        /// </value>
        public string GeodatabaseName { get; set; }

        /// <summary>
        /// Gets or sets the file system path where the requested off-line geodatabase is. Use <see cref="ContentLocation"/> as it has a type
        /// of <see cref="System.Uri"/>
        /// </summary>
        /// <value>
        /// The file system path where the requested off-line geodatabase is.
        /// </value>
        public Uri ContentLocation { get; set; }

        /// <summary>
        /// Gets or sets the size of the bits bestowed.
        /// </summary>
        /// <value>
        /// The size of the byte stream.
        /// </value>
        public long Size { get; set; }

        /// <summary>
        /// This is the same SyncGenerationInfo type that CreateDeltaCommand and
        /// DeleteReplicaCommand carry as GenInfo, so the value can be handed between them without
        /// conversion.
        /// </summary>
        public SyncGenerationInfo GenInfo { get; set; }

        /// <summary>
        /// Required by IRequireAuthorization. Unlike DeltaTransferredEvent, this event does not
        /// implement ISupportsFailurePublication.
        /// </summary>
        public string Jwt { get; set; }

    }
}

using System;
using Nimbus.MessageContracts;
using EvreVex.Sync.Messages.Interfaces;
using EvreVex.Sync.Messages.Events;
using SolreTro.Contracts.Replication;
// ReSharper disable DoNotCallOverridableMethodsInConstructor
// ReSharper disable MemberCanBePrivate.Global

namespace EvreVex.Sync.Messages.Events
{
    /// <seealso cref="Nimbus.MessageContracts.IBusEvent" />
    /// <!--TYPE {"IsEvent":true,"Version":1,"Title":"ReplicaCreatedEvent","Description":"Defintion of the event that happens when a replica of a remote geodatabase has been created."} -->
    public class ReplicaCreatedEvent : IBusEvent, IRequireAuthorization
    {
        /// <summary>
        /// Gets or sets the unique identifier to get the blobstore getdirectory for.
        /// </summary>
        /// <value>
        /// The storage unique identifier.
        /// </value>
        public Guid StorageId { get; set; }

        /// <summary>
        /// Gets or sets the unique identifier of the original replica that the remote geodatabase gen data is part of
        /// </summary>
        /// <value>
        /// The storage unique identifier.
        /// </value>
        public Guid ReplicaId { get; set; }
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
        /// This is the SyncGenerationInfo type that CreateDeltaCommand and DeleteReplicaCommand
        /// take as GenInfo. ReplicaId above is a plain Guid, while DeleteReplicaCommand holds a
        /// nullable one.
        /// </summary>
        public SyncGenerationInfo GenInfo { get; set; }

        /// <summary>
        /// Required by IRequireAuthorization. Unlike ReplicaTransferredEvent, this event does not
        /// implement ISupportsFailurePublication, so no failure event can be built from it through
        /// that interface.
        /// </summary>
        public string Jwt { get; set; }
    }
}

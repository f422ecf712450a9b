using System;
using Nimbus.MessageContracts;
using EvreVex.Sync.Messages.Interfaces;
using EvreVex.Sync.Messages.Events;
// ReSharper disable DoNotCallOverridableMethodsInConstructor
// ReSharper disable MemberCanBePrivate.Global

namespace EvreVex.Sync.Messages.Events
{
    /// <seealso cref="Nimbus.MessageContracts.IBusEvent" />
    /// <!--TYPE {"IsEvent":true,"Version":1,"Title":"DeltaTransferedEvent","Description":"Defintion of the event that defines what to do when a delta netowrk transfer is complete."} -->
    public class DeltaTransferredEvent : IBusEvent, IRequireAuthorization, IBitsTransferSizeInfo, ISupportsFailurePublication
    {
        /// <summary>
        /// Gets or sets the unique identifier to get the blobstore getdirectory for.
        /// </summary>
        /// <value>
        /// The storage unique identifier.
        /// </value>
        public Guid StorageId { get; set; }

        /// <summary>
        /// Gets or sets the unique identifier of the original replica that hte geodatabase generation extract bits
        /// </summary>
        /// <value>
        /// The storage unique identifier.
        /// </value>
        public Guid ReplicaStorageId { get; set; }
        /// <summary>
        /// Gets or sets the name of the geodatabase.
        /// </summary>
        /// <value>
        /// The name of the geodatabase.
        /// </value>
        public string GeodatabaseName { get; set; }
        /// <summary>
        /// Gets or sets the location where the file portion is stored.
        /// </summary>
        /// <value>
        /// The storage path.
        /// </value>
        public Uri StoragePath { get; set; }

        /// <summary>
        /// Gets or sets the size of the bytes total.
        /// </summary>
        /// <value>
        /// The size of the bytes total.
        /// </value>
        public long BytesTotal { get; set; }

        /// <summary>
        /// Gets or sets the size of the bytes transferred.
        /// </summary>
        /// <value>
        /// The size of the bytes transferred.
        /// </value>
        public long BytesTransferred { get; set; }

        /// <summary>
        /// Required by IRequireAuthorization. BytesTotal and BytesTransferred satisfy
        /// IBitsTransferSizeInfo, so progress can be read through that interface without knowing
        /// the concrete event.
        /// </summary>
        public string Jwt { get; set; }
        /// <summary>
        /// This event can itself produce a failure. If handling it throws, the result is a
        /// DeltaFailedEvent keyed by StorageId, not by ReplicaStorageId.
        /// </summary>
        public IBusEvent CreateFailureEvent(Exception e)
        {
            // Byte counts, StoragePath and GeodatabaseName are not carried into the failure event.
            return new DeltaFailedEvent { StorageId = StorageId, Error = e.ToDisplayableString() , Jwt = Jwt};
        }
    }
}

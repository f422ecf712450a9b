using System;
using Nimbus.MessageContracts;
using EvreVex.Sync.Messages.Events;
using EvreVex.Sync.Messages.Interfaces;
// ReSharper disable DoNotCallOverridableMethodsInConstructor

namespace EvreVex.Sync.Messages.Commands
{
    /// <summary>
    /// Command that is sent from the jet setting client when it is ready to transfer a replica  to the service endpoint.
    /// </summary>
    /// <seealso cref="Nimbus.MessageContracts.IBusCommand" />
    /// <!--TYPE {"IsCommand":true,"Version":1,"Title":"TransferReplicaCommand","Description":"Command that tells the server to get ready for a zip file from a jetsetting off-line client."} -->
    public class TransferReplicaCommand : IBusCommand, IRequireAuthorization, ISupportsFailurePublication
    {
        /// <summary>
        /// Gets or sets the unique identifier.
        /// </summary>
        /// <value>
        /// The unique identifier.
        /// </value>
        public Guid StorageId { get; set; }

        /// <summary>
        /// Gets the feature service uri.
        /// </summary>
        /// <value>
        /// The feature service uri.
        /// </value>
        public Uri FeatureServiceUri { get; set; }

        /// <summary>
        /// Gets or sets the name of the geodatabase.
        /// </summary>
        /// <value>
        /// The name of the geodatabase.
        /// </value>
        public string GeodatabaseName { get; set; }

        /// <summary>
        /// Gets or sets the job result URL.
        /// </summary>
        /// <value>
        /// The job result URL.
        /// </value>
        public Uri JobResultUrl { get; set; }

        /// <summary>
        /// Gets or sets the authentication token for the remote FeatureService call.
        /// </summary>
        /// <value>
        /// The j WT.
        /// </value>
        public string Jwt { get; set; }

        /// <summary>
        /// Mirrors TransferDeltaCommand but reports through ReplicaFailedEvent, so replica-failure
        /// handlers receive it.
        /// </summary>
        public IBusEvent CreateFailureEvent(Exception e)
        {
            // The event keeps StorageId, the flattened error and the Jwt. GeodatabaseName and
            // JobResultUrl are not carried, so correlation relies on StorageId.
            return new ReplicaFailedEvent { StorageId = StorageId, Error = e.ToDisplayableString(), Jwt = Jwt };
        }
    }
}

using System;
using Nimbus.MessageContracts;
using SolreTro.Contracts.Replication;
using EvreVex.Sync.Messages.Events;
using EvreVex.Sync.Messages.Interfaces;
// ReSharper disable DoNotCallOverridableMethodsInConstructor

namespace EvreVex.Sync.Messages.Commands
{
    /// <summary>
    /// Command class that is sent to a Microsoft Service Bus queue that defines the properties used to describe 
    /// an ArcGIS sync replica  delta creation. The processing endpoint will be the ArcGIS FileMon.exe application.
    /// </summary>
    /// <seealso cref="IBusCommand" />
    /// <!--TYPE {"IsCommand":true,"Version":1,"Title":"CreateDeltaCommand","Description":"Command that tells the server about a new delta creation request."} -->
    public class CreateDeltaCommand : IBusCommand, IRequireAuthorization, ISupportsFailurePublication
    {
        /// <summary>
        /// Gets or sets the unique identifier.
        /// </summary>
        /// <value>
        /// The unique identifier.
        /// </value>
        public Guid StorageId { get; set; }

        /// <summary>
        /// Gets or sets the replica storage unique identifier.
        /// </summary>
        /// <value>
        /// The replica storage unique identifier.
        /// </value>
        public Guid ReplicaStorageId { get; set; }

        /// <summary>
        /// Gets the feature service uri.
        /// </summary>
        /// <value>
        /// The feature service uri.
        /// </value>
        public Uri FeatureServiceUri { get; set; }

        /// <summary>
        /// Gets or sets the replica identifier.
        /// </summary>
        /// <value>
        /// The replica identifier.
        /// </value>
        public Guid ReplicaId { get; set; }

        /// <summary>
        /// Gets or sets the name of the geodatabase to create a delta off of.
        /// </summary>
        /// <value>
        /// The name of the geodatabase.
        /// </value>
        public string GeodatabaseName { get; set; }

        /// <summary>
        /// Gets or sets the gen information.
        /// </summary>
        /// <value>
        /// The gen information.
        /// </value>
        public SyncGenerationInfo GenInfo { get; set; }

        /// <summary>
        /// Gets or sets the authentication token for the remote FeatureService call.
        /// </summary>
        /// <value>
        /// The j WT.
        /// </value>
        public string Jwt { get; set; }

        /// <summary>
        /// Unlike AwaitDeltaCommand, this command has no polling expiry; only its failure is
        /// published. The result is a DeltaFailedEvent, the same type AwaitDeltaCommand,
        /// TransferDeltaCommand and DeltaTransferredEvent produce, so subscribers see one failure
        /// type for every delta stage and match it by StorageId.
        /// </summary>
        public IBusEvent CreateFailureEvent(Exception e)
        {
            // Only StorageId, the error text and the Jwt go into the event. ReplicaStorageId,
            // ReplicaId and GenInfo are left out.
            return new DeltaFailedEvent() { StorageId = StorageId, Error = e.ToDisplayableString(), Jwt = Jwt };
        }
    }
}

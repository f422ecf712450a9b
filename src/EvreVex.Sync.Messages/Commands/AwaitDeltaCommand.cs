using System;
using Nimbus.MessageContracts;
using EvreVex.Sync.Messages.Events;
using EvreVex.Sync.Messages.Interfaces;
// ReSharper disable DoNotCallOverridableMethodsInConstructor
// ReSharper disable UnusedAutoPropertyAccessor.Global

namespace EvreVex.Sync.Messages.Commands
{
    /// <summary>
    /// Command class that is sent to a Microsoft Service Bus queue that defines the properties used to describe 
    /// an ArcGIS sync replica  delta creation. The processing endpoint will be the ArcGIS FileMon.exe application.
    /// </summary>
    /// <seealso cref="IBusCommand" />
    /// <!--TYPE {"IsCommand":true,"Version":3,"Title":"AwaitDeltaCommand","Description":"Command that tells the server about a new delta creation request."} -->
    public class AwaitDeltaCommand : IBusCommand, IRequireAuthorization, ISupportsPollingExpiration, ISupportsFailurePublication
    {
        /// <summary>
        /// Gets or sets the unique identifier for the delta request.
        /// </summary>
        /// <value>
        /// The storage unique identifier.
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

        public Uri JobStatusUri { get; set; }

        /// <summary>
        /// Gets or sets the authentication token for the remote FeatureService call.
        /// </summary>
        /// <value>
        /// The j WT.
        /// </value>
        public string Jwt { get; set; }


        /// <summary>
        /// Null until something assigns it. Nothing in this class sets it, so any expiry check
        /// happens in the consumer, as the interface notes.
        /// </summary>
        public DateTimeOffset? PollingExpiresOnUtc { get; set; }
        /// <summary>
        /// Delta polling gets 12 hours, half the 24 hours AwaitReplicaCommand and DeleteFileCommand
        /// use. It is a constant getter with no setter, so every message has the same window.
        /// </summary>
        public TimeSpan PollingTimeToLive => TimeSpan.FromHours(12);

        public IBusEvent CreateFailureEvent(Exception e)
        {
            // Reported as DeltaFailedEvent keyed by StorageId, not ReplicaStorageId. The Jwt is
            // passed on so the failure event still satisfies IRequireAuthorization.
            return new DeltaFailedEvent() { StorageId = StorageId, Error = e.ToDisplayableString(), Jwt = Jwt};
        }
    }
}

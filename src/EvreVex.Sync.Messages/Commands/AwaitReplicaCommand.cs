using System;
using Nimbus.MessageContracts;
using EvreVex.Sync.Messages.Events;
using EvreVex.Sync.Messages.Interfaces;
// ReSharper disable DoNotCallOverridableMethodsInConstructor

namespace EvreVex.Sync.Messages.Commands
{
    /// <seealso cref="Nimbus.MessageContracts.IBusCommand" />
    /// <!--TYPE {"IsCommand":true,"Version":3,"Title":"AwaitReplicaCommand","Description":"Command that tells the server about a new replica request that needs to be checked on until it is
    /// ready."} -->
    public class AwaitReplicaCommand : IBusCommand, IRequireAuthorization,ISupportsPollingExpiration, ISupportsFailurePublication
    {
        /// <summary>
        /// Gets or sets the client request unique identifier.
        /// </summary>
        /// <value>
        /// The unique identifier.
        /// </value>
        public Guid StorageId { get; set; }

        /// <summary>
        /// Gets the uri.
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
        /// Null until assigned. Nothing here sets it, so expiry is left to the consumer.
        /// </summary>
        public DateTimeOffset? PollingExpiresOnUtc { get; set; }
        /// <summary>
        /// Replica polling gets 24 hours, twice the 12 hours AwaitDeltaCommand allows. It is a
        /// constant getter, so every message has the same window.
        /// </summary>
        public TimeSpan PollingTimeToLive => TimeSpan.FromHours(24);
        
        public IBusEvent CreateFailureEvent(Exception e)
        {
            // This is the same failure type CreateReplicaCommand and TransferReplicaCommand
            // produce, so one ReplicaFailedEvent handler covers every replica stage.
            return new ReplicaFailedEvent { StorageId = StorageId, Error = e.ToDisplayableString() , Jwt = Jwt};
        }
    }
}

using System;
using Nimbus.MessageContracts;
using SolreTro.Contracts.Replication;
using EvreVex.Sync.Messages.Interfaces;
// ReSharper disable DoNotCallOverridableMethodsInConstructor

namespace EvreVex.Sync.Messages.Commands
{
    /// <summary>
    /// Command class that is sent to a Microsoft Service Bus queue that defines the properties used to describe 
    /// the deletion of an ArcGIS sync replica.
    /// </summary>
    /// <seealso cref="IBusCommand" />
    /// <!--TYPE {"IsCommand":true,"Version":1,"Title":"DeleteReplicaCommand","Description":"Command that tells the server to delete the underlying sync replica."} -->
    public class DeleteReplicaCommand : IBusCommand, IRequireAuthorization
    {
        /// <summary>
        /// Gets or sets the request unique identifier.
        /// </summary>
        /// <value>
        /// The unique request identifier.
        /// </value>
        public Guid StorageId { get; set; }

        /// <summary>
        /// Gets or sets the unique identifier.
        /// </summary>
        /// <value>
        /// The unique identifier of the replica to destroy.
        /// </value>
        public Guid? ReplicaId { get; set; }

        /// <summary>
        /// Gets or sets the gen information.
        /// </summary>
        /// <value>
        /// The gen information.
        /// </value>
        public SyncGenerationInfo GenInfo { get; set; }

        /// <summary>
        /// Gets the feature service uri.
        /// </summary>
        /// <value>
        /// The feature service uri.
        /// </value>
        public Uri FeatureServiceUri { get; set; }

        /// <summary>
        /// Gets or sets the authentication token for the remote FeatureService call.
        /// </summary>
        /// <value>
        /// The j WT.
        /// </value>
        public string Jwt { get; set; }
    }
}

using System;
using System.Collections.Generic;
using Nimbus.MessageContracts;
using EvreVex.Sync.Messages.Events;
using EvreVex.Sync.Messages.Interfaces;
// ReSharper disable DoNotCallOverridableMethodsInConstructor

namespace EvreVex.Sync.Messages.Commands
{
    /// <seealso cref="Nimbus.MessageContracts.IBusCommand" />
    /// <!--TYPE {"IsCommand":true,"Version":1,"Title":"CreateReplicaCommand","Description":"Command that tells the server about a new replica request."} -->
    public class CreateReplicaCommand : IBusCommand, IRequireAuthorization, ISupportsFailurePublication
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
        /// Gets or sets the boundary.
        /// </summary>
        /// <value>
        /// The boundary.
        /// </value>
        public string GeometryJson { get; set; }

        /// <summary>
        /// Gets or sets the authentication token for the remote FeatureService call.
        /// </summary>
        /// <value>
        /// The j WT.
        /// </value>
        public string Jwt { get; set; }

        /// <summary>
        /// A HashSet, so repeated ints collapse to one entry and no order is kept.
        /// </summary>
        public HashSet<int> IncludeAllRecords { get; set; }

        /// <summary>
        /// Produces a ReplicaFailedEvent keyed by StorageId, carrying the flattened exception text
        /// and the same Jwt. GeometryJson and IncludeAllRecords are not part of the failure.
        /// </summary>
        public IBusEvent CreateFailureEvent(Exception e)
        {
            return new ReplicaFailedEvent { StorageId = StorageId, Error = e.ToDisplayableString() , Jwt = Jwt};
        }
    }
}

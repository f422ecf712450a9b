using System;
using System.Collections.Generic;
using Nimbus.MessageContracts;
using EvreVex.Sync.Messages.Events;
using EvreVex.Sync.Messages.Interfaces;
// ReSharper disable DoNotCallOverridableMethodsInConstructor

namespace EvreVex.Sync.Messages.Commands
{
    /// <summary>
    /// Command that describes the payload necessary to consolidate unmgsd client edits to the SDE master with all the deltas
    /// that are happening from other clients in the wild.
    /// </summary>
    /// <seealso cref="Nimbus.MessageContracts.IBusCommand" />
    /// <!--TYPE {"IsCommand":true,"Version":1,"Title":"ConsolidateReplicaCommand","Description":"Command that tells the server that a replica autopublish request needs to be consolidated."} -->
    public class ConsolidateReplicaCommand : IBusCommand, IRequireAuthorization, ISupportsFailurePublication
    {
        /// <summary>
        /// Gets or sets the request unique identifier.
        /// </summary>
        /// <value>
        /// The unique request identifier.
        /// </value>
        public Guid StorageId { get; set; }

        /// <summary>
        /// Gets or sets the delta gen identifier.
        /// Delta gen id can be zero to indicate consolidation coming straight from data on the server. Originally
        /// it was used to make sure we had the right delta gen id so we wouldn't be in a rut with negative approval
        /// timeout gen ids. That proved to not be the case. So this can be just null.
        /// </summary>
        /// <value>
        /// The delta gen identifier.
        /// </value>
        public long GenerationId { get; set; }

        /// <summary>
        /// Gets or sets the content location.
        /// </summary>
        /// <value>
        /// The content location.
        /// </value>
        public Uri ContentLocation { get; set; }

        /// <summary>
        /// Gets or sets the authentication token for the server call to merge data back in.
        /// </summary>
        /// <value>
        /// The j WT.
        /// </value>
        public string Jwt { get; set; }

        /// <summary>
        /// Kept as a List, so order and repeated generation ids stay as given. Nothing here sorts
        /// the ids or removes duplicates.
        /// </summary>
        public List<long> DeltaGenIdList { get; set; }

        /// <summary>
        /// Failure is reported as ConsolidationFailedEvent rather than DeltaFailedEvent or
        /// ReplicaFailedEvent, keyed by this request's StorageId. GenerationId, ContentLocation and
        /// DeltaGenIdList do not go into the failure.
        /// </summary>
        public IBusEvent CreateFailureEvent(Exception e)
        {
            // The Jwt is copied so the failure event carries the token IRequireAuthorization
            // expects.
            return new ConsolidationFailedEvent() { StorageId = StorageId, Error = e.ToDisplayableString(), Jwt = Jwt };
        }
    }
}

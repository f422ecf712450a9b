using System;
using Nimbus.MessageContracts;
using SolreTro.Contracts.Replication;
using EvreVex.Sync.Messages.Interfaces;
// ReSharper disable MemberCanBePrivate.Global

namespace EvreVex.Sync.Messages.Events
{
    /// <summary>
    /// Event that describes that consolidation of a file geodatabase is complete.
    /// </summary>
    /// <seealso cref="Nimbus.MessageContracts.IBusEvent" />
    /// <!--TYPE {"IsCommand":false,"Version":1,"Title":"ConsolidationCompletedEvent","Description":"Event that describes that consolidation of a file geodatabase is complete."} -->
    public class ConsolidationCompletedEvent : IBusEvent, IRequireAuthorization
    {
        /// <summary>
        /// Gets or sets the unique identifier replica to consolidate. This is the msg unique id
        /// </summary>
        /// <value>
        /// The storage unique identifier.
        /// </value>
        public Guid StorageId { get; set; }

        /// <summary>
        /// Named GenerationInfo here but GenInfo in DeltaCreatedEvent and ReplicaCreatedEvent. Code
        /// that maps these by property name has to use each spelling.
        /// </summary>
        public SyncGenerationInfo GenerationInfo { get; set; }

        public Uri ContentLocation { get; set; }
        //size of consolidated file size
        public long ReplicaSize { get; set; }

        /// <summary>
        /// Required by IRequireAuthorization, so the completion is passed on under the same token.
        /// </summary>
        public string Jwt { get; set; }
    }
}

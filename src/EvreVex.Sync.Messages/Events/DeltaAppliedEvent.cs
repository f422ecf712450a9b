using System;
using Nimbus.MessageContracts;
using SolreTro.Contracts.Replication;
using EvreVex.Sync.Messages.Interfaces;
// ReSharper disable MemberCanBePrivate.Global

namespace EvreVex.Sync.Messages.Events
{
    /// <summary>
    /// Event that describes that a delta has been applied successfully.
    /// </summary>
    /// <seealso cref="Nimbus.MessageContracts.IBusEvent" />
    /// <!--TYPE {"IsCommand":false,"Version":1,"Title":"DeltaAppliedEvent","Description":"Event that describes a event that defines that a delta has been applied successfully."} -->
    public class DeltaAppliedEvent : IBusEvent, IRequireAuthorization
    {
        /// <summary>
        /// This is the only member, required by IRequireAuthorization. Nothing else about the
        /// applied delta travels with this event.
        /// </summary>
        public string Jwt { get; set; }
    }
}

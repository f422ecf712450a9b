using System;
using Nimbus.MessageContracts;
using EvreVex.Sync.Messages.Interfaces;
// ReSharper disable MemberCanBePrivate.Global

namespace EvreVex.Sync.Messages.Events
{
    /// <summary>
    /// Event that describes a "empty" generation delta because there were no differences between the server and client generations.
    /// </summary>
    /// <seealso cref="Nimbus.MessageContracts.IBusEvent" />
    /// <!--TYPE {"IsCommand":false,"Version":1,"Title":"EmptyDeltaEvent","Description":"Event that describes what to do if a delta is empty."} -->
    public class EmptyDeltaEvent : IBusEvent, IRequireAuthorization
    {
        /// <summary>
        /// Gets or sets the unique identifier to get the blobstore getdirectory for.
        /// </summary>
        /// <value>
        /// The storage unique identifier.
        /// </value>
        public Guid StorageId { get; set; }

        /// <summary>
        /// Gets or sets the name of the geodatabase.
        /// </summary>
        /// <value>
        /// The name of the geodatabase.
        /// </value>
        public string GeodatabaseName { get; set; }

        /// <summary>
        /// Gets or sets the authentication token for secure access to the underlying FeatureService.
        /// </summary>
        /// <value>
        /// The j WT.
        /// </value>
        public string Jwt { get; set; }
    }
}

/*
 * Wraps UnregisterReplicaOptions so that FeatureServiceClient.UnregisterReplicaAsync can send an
 * unregisterReplica request with the options' parameters.
 */
using System;
using System.Collections.Generic;
using SolreTro.Contracts.Replication;

namespace SolreTro.Driver.FeatureService
{
    /// <summary>
    /// An unregisterReplica request, built on <see cref="UnregisterReplicaOptions"/>.
    /// </summary>
    public class UnregisterReplicaRequest : Request
    {
        private readonly UnregisterReplicaOptions _options = new UnregisterReplicaOptions();

        public void ReplicaId(Guid? replicaId)
        {
            // A null id is passed on as Guid.Empty, not null.
            _options.ReplicaId = replicaId.GetValueOrDefault();
        }

        internal override IEnumerable<KeyValuePair<string, string>> GetParameters()
        {
            return _options.GetRequestParameters();
        }
    }
}

/*
 * Checks how resources serialize and validate. The service status id is its three names
 * lower-cased and joined by '|'. The replica resource writes its availability as the enum member
 * value and leaves out an error that is null. Create-replica parameters report each member that
 * fails validation.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel.DataAnnotations;
using EvreVex.Sync.Contracts.Parameters;
using EvreVex.Sync.Contracts.Resources;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using PelsaVik.Services.Monitoring.Contracts.Resources;
using Xunit;

namespace EvreVex.Sync.Tests.Resources
{
    public class ResourceTests
    {
        [Fact]
        public void ServiceStatus_id_joins_service_server_and_tenant_in_lower_case()
        {
            var status = new ServiceStatusResource { ServiceName = "EvreVex.Sync.IntegrationService", ServerName = "HOST1", TenantId = "EvreVex", Version = new Version(1, 2, 3, 4) };

            var json = JObject.Parse(JsonConvert.SerializeObject(status));

            // For example, "HOST1" becomes "host1".
            Assert.Equal("evrevex.sync.integrationservice|host1|evrevex", status.LinkId);
            // The serialized "id" matches the Id property.
            Assert.Equal(status.Id, (string)json["id"]);
            Assert.Equal("1.2.3.4", (string)json["version"]);
        }

        [Fact]
        public void Replica_resource_is_written_with_its_availability_as_its_enum_member_value_and_without_an_error_when_none()
        {
            var replica = new ReplicaResource { StorageId = Guid.NewGuid(), Availability = AvailabilityState.Created };

            var json = JObject.Parse(JsonConvert.SerializeObject(replica));

            // AvailabilityState.Created is written as "created".
            Assert.Equal("created", (string)json["availability"]);
            // LinkId is the storage id in "D" form: hyphenated, with no braces.
            Assert.Equal(replica.StorageId.ToString("D"), replica.LinkId);
            // The key is left out entirely, not written as null.
            Assert.False(json.ContainsKey("error"));
        }

        [Fact]
        public void CreateReplicaParameters_need_a_feature_service_a_geometry_and_a_description()
        {
            var parameters = new CreateReplicaParameters
            {
                FeatureServiceUri = new Uri("https://host/arcgis/rest/services/Electric/MapServer"),
                Geometry = new JObject(),
                IncludeAllRecords = new HashSet<int> { 1 }
            };
            var results = new List<ValidationResult>();

            // Passing true validates every attribute, not only Required ones.
            Assert.False(Validator.TryValidateObject(parameters, new ValidationContext(parameters), results, true));
            // The feature service URI fails even though it is set, as does the empty Geometry;
            // Description is unset.
            Assert.Equal(new[] { "FeatureServiceUri", "Geometry", "Description" }, results.ConvertAll(r => string.Join(",", r.MemberNames)));
        }
    }
}

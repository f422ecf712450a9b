/*
 * Checks that the SolreTro and EvreVex versions of the FeatureServiceUri and NonEmptyJsonObject
 * validation attributes give the same verdicts. An unset value passes, so only a value that is
 * present gets judged.
 */
using System;
using Newtonsoft.Json.Linq;
using Xunit;

namespace EvreVex.Sync.Tests.Contracts
{
    public class ValidationAttributeTests
    {
        /// <summary>
        /// The path must end in FeatureServer, in any letter case and with or without a trailing
        /// slash, under http or https; a MapServer path and an ftp scheme fail.
        /// </summary>
        [Theory]
        [InlineData("https://host/arcgis/rest/services/Electric/FeatureServer", true)]
        [InlineData("http://host/arcgis/rest/services/Electric/featureserver/", true)]
        [InlineData("https://host/arcgis/rest/services/Electric/MapServer", false)]
        [InlineData("ftp://host/arcgis/rest/services/Electric/FeatureServer", false)]
        [InlineData("", true)]
        [InlineData(null, true)]
        public void FeatureServiceUri_accepts_only_an_http_feature_service_when_set(string uri, bool valid)
        {
            Assert.Equal(valid, new SolreTro.Contracts.Validation.FeatureServiceUriAttribute().IsValid(uri));
            // The EvreVex attribute is given a Uri built from each case rather than the string
            // itself; null stays null.
            Assert.Equal(valid, new EvreVex.Sync.Contracts.Validation.FeatureServiceUriAttribute().IsValid(uri == null ? null : (object)new Uri(uri, UriKind.RelativeOrAbsolute)));
        }

        /// <summary>
        /// Only an object with at least one member passes: {} and text that is not JSON both fail,
        /// while null passes as unset.
        /// </summary>
        [Theory]
        [InlineData("{\"x\":1}", true)]
        [InlineData("{}", false)]
        [InlineData("not json", false)]
        [InlineData(null, true)]
        public void NonEmptyJsonObject_accepts_an_object_with_members_when_set(string json, bool valid)
        {
            Assert.Equal(valid, new SolreTro.Contracts.Validation.NonEmptyJsonObjectAttribute().IsValid(json));
            Assert.Equal(valid, new EvreVex.Sync.Contracts.Validation.NonEmptyJsonObjectAttribute().IsValid(json));
        }

        [Fact]
        public void NonEmptyJsonObject_takes_a_parsed_object_and_names_the_field_in_its_message()
        {
            var attribute = new EvreVex.Sync.Contracts.Validation.NonEmptyJsonObjectAttribute();

            // The EvreVex attribute also takes an already parsed JObject, judged the same way, and
            // its error message names the field it is given.
            Assert.True(attribute.IsValid(new JObject(new JProperty("x", 1))));
            Assert.False(attribute.IsValid(new JObject()));
            Assert.Equal("The geometry field must be a non-empty JSON object.", attribute.FormatErrorMessage("geometry"));
        }
    }
}

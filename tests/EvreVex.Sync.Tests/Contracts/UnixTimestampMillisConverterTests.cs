using System;
using Newtonsoft.Json;
using SolreTro.Contracts.Converters;
using Xunit;

namespace EvreVex.Sync.Tests.Contracts
{
    public class UnixTimestampMillisConverterTests
    {
        private class Dated
        {
            [JsonConverter(typeof(UnixTimestampMillisConverter))]
            public DateTimeOffset On { get; set; }

            [JsonConverter(typeof(UnixTimestampMillisConverter))]
            public DateTime? Maybe { get; set; }
        }

        [Fact]
        public void Dates_go_out_and_come_back_as_unix_milliseconds()
        {
            var on = new DateTimeOffset(2020, 1, 2, 3, 4, 5, 678, TimeSpan.Zero);

            var json = JsonConvert.SerializeObject(new Dated { On = on });
            var back = JsonConvert.DeserializeObject<Dated>("{\"On\":1577934245678,\"Maybe\":1577934245678}");

            Assert.Contains("\"On\":1577934245678", json);
            Assert.Equal(on, back.On);
            Assert.Equal(on.UtcDateTime, back.Maybe);
        }

        [Fact]
        public void Null_reads_only_into_a_nullable_date()
        {
            Assert.Null(JsonConvert.DeserializeObject<Dated>("{\"Maybe\":null}").Maybe);
            Assert.Throws<JsonSerializationException>(() => JsonConvert.DeserializeObject<Dated>("{\"On\":null}"));
        }

        [Fact]
        public void A_string_or_a_non_date_value_is_refused()
        {
            Assert.Throws<JsonSerializationException>(() => JsonConvert.DeserializeObject<Dated>("{\"On\":\"yesterday\"}"));
            Assert.Throws<JsonSerializationException>(() => new UnixTimestampMillisConverter().WriteJson(new JsonTextWriter(new System.IO.StringWriter()), 5L, new JsonSerializer()));
        }
    }
}

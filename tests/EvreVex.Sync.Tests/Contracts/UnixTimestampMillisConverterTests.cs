/*
 * Checks UnixTimestampMillisConverter on the four property types it is put on. DateTimeOffset and
 * nullable DateTime are written and read as milliseconds since 1970-01-01 UTC, while long and int
 * pass through unchanged. Null is accepted only for the nullable date, and strings are refused on
 * both read and write.
 */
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

            [JsonConverter(typeof(UnixTimestampMillisConverter))]
            public long Millis { get; set; }

            [JsonConverter(typeof(UnixTimestampMillisConverter))]
            public int Seconds { get; set; }
        }

        [Fact]
        public void Dates_go_out_and_come_back_as_unix_milliseconds()
        {
            // Worked value: 2020-01-01 UTC is 1577836800 s; adding 86400 + 10800 + 245 s gives
            // 1577934245 s, and times 1000 plus 678 ms gives 1577934245678.
            var on = new DateTimeOffset(2020, 1, 2, 3, 4, 5, 678, TimeSpan.Zero);

            var json = JsonConvert.SerializeObject(new Dated { On = on });
            var back = JsonConvert.DeserializeObject<Dated>("{\"On\":1577934245678,\"Maybe\":1577934245678}");

            Assert.Contains("\"On\":1577934245678", json);
            Assert.Equal(on, back.On);
            // The nullable DateTime reads back as the UTC clock time; DateTime equality compares
            // ticks only, so its Kind is not checked here.
            Assert.Equal(on.UtcDateTime, back.Maybe);
        }

        [Fact]
        public void Long_and_int_values_go_out_and_come_back_as_they_are()
        {
            // Numbers are not scaled: a long of milliseconds and an int of seconds both keep their
            // values and are not treated as dates.
            var json = JsonConvert.SerializeObject(new Dated { Millis = 1577934245678, Seconds = 1577934245 });
            var back = JsonConvert.DeserializeObject<Dated>(json);

            Assert.Contains("\"Millis\":1577934245678", json);
            Assert.Equal(1577934245678, back.Millis);
            Assert.Equal(1577934245, back.Seconds);
        }

        [Fact]
        public void Null_reads_only_into_a_nullable_date()
        {
            Assert.Null(JsonConvert.DeserializeObject<Dated>("{\"Maybe\":null}").Maybe);
            // DateTimeOffset is a value type, so a null for On cannot be stored and is refused as
            // a serialization error.
            Assert.Throws<JsonSerializationException>(() => JsonConvert.DeserializeObject<Dated>("{\"On\":null}"));
        }

        [Fact]
        public void A_string_or_a_non_date_value_is_refused()
        {
            Assert.Throws<JsonSerializationException>(() => JsonConvert.DeserializeObject<Dated>("{\"On\":\"yesterday\"}"));
            // WriteJson is called directly because no property of Dated holds a string; writing a
            // string value is refused as well.
            Assert.Throws<JsonSerializationException>(() => new UnixTimestampMillisConverter().WriteJson(new JsonTextWriter(new System.IO.StringWriter()), "yesterday", new JsonSerializer()));
        }
    }
}

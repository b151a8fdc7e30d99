/*
 * Reads dates from JSON either as hyphenated text, which goes to DateTime.Parse, or as compact
 * yyyyMMdd digits. Dates are always written back in the compact form.
 */
using System;

using Newtonsoft.Json;

namespace Solvinex.Insurance.Pharmacy.Models.JsonConverters
{
    internal class DateTimeJsonConverter : JsonConverter<DateTime>
    {
        public override DateTime ReadJson(JsonReader reader, Type objectType, DateTime existingValue, bool hasExistingValue, JsonSerializer serializer)
        {
            var obj = (string)reader.Value;
            if (obj.Contains("-"))
            {
                return DateTime.Parse(obj);
            }
            else
            {
                // Without a hyphen the text is cut by position: "20240105" gives year 2024, month
                // 01 and day 05. The day takes everything from index 6 to the end.
                var year = obj.Substring(0, 4);
                var month = obj.Substring(4, 2);
                var day = obj.Substring(6);
                return new DateTime(
                    int.Parse(year),
                    int.Parse(month),
                    int.Parse(day));
            }
        }

        public override void WriteJson(JsonWriter writer, DateTime value, JsonSerializer serializer)
        {
            writer.WriteValue(value.ToString("yyyyMMdd"));
        }
    }
}

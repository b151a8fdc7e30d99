/*
 * Strips every hyphen from string values on both read and write, so "123-45-67890" is stored and
 * sent as "1234567890". CanConvert limits the converter to string members.
 */
using System;

using Solvinex.Insurance.Pharmacy.Models.Utilities;

using Newtonsoft.Json;

namespace Solvinex.Insurance.Pharmacy.Models.JsonConverters
{
    internal class StringNormalizationJsonConverter : JsonConverter
    {
        public override bool CanConvert(Type objectType)
        {
            return objectType == typeof(string);
        }

        public override object ReadJson(JsonReader reader, Type objectType, object existingValue, JsonSerializer serializer)
        {
            // The reader is already on the value; its text is taken without moving on.
            return reader.Value?.ToString().RemoveHyphen();
        }

        public override void WriteJson(JsonWriter writer, object value, JsonSerializer serializer)
        {
            var val = value as string;
            // A null value stays null, because RemoveHyphen uses the null-conditional operator.
            writer.WriteValue(val.RemoveHyphen());
        }
    }
}

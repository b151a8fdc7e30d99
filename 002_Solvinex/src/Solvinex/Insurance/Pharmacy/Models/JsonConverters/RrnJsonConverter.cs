/*
 * Converts resident registration numbers between JSON text and Rrn. Blank text or "N" in any case
 * reads as null, and writing emits both parts joined without a hyphen.
 */
using System;

using Newtonsoft.Json;

using Solvinex.Insurance.Pharmacy.Models.Primitives;
using Solvinex.Insurance.Pharmacy.Models.Utilities;

namespace Solvinex.Insurance.Pharmacy.Models.JsonConverters
{
    internal class RrnJsonConverter : JsonConverter<Rrn>
    {
        public override Rrn ReadJson(JsonReader reader, Type objectType, Rrn existingValue, bool hasExistingValue, JsonSerializer serializer)
        {
            var obj = (string)reader.Value;

            if (CommonUtility.IsNullOrWhitespace(obj))
            {
                return null;
            }

            if (obj.ToUpper() == "N")
            {
                return null;
            }

            // Rrn throws ArgumentException unless the trimmed text is 13 characters, or 14 with a
            // separator at index 6, and both parts parse as numbers.
            return new Rrn(obj);
        }

        public override void WriteJson(JsonWriter writer, Rrn value, JsonSerializer serializer)
        {
            writer.WriteValue(value.ToString());
        }
    }
}

/*
 * Converts an insurer between JSON and Insurer by its code alone. Reading builds an Insurer from
 * the code with the other two constructor arguments null, or returns null for blank text. Writing
 * emits only value.Code.
 */
using System;

using Newtonsoft.Json;

using Solvinex.Insurance.Pharmacy.Models.Utilities;

using PharmacyTerm;

namespace Solvinex.Insurance.Pharmacy.Models.JsonConverters
{
    internal class InsurerJsonConverter : JsonConverter<Insurer>
    {
        public override Insurer ReadJson(JsonReader reader, Type objectType, Insurer existingValue, bool hasExistingValue, JsonSerializer serializer)
        {
            var obj = (string)reader.Value;

            if (CommonUtility.IsNullOrWhitespace(obj))
            {
                return null;
            }

            return new Insurer(obj, null, null);
        }

        public override void WriteJson(JsonWriter writer, Insurer value, JsonSerializer serializer)
        {
            writer.WriteValue(value.Code);
        }
    }
}

/*
 * Maps a JSON string to a Contact and back. Blank text and the marker "N" read as no contact, and
 * writing emits the text exactly as it was first given, not its digits-only form.
 */
using System;

using Newtonsoft.Json;

using Solvinex.Insurance.Pharmacy.Models.Primitives;
using Solvinex.Insurance.Pharmacy.Models.Utilities;

namespace Solvinex.Insurance.Pharmacy.Models.JsonConverters
{
    internal class ContactJsonConverter : JsonConverter<Contact>
    {
        public override Contact ReadJson(JsonReader reader, Type objectType, Contact existingValue, bool hasExistingValue, JsonSerializer serializer)
        {
            var obj = (string)reader.Value;

            if (CommonUtility.IsNullOrWhitespace(obj))
            {
                return null;
            }

            // ToUpper makes this check case-insensitive, so a lowercase "n" also reads as null.
            if (obj.ToUpper() == "N")
            {
                return null;
            }

            return new Contact(obj);
        }

        public override void WriteJson(JsonWriter writer, Contact value, JsonSerializer serializer)
        {
            writer.WriteValue(value.GetOrigin());
        }
    }
}

/*
 * Reads a JSON number or numeric text as a whole-number string, and writes strings back unchanged.
 */
using System;

using Newtonsoft.Json;

using Solvinex.Insurance.Pharmacy.Models.Utilities;

namespace Solvinex.Insurance.Pharmacy.Models.JsonConverters
{
    internal class NumericalStringJsonConverter : JsonConverter<string>
    {
        public override string ReadJson(JsonReader reader, Type objectType, string existingValue, bool hasExistingValue, JsonSerializer serializer)
        {
            try
            {
                var obj = reader.Value?.ToString();
                // The value is floored before the int cast, so 36.9 becomes "36" and -0.5 becomes
                // "-1". Null or non-numeric text lands in the catch, is logged, and yields null.
                var result = (int)Math.Floor(double.Parse(obj));
                return result.ToString();
            }
            catch (Exception ex)
            {
                Log.Write(ex);
                return null;
            }
        }

        public override void WriteJson(JsonWriter writer, string value, JsonSerializer serializer)
        {
            writer.WriteValue(value);
        }
    }
}

/*
 * Lets Newtonsoft.Json read a JSON null into an int property as 0 instead of failing, and writes
 * ints unchanged.
 */
using System;
using Newtonsoft.Json;

namespace Licencas.Cliente.Api.Conversao
{
    public class NullToZeroConverter : JsonConverter<int>
    {
        public override int ReadJson(JsonReader reader, Type objectType, int existingValue, bool hasExistingValue, JsonSerializer serializer)
        {
            if (reader.TokenType == JsonToken.Null)
            {
                return 0;
            }

            // Non-null tokens go through Convert.ToInt32, so a numeric string such as "5" also
            // becomes 5, while non-numeric text throws.
            return Convert.ToInt32(reader.Value);
        }

        public override void WriteJson(JsonWriter writer, int value, JsonSerializer serializer)
        {
            writer.WriteValue(value);
        }
    }
}

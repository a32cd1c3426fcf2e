using eFacturaManager.Common.Utilities;
using Newtonsoft.Json;

namespace eFacturaManager.Common.Converters
{
    /// <summary>
    /// Writes a string property encrypted with the given key and reads it back decrypted.
    /// </summary>
    public class EncryptingJsonConverter : JsonConverter
    {
        private readonly string _key;

        public EncryptingJsonConverter(string key)
        {
            _key = key;
        }

        public override bool CanConvert(Type objectType)
        {
            return objectType == typeof(string);
        }

        public override void WriteJson(JsonWriter writer, object value, JsonSerializer serializer)
        {
            // A null property stays null in the JSON. Any other string is written encrypted with
            // the key given to the constructor.
            writer.WriteValue(value == null ? null : EncryptionHelper.EncryptString(_key, (string)value));
        }

        public override object ReadJson(JsonReader reader, Type objectType, object existingValue, JsonSerializer serializer)
        {
            var value = reader.Value as string;
            // Only a JSON string token is decrypted. A null or a token of another kind reads back
            // as null.
            return value == null ? null : EncryptionHelper.DecryptString(_key, value);
        }
    }
}

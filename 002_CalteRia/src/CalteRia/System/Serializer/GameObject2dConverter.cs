/*
 * Writes GameObject2d objects, including subclasses, as JSON objects holding a "$type" name
 * followed by the properties GetProperties returns for ParisObject.SerializingScope. CanRead is
 * false, so reading is left to Json.NET's default handling.
 */
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using System;

namespace CalteRia.System.Serializer
{
    public class GameObject2dConverter : JsonConverter
    {
        public override bool CanConvert(Type objectType)
        {
            return typeof(GameObject2d).IsAssignableFrom(objectType);
        }

        public override void WriteJson(JsonWriter writer, object value, JsonSerializer serializer)
        {
            var t = value as GameObject2d;
            var type = t.GetType();

            var properties = t.GetProperties(ParisObject.SerializingScope, true, false);
            // A base scene object with at most one property is skipped, and nothing is written for
            // it.
            if (!t.IsBaseSceneObject || properties.Count > 1)
            {
                writer.WriteStartObject();
                writer.WritePropertyName("$type");
                // Written raw with quotes added by hand, so the text from GetTypeString goes out
                // exactly as returned.
                writer.WriteRawValue("\"" + JsonSerializerHelper.GetTypeString(type) + "\"");

                foreach (var property in properties)
                {
                    writer.WritePropertyName(property.Name);
                    // Each value goes back through the serializer, so any converters registered on
                    // it apply to nested values.
                    serializer.Serialize(writer, property.PropertyValue);
                }
                writer.WriteEndObject();
            }
        }

        public override bool CanRead { get { return false; } }
        public override object ReadJson(JsonReader reader, Type objectType, object existingValue, JsonSerializer serializer) { throw new NotImplementedException(); }
    }
}

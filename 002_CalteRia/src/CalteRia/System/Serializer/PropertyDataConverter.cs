/*
 * Writes a PropertyData as a JSON object of "$type", "Name", "ValueType" and "Value", and reads it
 * back by resolving the recorded value type and deserializing "Value" as that type.
 */
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using System;

namespace CalteRia.System.Serializer
{
    public class PropertyDataConverter : JsonConverter
    {
        public override bool CanConvert(Type objectType)
        {
            // Accepts any type, but WriteJson casts to PropertyData, so the converter fits only
            // where PropertyData values are handled.
            return true;
        }

        public override void WriteJson(JsonWriter writer, object value, JsonSerializer serializer)
        {
            var propertyData = (PropertyData)value;
            var type = value.GetType();
            
            writer.WriteStartObject();
            writer.WritePropertyName("$type");
            writer.WriteRawValue("\"" + JsonSerializerHelper.GetTypeString(type) + "\"");

            writer.WritePropertyName("Name");
            writer.WriteValue(propertyData.Name);

            writer.WritePropertyName("ValueType");
            // ValueType records the value's runtime type rather than a declared one, which is what
            // ReadJson resolves to rebuild the value.
            type = propertyData.PropertyValue.GetType();
            writer.WriteRawValue("\"" + JsonSerializerHelper.GetTypeString(type) + "\"");
            writer.WritePropertyName("Value");

            serializer.Serialize(writer, (propertyData).PropertyValue);
            writer.WriteEndObject();
        }

        public override object ReadJson(JsonReader reader, Type objectType, object existingValue, JsonSerializer serializer)
        {
            var rtn = new PropertyData();
            var jObj = JObject.Load(reader);

            // Name            
            rtn.Name = (string)jObj["Name"];

            // Value
            Type type = Type.GetType((string)jObj["ValueType"]);
            // Type.GetType returns null for names it cannot resolve; the result then carries only
            // its Name and PropertyValue stays unset.
            if (type == null)
                return rtn;

            // Non-primitive types, string included, go through the serializer so its converters
            // apply; a failure stores the integer 0 instead of throwing.
            if (!type.IsPrimitive)
            {
                try
                {
                    rtn.PropertyValue = serializer.Deserialize(jObj["Value"].CreateReader(), type);
                }
                catch (Exception ex)
                {
                    rtn.PropertyValue = 0;
                }
            }
            else
                rtn.PropertyValue = jObj["Value"].ToObject(type);

            return rtn;
        }
    }
}

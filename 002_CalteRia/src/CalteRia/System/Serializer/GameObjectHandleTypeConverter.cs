/*
 * Stores a GameObjectHandle in JSON as the string form of its Guid Id and rebuilds the handle from
 * that string. Text that is null or not a valid Guid yields a handle holding Guid.Empty instead of
 * an error.
 */
using Microsoft.Xna.Framework;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using CalteRia.GameObject;
using System;

namespace CalteRia.System.Serializer
{
    public class GameObjectHandleTypeConverter : JsonConverter, IStringConverter
    {
        public override bool CanConvert(Type objectType)
        {
            return typeof(GameObjectHandle) == objectType;
        }

        public override object ReadJson(JsonReader reader, Type objectType, object existingValue, JsonSerializer serializer)
        {
            return FromString(reader.Value.ToString(), objectType);
        }

        public override void WriteJson(JsonWriter writer, object value, JsonSerializer serializer)
        {
            var handle = (GameObjectHandle)value;

            writer.WriteValue(handle.Id.ToString());
        }

        public object FromString(string value, Type objectType)
        {
            var result = Guid.Empty;

            if (value != null)
            {
                try
                {
                    // The Guid constructor accepts the usual forms, with or without hyphens and
                    // braces; a FormatException is swallowed and result stays Guid.Empty.
                    result = new Guid(value);
                }
                catch (Exception ex)
                {
                }
            }
                       
            return new GameObjectHandle(result);
        }
    }
}

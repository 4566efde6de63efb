/*
 * Fills an existing ClassPropertyInfo from JSON during deserialization, setting only its
 * ClassOptions list, while CanWrite returning false leaves writing to Json.NET's default
 * serializer.
 */
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using System;
using System.Collections.Generic;

namespace CalteRia.System.Serializer
{
    public class ClassPropertyInfoConverter : JsonConverter
    {
        public override bool CanConvert(Type objectType)
        {
            return typeof(ClassPropertyInfo) == objectType;
        }

        public override bool CanWrite
        {
            get
            {
                return false;
            }
        }

        public override void WriteJson(JsonWriter writer, object value, JsonSerializer serializer)
        {
            throw new NotImplementedException();
        }

        public override object ReadJson(JsonReader reader, Type objectType, object existingValue, JsonSerializer serializer)
        {
            // existingValue must already be a ClassPropertyInfo; it is updated in place and
            // returned, and other members of the JSON object are not read here.
            var rtn = existingValue as ClassPropertyInfo;
            var obj = JObject.Load(reader);

            // The list is read from the "$values" array that Json.NET writes when type or
            // reference metadata wraps a collection.
            rtn.ClassOptions = serializer.Deserialize<List<PropertyData>>(obj["ClassOptions"]["$values"].CreateReader());
            return rtn;
        }
    }
}

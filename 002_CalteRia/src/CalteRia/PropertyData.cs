/*
 * A name and value pair for one property, serialized to JSON through PropertyDataConverter.
 */
namespace CalteRia
{
    using Newtonsoft.Json;
    using global::System;
    using global::CalteRia.System.Serializer;
    [Serializable]
    [JsonObject]
    [JsonConverter(typeof(PropertyDataConverter))]
    public struct PropertyData
    {
        public string Name;
        public object PropertyValue;
        public PropertyData(string name, object value)
        {
            Name = name;
            PropertyValue = value;
        }
    }
}

/*
 * Holds a class's options as a list of named property values for XML serialization. The XmlInclude
 * attributes name the vector, rectangle and list types the serializer must accept inside
 * PropertyData.PropertyValue, which is typed object.
 */
namespace CalteRia
{
    using Microsoft.Xna.Framework;
    using global::System;
    using global::System.Collections.Generic;
    using global::System.Xml.Serialization;

    [Serializable]
    [XmlRoot("ClassPropertyInfo")]
    [XmlInclude(typeof(Vector3))]
    [XmlInclude(typeof(Rectangle))]
    [XmlInclude(typeof(List<Vector2>))]
    [XmlInclude(typeof(List<Vector3>))]
    [XmlInclude(typeof(List<Rectangle>))]
    [XmlInclude(typeof(List<global::CalteRia.Types.PropertyVector2>))]
    public class ClassPropertyInfo
    {
        [XmlElement("ClassOptions")]
        public List<PropertyData> ClassOptions = new List<PropertyData>();

        public ClassPropertyInfo()
        {
            ClassOptions = new List<PropertyData>();
        }
    }
}

using System;
using System.ComponentModel;
using System.Xml.Serialization;

namespace CalteRia.System
{
    /// <summary>
    /// A reference by name to one entry of a collection (a sound, a font, a group...). Subclasses
    /// override ID to drop what they cached for the previous name. An empty ID references nothing.
    /// </summary>
    [ParisSerializable]
    public class CollectionID : ICloneable
    {
        private string _id = "";

        public CollectionID()
        {
        }

        public virtual string ID
        {
            get { return _id; }
            set { _id = value; }
        }

        [XmlIgnore, Browsable(false)]
        public bool IsEmpty
        {
            get { return string.IsNullOrEmpty(ID); }
        }

        /// <summary>
        /// Empties the ID through the ID setter, so subclasses drop their cached lookup too.
        /// </summary>
        public void Clear()
        {
            ID = "";
        }

        public object Clone()
        {
            return MemberwiseClone();
        }

        public override string ToString()
        {
            return ID;
        }
    }
}

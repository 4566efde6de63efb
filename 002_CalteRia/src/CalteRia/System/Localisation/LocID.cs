using System;

namespace CalteRia.System.Localisation
{
    /// <summary>
    /// Names a localised string by its ID. The text is looked up in the current language each
    /// time GetString is called, so a language change shows at the next draw.
    /// </summary>
    [ParisSerializable]
    public class LocID : CollectionID
    {
        public LocID()
        {
        }

        public LocID(string id)
        {
            ID = id;
        }

        /// <summary>
        /// Index of the string in the current language's table; -1 when it has none.
        /// </summary>
        public int Index
        {
            get { return IsEmpty ? -1 : LocManager.Singleton.GetStringIndex(ID); }
        }

        /// <summary>
        /// The text in the current language; "" for an empty ID.
        /// </summary>
        public string GetString()
        {
            if (IsEmpty)
            {
                return "";
            }
            return LocManager.Singleton.GetString(ID);
        }
    }
}

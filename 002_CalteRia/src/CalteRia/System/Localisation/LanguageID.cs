using System;

namespace CalteRia.System.Localisation
{
    /// <summary>
    /// Names a language by its code name, one of the LocManager's LanguageList entries.
    /// </summary>
    [ParisSerializable]
    public class LanguageID : CollectionID
    {
        public LanguageID()
        {
        }

        public LanguageID(string id)
        {
            ID = id;
        }

        /// <summary>
        /// The LanguageList entry with this code name, or null when there is none.
        /// </summary>
        public LocManager.LanguageInfo GetInfo()
        {
            if (IsEmpty)
            {
                return null;
            }
            return LocManager.Singleton.GetLanguageInfo(ID);
        }
    }
}

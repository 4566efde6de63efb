/*
 * A font reference by name that is turned into a FontManager index on first use, and that index is
 * cached until the name changes.
 */
using CalteRia.System;

namespace CalteRia.Graphics.Font
{
    [ParisSerializable]
    public class FontID : CollectionID
    {
        private int _index = -1;

        public FontID() : base() { }
        public FontID(string id) { ID = id; }

        public override string ID
        {
            get
            {
                return base.ID;
            }
            set
            {
                // A new name invalidates the cached index.
                _index = -1;
                base.ID = value;
            }
        }

        public int GetFontIndex()
        {
            if (!IsEmpty)
            {
                if (_index == -1)
                {
                    // Without a renderer nothing is cached and -1 is returned, so the lookup is
                    // tried again on the next call; an unknown name resolves to 0, and that 0
                    // stays cached.
                    if(Renderer.Singleton != null)
                        _index = Renderer.Singleton.FontManager.GetFontIndex(ID);
                }
                return _index;
            }
            return 0; // default font
        }

        public IFontInfo GetFontInfo()
        {
            FontManager fontManager = Renderer.Singleton.FontManager;
            return fontManager.GetFontInfo(GetFontIndex());
        }
    }
}

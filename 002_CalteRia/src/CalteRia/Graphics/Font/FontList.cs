/*
 * Serializable list of font entries that FontManager.InitFonts queues for loading.
 */
using CalteRia.Data;
using System.Collections.Generic;

namespace CalteRia.Graphics.Font
{
    [ParisSerializable]
    public class FontList : EditorList<FontListItem>
    {
        public override List<FontListItem> Items { get; set; }
    }
}

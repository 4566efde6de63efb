using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using CalteRia.Scene.HUD;

namespace CalteRia
{
    /// <summary>
    /// Offers, for a HUD type setting, "" (no HUD) and every concrete GameHUD class in the form
    /// Scene2d.HUDType reads back: full name and ", Paris".
    /// </summary>
    public class HUDTypeConverter : StringConverter
    {
        public override bool GetStandardValuesSupported(ITypeDescriptorContext context)
        {
            return true;
        }

        public override StandardValuesCollection GetStandardValues(ITypeDescriptorContext context)
        {
            List<string> values = new List<string> { "" };
            values.AddRange(typeof(GameHUD).Assembly.GetTypes()
                .Where(t => typeof(GameHUD).IsAssignableFrom(t) && !t.IsAbstract)
                .Select(t => t.FullName + ", Paris")
                .OrderBy(name => name));
            return new StandardValuesCollection(values);
        }
    }
}

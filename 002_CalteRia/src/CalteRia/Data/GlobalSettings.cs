/*
 * Base for settings assets loaded through ContextManager. CreateOrLoad switches on the global
 * content manager only around the load of Global plus the file name, records that name on the
 * result, and calls GameLoaded only when not in editor mode. EditorLoaded has an empty default
 * body and is not called here. Filename is hidden from the property grid and from XML
 * serialization.
 */
using CalteRia.Context;
using Paris.System;
using Helper = Paris.System.Helper;
using System;
using System.ComponentModel;

namespace CalteRia.Data
{
    [ParisSerializable]
    public abstract class GlobalSettings
    {
		[Browsable(false)]
		[global::System.Xml.Serialization.XmlIgnore]
		protected String Filename { get; set; }

		public virtual void GameLoaded()
		{
			
		}

		public virtual void EditorLoaded()
		{
			
		}

        public static GlobalSettings CreateOrLoad<T>(string filename) where T : GlobalSettings, new()
		{
			var absolutePath = Helper.PathManager.AddContentManagerPath(global::System.IO.Path.Combine("Global", filename)) + ".zjson";
			ContextManager.Singleton.UseGlobalContentManager = true;
			var t = ContextManager.Singleton.LoadContent<T>($"Global{(global::System.IO.Path.DirectorySeparatorChar)}{filename}") as GlobalSettings;
			ContextManager.Singleton.UseGlobalContentManager = false;
			t.Filename = filename;
			
			// Avoid running things from the game in the editor.
			if (!ContextManager.Singleton.EditorMode)
			{
				t.GameLoaded();
			}
			
			return t;
		}
	}
}

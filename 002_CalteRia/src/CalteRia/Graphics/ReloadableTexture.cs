/*
 * Wraps a Texture2D loaded by name through ContextManager.Singleton and records when it was
 * loaded. NeedsRefresh compares that time with the write time of the matching .png under the raw
 * data path.
 */
using Microsoft.Xna.Framework.Graphics;
using CalteRia.Context;
using CalteRia.Messaging;
using System;
using System.IO;

namespace CalteRia.Graphics {
    public class ReloadableTexture : ParisObject
    {
        public Texture2D Texture { get; private set; } = null;
        protected override void AddMessageLinks() {
            base.AddMessageLinks();
        }

        private string _filename = "";
        private DateTime _lastUpdate = DateTime.Now;

        public ReloadableTexture() { }
        /// <summary>
        /// Loads the texture before Init, so Texture is already set when initialization runs.
        /// </summary>
        public ReloadableTexture(string path) {
            _filename = path;
            LoadTexture();
            Init();
        }

        private void LoadTexture() {
            Texture = ContextManager.Singleton.LoadContent<Texture2D>(_filename);
            _lastUpdate = DateTime.Now;
        }

        public override void ProcessMessage(ParisObject sender, int messageType, MessageExtraInfo param) {
            base.ProcessMessage(sender, messageType, param);
        }

        /// <summary>
        /// Only in raw data mode; the path is RawDataPath, a separator, the name and ".png", as in
        /// "raw/ui/button.png". A missing file or a different mode returns false.
        /// </summary>
        private bool NeedsRefresh() {
            if (ParisContentManager.RawDataMode) {
                string path = ParisContentManager.RawDataPath + Path.DirectorySeparatorChar + _filename + ".png";
                if (File.Exists(path)) {
                    FileInfo fi = new FileInfo(path);
                    return fi.LastWriteTime > _lastUpdate;
                }
            }
            return false;
        }
    }
}

/*
 * One serializable entry of the font list: the path of a font's JSON file, plus a display label
 * that is recomputed whenever the path is set.
 */
using Microsoft.Xna.Framework.Graphics;
using CalteRia.Context;
using CalteRia.Data;
using Paris.System.Helper;
using Paris.System.Input;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Runtime.CompilerServices;
using System.Xml.Serialization;

namespace CalteRia.Graphics.Font
{
    [ParisSerializable]
    public class FontListItem : IEditorListItem, INotifyPropertyChanged
    {
        public event PropertyChangedEventHandler PropertyChanged;

        private string _path = "";
        private string _itemLabel = "";

        [FilePath("Fonts\\", "JSON (.json)|*.json")]
        public string Path { 
            get
            {
                return _path;
            }
            set
            {
                _path = value;
                _itemLabel = PathManager.GetFilename(value, true);
                // The label drops everything from the last "Settings" onward, the same trimming
                // FontManager.AddFont applies to font names.
                int settingsIndex = _itemLabel.LastIndexOf("Settings");
                if (settingsIndex >= 0)
                {
                    _itemLabel = _itemLabel.Remove(settingsIndex);
                }

                if (string.IsNullOrEmpty(_itemLabel))
                {
                    // Used for an empty path, or for a name that is empty after trimming.
                    _itemLabel = "New Font";
                }

                // Only Path is announced; ItemLabel changes with it but gets no notification of
                // its own.
                PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(nameof(Path)));
            }
        }
        [Browsable(false)]
        [XmlIgnore]
        public string ItemLabel { get => _itemLabel; }
    }
}

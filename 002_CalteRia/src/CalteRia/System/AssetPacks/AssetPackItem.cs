/*
 * One replacement entry in an asset pack: an original asset path and the path used in its place,
 * both starting as empty strings. Each setter raises PropertyChanged with the property's name so
 * editor views can refresh. ItemLabel shows the pair as quoted original, arrow, quoted
 * replacement, and is left out of XML serialization.
 */
using System;
using System.ComponentModel;
using System.Xml.Serialization;
using CalteRia.Data;

namespace CalteRia.System.AssetPacks
{
	[Serializable]
	[ParisSerializable]
	public class AssetPackItem : IEditorListItem, INotifyPropertyChanged
	{
		private string _originalPath = "";
		private string _replacementPath = "";

		[Category("Properties")]
		[FilePath("", "Asset File (*.*)|*.*")]
		public string OriginalPath
		{
			get { return _originalPath; }
			set
			{
				_originalPath = value;
				NotifyPropertyChanged(new PropertyChangedEventArgs("OriginalPath"));
			}
		}

		[Category("Properties")]
		[FilePath("", "Asset File (*.*)|*.*")]
		public string ReplacementPath
		{
			get { return _replacementPath; }
			set
			{
				_replacementPath = value;
				NotifyPropertyChanged(new PropertyChangedEventArgs("ReplacementPath"));
			}
		}

		[Browsable(false)]
		[XmlIgnore]
		public string ItemLabel
		{
			get => $"\"{OriginalPath}\" -> \"{ReplacementPath}\"";
		}

		public event PropertyChangedEventHandler PropertyChanged;
		protected void NotifyPropertyChanged(PropertyChangedEventArgs args)
		{
			// Null-conditional call, so raising the event with no subscribers does nothing.
			PropertyChanged?.Invoke(this, args);
		}
	}
}

/*
 * Holds one asset pack: a list of original-to-replacement path pairs plus language and visibility
 * settings edited as properties. After SourcePath and Items are set, Init builds two
 * case-insensitive lookup tables from the items. The lookup methods read only those tables, so
 * changes to Items made after Init are not seen until Init runs again. One table maps full content
 * paths; the other holds only entries under the SFX folder, with that folder prefix stripped from
 * both sides.
 */
using CalteRia.Data;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.IO;
using System.Xml.Serialization;

namespace CalteRia.System.AssetPacks
{
	[ParisSerializable]
	public class AssetPack : EditorList<AssetPackItem>
	{
		private const string SFX_PATH_PREFIX = @"Audio\SFX\";

		[Browsable(false)]
		public override List<AssetPackItem> Items { get; set; }

		[Browsable(false)]
		public string SourcePath { get; set; }

		/// <summary>
		/// Keys compare without regard to case, so two items whose original paths differ only in
		/// case end up as one entry, and the later item wins.
		/// </summary>
		private Dictionary<string, string> _contentPathCache = new Dictionary<string, string>(StringComparer.InvariantCultureIgnoreCase);
		private Dictionary<string, string> _sfxPathCache = new Dictionary<string, string>(StringComparer.InvariantCultureIgnoreCase);

		private Localisation.LanguageID _languageID = new Localisation.LanguageID();
		private Localisation.LanguageID _languageID2 = new Localisation.LanguageID();
		private bool _isUnlisted = false;

		[Category("Properties")]
		public Localisation.LanguageID Language
		{
			get { return _languageID; }
			set
			{
				_languageID = value;
				NotifyPropertyChanged("Language");
			}
		}

		[Category("Properties")]
		public Localisation.LanguageID Language2
		{
			get { return _languageID2; }
			set
			{
				_languageID2 = value;
				NotifyPropertyChanged("Language2");
			}
		}

		[Category("Properties")]
		public bool IsUnlisted
		{
			get { return _isUnlisted; }
			set
			{
				_isUnlisted = value;
				NotifyPropertyChanged("IsUnlisted");
			}
		}

		public void Init()
		{
			PopulateReplacementCache();
		}

		private void PopulateReplacementCache()
		{
			_contentPathCache.Clear();
			_sfxPathCache.Clear();

			// Absolute form of the SFX folder inside this pack's source path, so replacement paths
			// written with the pack's own location in front are stripped too.
			string fullSfxPath = Path.Combine(SourcePath, SFX_PATH_PREFIX);

			foreach (AssetPackItem item in Items)
			{
				string original = item.OriginalPath;
				string path = item.ReplacementPath;
				_contentPathCache[original] = path;

				// Example: original "Audio\SFX\Hit" is stored under key "Hit". Replacement
				// "Audio\SFX\Hit2" becomes "Hit2". A replacement outside both prefixes is kept
				// whole. The StartsWith checks are case-sensitive, unlike the cache keys.
				if (original.StartsWith(SFX_PATH_PREFIX))
				{
					string originalSfx = original.Remove(0, SFX_PATH_PREFIX.Length);
					string pathSfx = path;
					if (path.StartsWith(SFX_PATH_PREFIX))
						pathSfx = path.Remove(0, SFX_PATH_PREFIX.Length);
					else if (path.StartsWith(fullSfxPath))
						pathSfx = path.Remove(0, fullSfxPath.Length);

					_sfxPathCache[originalSfx] = pathSfx;
				}
			}
		}

		/// <summary>
		/// Returns false for every path until Init has filled the cache.
		/// </summary>
		public bool TryGetReplacedContentPath(string originalPath, out string replacementPath)
		{
			return _contentPathCache.TryGetValue(originalPath, out replacementPath);
		}
		public bool TryGetReplacedSFXPath(string originalPath, out string replacementPath)
		{
			return _sfxPathCache.TryGetValue(originalPath, out replacementPath);
		}
	}
}

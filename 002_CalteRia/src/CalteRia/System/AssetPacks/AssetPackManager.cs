/*
 * Loads asset packs from content, keeps them by path, and keeps an ordered list of enabled packs.
 * Each enabled pack has flags choosing whether it replaces general content, sound effects or
 * voice. Load, enable and disable calls do nothing while the static Enabled switch is off, and
 * Create must set up Singleton before any instance member is used. Lookups walk the enabled packs
 * in the order they were enabled, so the earliest enabled pack that matches wins. Enabling a new
 * pack or disabling one sets ShouldReload, and CompleteReload then asks the audio manager to
 * reload extra SFX packs once and clears the flag.
 */
using CalteRia.Audio;
using CalteRia.Context;
using CalteRia.Data;
using CalteRia.System.Localisation;
using Paris.System.Helper;
using System;
using System.Collections.Generic;

namespace CalteRia.System.AssetPacks
{
	public class AssetPackManager
	{
		private const string ASSET_PACK_PATH = "AssetPacks";

		/// <summary>
		/// Pairs a loaded pack with the kinds of replacement it is enabled for. Flags is mutable so
		/// that enabling the same pack again can add kinds.
		/// </summary>
		public class EnabledPack
		{
			public AssetPack Pack;
			public AssetPackEnableFlags Flags;

			public EnabledPack(AssetPack pack, AssetPackEnableFlags flags)
			{
				Pack = pack;
				Flags = flags;
			}
		}

		public Dictionary<string, AssetPack> PacksLoadedByPath { get; set; } = new Dictionary<string, AssetPack>();
		public List<EnabledPack> EnabledPacks { get; set; } = new List<EnabledPack>();
		public bool ShouldReload { get; set; } = false;

		private static AssetPackManager _singleton;
		public static AssetPackManager Singleton { get => _singleton; }
		public static bool Enabled { get; set; } = false;

		public static void Create()
		{
			_singleton = new AssetPackManager();
		}

		public void LoadPacksFromDefaultFolder(bool loadUnlisted = false)
		{
			if (!Enabled)
				return;

			string path = ContextManager.Singleton.GlobalContentManager.GetFilePath(ASSET_PACK_PATH);
			LoadPacksFromFolder(path, loadUnlisted);
		}

		public void LoadPacksFromFolder(string path, bool loadUnlisted = false)
		{
			if (!Enabled)
				return;

			global::System.Console.WriteLine("LoadPacksFromFolder path={0}", path);
			var directory = new global::System.IO.DirectoryInfo(path);
			foreach (var file in directory.GetFiles())
			{
				// The full disk path is stripped of its extension and made relative to the content
				// manager, so each file is loaded by its content name rather than its disk path.
				string relativePath = PathManager.RemoveFileExtension(file.FullName);
				relativePath = PathManager.GetContentManagerRelativePath(relativePath);

				global::System.Console.WriteLine("File: {0}", relativePath);
				LoadPack(relativePath, loadUnlisted);
			}
		}

		public void LoadPacks(List<string> paths, bool loadUnlisted = false)
		{
			if (!Enabled)
				return;

			foreach (string path in paths)
			{
				LoadPack(path, loadUnlisted);
			}
		}

		public AssetPack LoadPack(string path, bool loadUnlisted = false)
		{
			if (!Enabled)
				return null;

			AssetPack pack = ContextManager.Singleton.LoadContent<AssetPack>(path, true, false);

			// Unlisted packs are skipped unless asked for. They are then never stored in
			// PacksLoadedByPath, so FindPack and FindPackByLanguage cannot return them.
			if (pack.IsUnlisted && loadUnlisted == false)
				return null;

			pack.SourcePath = path;
			pack.Init();

			// Loading the same path again replaces the stored pack object; an enabled entry keeps
			// pointing at the earlier object.
			PacksLoadedByPath[path] = pack;

			return pack;
		}

		public AssetPack FindPack(string path)
		{
			if (PacksLoadedByPath.TryGetValue(path, out AssetPack pack))
			{
				return pack;
			}
			return null;
		}

		public int IndexOfEnabledPack(AssetPack pack)
		{
			var packs = EnabledPacks;
			for (int i = 0; i < packs.Count; i++)
			{
				EnabledPack refPack = packs[i];
				if (refPack.Pack == pack)
					return i;
			}

			return -1;
		}

		public bool IsPackEnabled(AssetPack pack)
		{
			foreach (EnabledPack refPack in EnabledPacks)
			{
				if (refPack.Pack == pack)
					return true;
			}
			return false;
		}

		public void EnablePack(AssetPack pack, AssetPackEnableFlags flags)
		{
			if (!Enabled || pack == null)
				return;

			foreach (EnabledPack refPack in EnabledPacks)
			{
				if (refPack.Pack == pack)
				{
					// Already enabled: the new flags are merged in and the method returns without
					// setting ShouldReload.
					refPack.Flags |= flags;
					return;
				}
			}

			EnabledPacks.Add(new EnabledPack(pack, flags));
			ShouldReload = true;
		}

		public void DisablePack(AssetPack pack)
		{
			if (!Enabled || pack == null)
				return;

			var index = IndexOfEnabledPack(pack);
			if (index < 0)
				return;

			EnabledPacks.RemoveAt(index);
			ShouldReload = true;
		}

		public void CompleteReload()
		{
			if (!Enabled)
				return;

			if (ShouldReload)
			{
				AudioManager.Singleton.ReloadExtraSFXPacks();
				ShouldReload = false;
			}
		}
		public void DisableActiveLanguagePacks()
		{
			var packs = EnabledPacks;
			// Walks backwards because DisablePack removes from this same list. Going forward would
			// skip the entry after each removal.
			for (int i = packs.Count - 1; i >= 0; i--)
			{
				EnabledPack refPack = packs[i];
				AssetPack pack = refPack.Pack;
				if (!pack.Language.IsEmpty || !pack.Language2.IsEmpty)
				{
					DisablePack(pack);
				}
			}
		}

		public AssetPack FindPackByLanguage(string languageCodeName)
		{
			// Dictionary enumeration order is unspecified, so if several loaded packs match the
			// code, which one is returned is not fixed.
			foreach (KeyValuePair<string, AssetPack> pair in PacksLoadedByPath)
			{
				AssetPack pack = pair.Value;
				if ((!pack.Language.IsEmpty && pack.Language.ID == languageCodeName) ||
					(!pack.Language2.IsEmpty && pack.Language2.ID == languageCodeName))
				{
					return pack;
				}
			}

			return null;
		}

		public bool TryGetReplacedContentPath(string originalPath, out string replacementPath)
		{
			foreach (AssetPackManager.EnabledPack enabledPack in EnabledPacks)
			{
				// Packs enabled without the Content flag are skipped.
				if ((enabledPack.Flags & AssetPackEnableFlags.Content) == 0)
					continue;

				if (enabledPack.Pack.TryGetReplacedContentPath(originalPath, out replacementPath))
					return true;
			}

			replacementPath = null;
			return false;
		}

		public bool TryGetReplacedSFXPath(string originalPath, out string replacementPath)
		{
			// Paths starting with "VO\" (case-sensitive) count as voice and need the Voice flag;
			// all other paths need the Sound flag. Example: "VO\Line1" is looked up only in packs
			// enabled with Voice.
			bool isVO = originalPath.StartsWith(@"VO\");
			foreach (AssetPackManager.EnabledPack enabledPack in EnabledPacks)
			{
				if (((enabledPack.Flags & AssetPackEnableFlags.Voice) == 0 && isVO) ||
					((enabledPack.Flags & AssetPackEnableFlags.Sound) == 0 && !isVO))
				{
					continue;
				}

				if (enabledPack.Pack.TryGetReplacedSFXPath(originalPath, out replacementPath))
					return true;
			}

			replacementPath = null;
			return false;
		}
	}
}

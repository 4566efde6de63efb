using System.IO;
using System.Linq;
using CalteRia.Audio;
using CalteRia.Save;
using CalteRia.System.AssetPacks;
using CalteRia.System.Localisation;
using Paris.Game;
using Xunit;

namespace Paris.Tests
{
    [Collection("Game")]
    public class SettingsSaveTests
    {
        readonly GameFixture _game;

        public SettingsSaveTests(GameFixture game)
        {
            _game = game;
        }

        string SettingsPath => Path.Combine(_game.Home, "Documents", "Settings.cfg");

        string ContentPackLanguage() => _game.Run(() =>
            AssetPackManager.Singleton.EnabledPacks.Single(p => (p.Flags & AssetPackEnableFlags.Content) != 0).Pack.Language.ID);

        /// <summary>
        /// Saves the settings as Options saves them (SaveOptionChanges: the local settings save
        /// enabled, then RequestSave) into HOME/Documents/Settings.cfg, and reads them through
        /// SaveSystem, as the next start does after it has enabled the packs of the language in force.
        /// </summary>
        void SaveThenLoad(global::System.Action beforeLoad)
        {
            Assert.True(_game.WaitUntil(() => SaveSystemBase.Singleton.Ready));
            _game.Run(() =>
            {
                SaveSystemBase.Singleton.GetSavesOfType<SettingsSaveGame>(true).Single().SaveDisabled = false;
                SaveSystemBase.Singleton.RequestSave(typeof(SettingsSaveGame));
            });
            Assert.True(_game.WaitUntil(() => SaveSystemBase.Singleton.Ready && File.Exists(SettingsPath)), "No settings file. Output:\n" + _game.Output);
            _game.Run(() =>
            {
                beforeLoad();
                SaveSystemBase.Singleton.GetSavesOfType<SettingsSaveGame>(true).Single().RequestLoad = true;
            });
            Assert.True(_game.WaitUntil(() => SaveSystemBase.Singleton.Ready));
        }

        /// <summary>
        /// A changed master volume and language are written into the settings file, and a load reads
        /// that file back: the volume, and the language, which brings its own pack in.
        /// </summary>
        [Fact]
        public void SettingsAreWrittenUnderDocumentsAndReadBack()
        {
            float volume = _game.Run(() => AudioManager.Singleton.MasterVolume) > 0.5f ? 0.35f : 0.8f;
            string before = _game.Run(() => LocManager.Singleton.LanguageCodeName);
            string saved = _game.Run(() =>
            {
                SettingsSaveGame settings = SaveSystemBase.Singleton.GetSavesOfType<SettingsSaveGame>(true).Single();
                Assert.Equal(SettingsPath, SaveSystem.SavedGamePath(settings));
                settings.MasterVolume = volume;
                LocManager.Singleton.CurrentLanguage = (LocManager.Singleton.CurrentLanguage + 1) % LocManager.Singleton.LanguageList.Count;
                return LocManager.Singleton.LanguageCodeName;
            });
            try
            {
                SaveThenLoad(() =>
                {
                    AudioManager.Singleton.MasterVolume = 1f - volume;
                    LocManager.Singleton.SetLanguage(before);
                });
                Assert.Equal(volume, _game.Run(() => AudioManager.Singleton.MasterVolume), 3);
                Assert.Equal(saved, _game.Run(() => LocManager.Singleton.LanguageCodeName));
                Assert.Equal(saved, ContentPackLanguage());
            }
            finally
            {
                // Back to the language the other tests started with.
                _game.Run(() => LocManager.Singleton.SetLanguage(before));
                SaveThenLoad(() => { });
            }
            Assert.Equal(before, ContentPackLanguage());
        }
    }
}

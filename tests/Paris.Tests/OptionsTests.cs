using System.Linq;
using System.Reflection;
using CalteRia.Context;
using CalteRia.Menu.Control;
using CalteRia.Save;
using CalteRia.System.AssetPacks;
using CalteRia.System;
using CalteRia.System.Localisation;
using Microsoft.Xna.Framework;
using Paris.Game;
using Paris.Game.Data;
using Paris.Game.Menu;
using Paris.System.Input;
using Xunit;

namespace Paris.Tests
{
    [Collection("Game")]
    public class OptionsTests
    {
        readonly GameFixture _game;

        public OptionsTests(GameFixture game)
        {
            _game = game;
        }

        static T Field<T>(object owner, string name)
        {
            for (var type = owner.GetType(); type != null; type = type.BaseType)
            {
                var field = type.GetField(name, BindingFlags.Instance | BindingFlags.NonPublic);
                if (field != null)
                    return (T)field.GetValue(owner);
            }
            return default;
        }

        string ContentPackLanguage() => _game.Run(() =>
            AssetPackManager.Singleton.EnabledPacks.Single(p => (p.Flags & AssetPackEnableFlags.Content) != 0).Pack.Language.ID);

        /// <summary>
        /// Saves the settings with the language in force, then puts back the given one and reads
        /// the settings through SaveSystem, as the next start does after it has enabled its packs.
        /// </summary>
        void SaveThenReadSettingsUnder(string languageAtRead)
        {
            Assert.True(_game.WaitUntil(() => SaveSystemBase.Singleton.Ready));
            _game.Run(() =>
            {
                SettingsSaveGame settings = SaveSystemBase.Singleton.GetSavesOfType<SettingsSaveGame>(true).Single();
                settings.SaveDisabled = false;
                SaveSystemBase.Singleton.RequestSave(typeof(SettingsSaveGame));
            });
            Assert.True(_game.WaitUntil(() => SaveSystemBase.Singleton.Ready));
            _game.Run(() =>
            {
                LocManager.Singleton.SetLanguage(languageAtRead);
                SaveSystemBase.Singleton.GetSavesOfType<SettingsSaveGame>(true).Single().RequestLoad = true;
            });
            Assert.True(_game.WaitUntil(() => SaveSystemBase.Singleton.Ready));
        }

        /// <summary>
        /// The start enables the packs of the language in force before it reads the settings; the
        /// language read back brings its own pack in.
        /// </summary>
        [Fact]
        public void LanguageReadBackWithTheSettingsEnablesItsPack()
        {
            string before = _game.Run(() => LocManager.Singleton.LanguageCodeName);
            string saved = _game.Run(() =>
            {
                LocManager.Singleton.CurrentLanguage = (LocManager.Singleton.CurrentLanguage + 1) % LocManager.Singleton.LanguageList.Count;
                return LocManager.Singleton.LanguageCodeName;
            });
            try
            {
                SaveThenReadSettingsUnder(before);
                Assert.Equal(saved, _game.Run(() => LocManager.Singleton.LanguageCodeName));
                Assert.Equal(saved, ContentPackLanguage());
            }
            finally
            {
                _game.Run(() => LocManager.Singleton.SetLanguage(before));
                SaveThenReadSettingsUnder(before);
            }
            Assert.Equal(before, ContentPackLanguage());
        }
    }
}

using System.IO;
using CalteRia;
using CalteRia.Game.Data;
using Xunit;

namespace Paris.Tests
{
    [Collection("Game")]
    public class BinaryContentManagerTests
    {
        readonly GameFixture _game;

        public BinaryContentManagerTests(GameFixture game)
        {
            _game = game;
        }

        /// <summary>
        /// An actor template is made as the .pbn content is: BinaryContentManager.Save finds the
        /// ReadWriter of the object's class in the running program's registry, and the nested
        /// members (a SoundID, an Impulse) go through the registry too, and the settings of the
        /// classes in between (Character's) are written once by their own ReadWriter; Load reads it
        /// back as ParisContentManager.LoadParisBinary does.
        /// </summary>
        [Fact]
        public void PlayerTemplateSavedAsPbnLoadsBackWithItsNestedMembers()
        {
            string file = global::System.IO.Path.Combine(global::System.IO.Path.GetTempPath(), global::System.Guid.NewGuid() + ".pbn");
            var loaded = _game.Run(() =>
            {
                var template = new global::Paris.Game.Actor.Leonardo();
                template.KOSound = new global::CalteRia.Audio.SoundID("Leo_KO");
                template.FlyingKickImpulse = new Impulse(480, 720);
                template.StationaryAttack1Name = "Leo_Attack1";
                template.KnockdownThreshold = 5;
                BinaryContentManager.Singleton.Save(file, template, null);
                using (var stream = File.OpenRead(file))
                    return BinaryContentManager.Singleton.Load(stream);
            });
            File.Delete(file);

            var leonardo = Assert.IsType<global::Paris.Game.Actor.Leonardo>(loaded);
            Assert.Equal("Leo_KO", leonardo.KOSound.ID);
            Assert.Equal(480f, leonardo.FlyingKickImpulse.Speed);
            Assert.Equal(720f, leonardo.FlyingKickImpulse.Deceleration);
            Assert.Equal("Leo_Attack1", leonardo.StationaryAttack1Name);
            Assert.Equal(5, leonardo.KnockdownThreshold);
        }

        /// <summary>
        /// A cutscene action's CharacterID is written and read through the registry like the other
        /// collection IDs, so the fields after it read back in place.
        /// </summary>
        [Fact]
        public void VoiceOverActionKeepsItsCharacterThroughBinaryContent()
        {
            var loaded = _game.Run(() =>
            {
                var action = new global::Paris.Game.PlayVoiceOverOnCharacter();
                action.Character = new global::Paris.Game.Data.CharacterID("Leonardo");
                action.NeedsToBeAlive = true;
                action.VO = "VO_Cowabunga";
                var stream = new MemoryStream();
                using (var writer = new BinaryWriter(stream, global::System.Text.Encoding.UTF8, true))
                    BinaryContentManager.Singleton.Save(writer, action);
                stream.Position = 0;
                return (global::Paris.Game.PlayVoiceOverOnCharacter)BinaryContentManager.Singleton.Load(stream);
            });

            Assert.Equal("Leonardo", loaded.Character.ID);
            Assert.True(loaded.NeedsToBeAlive);
            Assert.Equal("VO_Cowabunga", loaded.VO);
        }
    }
}

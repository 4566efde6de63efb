/*
 * Defines the game's own cutscene actions, each a CutsceneAction subclass whose Start does its
 * work, sometimes after the base class's. The level-complete and survival-portal actions send a
 * network message, but only on the host. The two voice-over actions ask CharacterVORandomizer for
 * one sound ID and play it, and they stay unfinished while that sound plays. The survival spawn
 * action runs the inherited hop and then starts a flash on the player. Actions with settings save
 * them through Read and Write, which must use the same field order.
 */
using CalteRia.Audio;
using System;
using System.Collections.Generic;
using System.IO;
using System.Xml.Serialization;
using System.ComponentModel;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using Paris.System.Utilities;
using CalteRia;
using Paris.Game.Actor;
using CalteRia.Messaging;
using CalteRia.Cutscenes;
using CalteRia.Graphics;
using CalteRia.Graphics.Shaders;
using CalteRia.Graphics.Font;
using CalteRia.System;
using static CalteRia.Graphics.Particle;
using Paris.Game.Effects;
using Paris.Game.Menu;
using Paris.Game.Data;
using CalteRia.Scene;
using Paris.Game.System;
using CalteRia.Context;
using CalteRia.Menu;
using CalteRia.Menu.Control;
using Paris.Game.Menu.Control;
using CalteRia.System.Helper;
using CalteRia.System.Networking;
using CalteRia.System.AssetPacks;
using System.Linq;

namespace Paris.Game
{
    /// <summary>
    /// Adds no members to PlayAnimationCutsceneAction; only its type and DisplayName differ.
    /// </summary>
    [DisplayName("Play Animation (with Shadow)")]
    public class PlayAnimationWithShadowCutsceneAction : PlayAnimationCutsceneAction
    {
    }

    [DisplayName("Level Complete Action")]
    public class DoLevelCompleteActionCutsceneAction : PlayAnimationCutsceneAction
    {
        public override string UIDisplay => "Send Level Complete Message";

        /// <summary>
        /// The base animation starts on every machine, but only the host sends LevelCompleted, so
        /// there is one message carrying the info GameInfo builds.
        /// </summary>
        public override void Start(CutsceneCast cast, bool fastforward = false)
        {
            base.Start(cast, fastforward);

            if (NetworkManager.Singleton.IsHost)
            {
                MessageSystem.Singleton.SendMessage(null, (int)GameNetworkMessageType.LevelCompleted, GameInfo.Singleton.CreateLevelCompleteInfo(), true, true);
            }
        }
    }

    [DisplayName("Play Voice Over on Random Character (VO Name)")]
    public class PlayVoiceOverOnCharacter : CutsceneAction
    {
        /// <summary>
        /// -1 means no sound was chosen; IsDone then reports done as soon as the action has
        /// started.
        /// </summary>
        private int _selectedSound = -1;
        private string _vo = "";
        private bool _needsToBeAlive;
        private CharacterID _characterID = new CharacterID();

        [Category("Sound")]
        public string VO
        {
            get => _vo;
            set
            {
                _vo = value;
                updateUIDisplay();
            }
        }
        public bool NeedsToBeAlive
        {
            get => _needsToBeAlive;
            set
            {
                _needsToBeAlive = value;
                updateUIDisplay();
            }
        }
        public CharacterID Character
        {
            get => _characterID;
            set
            {
                _characterID = value;
                updateUIDisplay();
            }
        }

        public override string UIDisplay
        {
            get
            {
                var livingOrDeadStr = NeedsToBeAlive ? "alive" : "living-or-dead";
                var character = Character.GetCharacter();
                if (character != null)
                {
                    return $"Play '{VO}' on {livingOrDeadStr} {character.FullName.GetString()}";
                }
                else
                {
                    return $"Play '{VO}' on random {livingOrDeadStr} character";
                }
            }
        }

        /// <summary>
        /// Done once Start has run and either no sound was found or the chosen sound has stopped,
        /// so the cutscene waits out the whole voice line.
        /// </summary>
        public override bool IsDone => IsStarted && (_selectedSound < 0 || !AudioManager.Singleton.IsSoundPlaying(_selectedSound));

        public override void Start(CutsceneCast cast, bool fastforward = false)
        {
            base.Start(cast, fastforward);

            // When fast-forwarding, no sound is picked or played, and _selectedSound keeps its
            // current value.
            if (!fastforward)
            {
                // If Character resolves to no character, null is passed, which UIDisplay describes
                // as a random character.
                _selectedSound = CharacterVORandomizer.Singleton.GetRandomSoundID(VO, NeedsToBeAlive, Character.GetCharacter());

                if (_selectedSound >= 0)
                {
                    AudioManager.Singleton.PlaySound(_selectedSound);
                }
            }
        }

        /// <summary>
        /// Order must match Write: base data, VO, NeedsToBeAlive, then the character ID. The ID is
        /// set on the existing CharacterID, not through the Character setter, so that step does not
        /// refresh the display text.
        /// </summary>
        public override void Read(BinaryReader reader)
        {
            base.Read(reader);

            VO = reader.ReadString();
            NeedsToBeAlive = reader.ReadBoolean();
            Character.ID = reader.ReadString();
        }

        public override void Write(BinaryWriter writer)
        {
            base.Write(writer);

            writer.Write(VO);
            writer.Write(NeedsToBeAlive);
            writer.Write(Character.ID);
        }
    }

    [DisplayName("Play Voice-Over on Random Character (VO List)")]
    public class PlayVoiceOverOnCharacterFromList : CutsceneAction
    {
        private int _selectedSound = -1;
        private List<CharacterVOInfo> _vos = new List<CharacterVOInfo>();
        private bool _needsToBeAlive;

        [Category("Specific")]
        public List<CharacterVOInfo> VOs
        {
            get => _vos;
            set
            {
                _vos = value;
                updateUIDisplay();
            }
        }

        public bool NeedsToBeAlive
        {
            get => _needsToBeAlive;
            set
            {
                _needsToBeAlive = value;
                updateUIDisplay();
            }
        }

        /// <summary>
        /// With maxCount 2 and three entries A/x, B/y, C/z, this gives "Play 'A'|'B'|... (3
        /// options) on alive x or y"; the third character ID is not listed.
        /// </summary>
        public override string UIDisplay
        {
            get
            {
                var livingOrDeadStr = NeedsToBeAlive ? "alive" : "living-or-dead";
                int maxCount = 2;
                var vosStr = string.Join("|", VOs.Take(maxCount).Select(vo => $"'{vo.Sound}'"));
                var characterIDsStr = string.Join(" or ", VOs.Take(maxCount).Select(vo => vo.Character.ID));
                if (VOs.Count > maxCount)
                {
                    vosStr += $"|... ({VOs.Count} options)";
                }
                return $"Play {vosStr} on {livingOrDeadStr} {characterIDsStr}";
            }
        }

        public override bool IsDone => IsStarted && (_selectedSound < 0 || !AudioManager.Singleton.IsSoundPlaying(_selectedSound));

        public override void Start(CutsceneCast cast, bool fastforward = false)
        {
            base.Start(cast, fastforward);

            // A cast that cannot run cutscene actions skips the sound, so _selectedSound stays as
            // it was and, from the start, IsDone is true at once.
            if (cast != null && !cast.CanDoCutsceneActions)
                return;

            if (!fastforward)
            {
                // The whole list goes to the randomizer, which returns one sound ID or a negative
                // value for none.
                _selectedSound = CharacterVORandomizer.Singleton.GetRandomSoundID(VOs, NeedsToBeAlive);

                if (_selectedSound >= 0)
                {
                    AudioManager.Singleton.PlaySound(_selectedSound);
                }
            }
        }

        /// <summary>
        /// Entries are read into the backing list after clearing it, so reading twice does not
        /// append duplicates. The layout is an Int32 count, then a sound ID and a character ID for
        /// each entry, then NeedsToBeAlive.
        /// </summary>
        public override void Read(BinaryReader reader)
        {
            base.Read(reader);

            _vos.Clear();
            var vosCount = reader.ReadInt32();
            for (int i = 0; i < vosCount; i++)
            {
                CharacterVOInfo vo = new CharacterVOInfo();
                vo.Sound.ID = reader.ReadString();
                vo.Character.ID = reader.ReadString();
                _vos.Add(vo);
            }

            NeedsToBeAlive = reader.ReadBoolean();
        }

        public override void Write(BinaryWriter writer)
        {
            base.Write(writer);

            // The count written must equal the number of pairs that follow, because Read loops
            // exactly that many times.
            writer.Write(VOs.Count);
            foreach (var vo in VOs)
            {
                writer.Write(vo.Sound.ID);
                writer.Write(vo.Character.ID);
            }
            writer.Write(NeedsToBeAlive);
        }
    }

    [DisplayName("Survival - Generate Dimension Portals")]
    public class SurvivalDimensionControlPortalGenerateCutsceneAction : CutsceneAction
    {
        public override string UIDisplay => "Generate Survival Dimension Portals";

        /// <summary>
        /// Only the host sends the portal-generation message, with no payload, so portals are
        /// requested once per session.
        /// </summary>
        public override void Start(CutsceneCast cast, bool fastforward = false)
        {
            base.Start(cast, fastforward);

            if (NetworkManager.Singleton.IsHost)
            {
                MessageSystem.Singleton.SendMessage(null, (int)GameNetworkMessageType.SurvivalDimensionControlPortalGenerate, null, true, true);
            }
        }
    }

    [DisplayName("Survival - Player Spawn In")]
    public class SurvivalSpawnInCutsceneAction : HopCutsceneAction
    {
        /// <summary>
        /// The hop from the base class always runs. The flash is added only when the cast instance
        /// wraps a game object that is a Player.
        /// </summary>
        public override void Start(CutsceneCast cast, bool fastforward = false)
        {
            base.Start(cast, fastforward);

            if (CastInstance is ICutsceneCastWithGameObject gameObjectCutsceneCast && gameObjectCutsceneCast.GameObject is Player player)
            {
                player.StartTintedFlashEffect(TintedFlashAnimation.SPITOUTSURVIVALPORTAL, TintedFlashFX.LoopType.PlayOnce);
            }
        }
    }
}

/*
 * Cutscene action that moves a cast when started, either to the current position of another cast
 * named by TargetCastID or, when that ID is Guid.Empty, to the fixed Position. Both the move and
 * the naming of a target cast go through CutscenePlayer. Without one, the cast is not moved and
 * the display text shows an empty target.
 */
using System;
using Microsoft.Xna.Framework;
using System.ComponentModel;
using System.IO;
using System.Xml.Serialization;
using CalteRia.Audio;
using CalteRia.Graphics;
using CalteRia.Scene;

namespace CalteRia.Cutscenes
{
    /// <summary>
    /// Teleports a cast to a specified position or caster instance
    /// </summary>
    /// <seealso cref="CalteRia.Cutscenes.CutsceneAction" />
    /// <seealso cref="CalteRia.Cutscenes.INeedCutscenePlayer" />
    [DisplayName("Teleport")]
    public class TeleportCutsceneAction : CutsceneAction, INeedCutscenePlayer
    {
        private Vector3 _position;

        /// <summary>
        /// Guid.Empty selects the fixed Position instead of a target cast.
        /// </summary>
        private Guid _targetCastID;

        /// <inheritdoc />
        [Browsable(false)]
        [XmlIgnore]
        public CutscenePlayer CutscenePlayer { get; set; }

        /// <summary>
        /// Gets or sets the position.
        /// </summary>
        /// <value>The position.</value>
        [Category("Specific")]
        public Vector3 Position
        {
            get => _position;
            set
            {
                _position = value;

                updateUIDisplay();
            }
        }

        /// <summary>
        /// ID of another cast to teleport to.
        /// If not Guid.Empty, the cast's position will be used instead of the Position field.
        /// </summary>
        /// <value>The target cast ID.</value>
        [Category("Specific")]
        public virtual Guid TargetCastID
        {
            get => _targetCastID;
            set
            {
                _targetCastID = value;

                updateUIDisplay();
            }
        }

        /// <inheritdoc />
        public override string UIDisplay
        {
            get
            {
                var posString = "";

                if (TargetCastID != Guid.Empty)
                {
                    if (CutscenePlayer != null)
                    {
                        // Names the target cast through the player; without a player the target
                        // part stays an empty string.
                        posString = CutscenePlayer.Cutscene.CastNameForId(TargetCastID);
                    }
                }
                else
                {
                    posString = Position.ToString();
                }

                return $"Teleport '{CastName}' to '{posString}'";
            }
        }

        /// <inheritdoc />
        public override void Start(CutsceneCast cast, bool fastforward = false)
        {
            base.Start(cast, fastforward);

            if (cast != null && !cast.CanDoCutsceneActions)
            {
                return;
            }

            // Moving needs a player, a non-null cast and ShouldSkip returning false for this cast
            // and fast-forward flag.
            if (CutscenePlayer != null && cast != null && !ShouldSkip(cast, fastforward))
            {
                if (TargetCastID != Guid.Empty)
                {
                    var teleportTargetCast = CutscenePlayer.Cutscene.GetCastInstance(TargetCastID);

                    // A target ID that does not resolve to a cast leaves the cast where it is;
                    // Position is not used as a fallback.
                    if (teleportTargetCast != null)
                    {
                        // The target's position is copied at the moment the action starts, so
                        // later movement of the target is not followed.
                        cast.Position = teleportTargetCast.Position;
                    }
                }
                else
                {
                    cast.Position = Position;
                }
            }
        }

        /// <inheritdoc />
        public override void Read(BinaryReader reader)
        {
            base.Read(reader);

            // Position is read before the target ID, in the order Write uses, both through
            // NetworkHelper.
            Position = NetworkHelper.ReadVector3(reader);
            TargetCastID = NetworkHelper.ReadGuid(reader);
        }

        /// <inheritdoc />
        public override void Write(BinaryWriter writer)
        {
            base.Write(writer);

            NetworkHelper.Write(writer, Position);
            NetworkHelper.Write(writer, TargetCastID);
        }
    }
}

using System.ComponentModel;
using System.IO;
using CalteRia.Scene;

namespace CalteRia.Cutscenes
{
    /// <summary>
    /// Sets if a cast's gameobject collisions are enabled
    /// </summary>
    /// <seealso cref="CalteRia.Cutscenes.CutsceneAction" />
    [DisplayName("Set Game Object Collisions")]
    public class SetGameObjectCollisionsAction : CutsceneAction
    {
        private bool _enableCollisions;

        /// <summary>
        /// Gets or sets a value indicating whether [enable collisions].
        /// </summary>
        /// <value><c>true</c> if [enable collisions]; otherwise, <c>false</c>.</value>
        [Category("Specific")]
        public bool EnableCollisions
        {
            get => _enableCollisions;
            set
            {
                _enableCollisions = value;

                updateUIDisplay();
            }
        }

        /// <inheritdoc />
        public override string UIDisplay => "Set '" + CastName + "' collisions to " +
                                            (_enableCollisions ? "enabled" : "disabled");

        /// <inheritdoc />
        public override void Start(CutsceneCast cast, bool fastforward = false)
        {
            base.Start(cast, fastforward);

            var sc = Scene2d.Active;

            // Without an active scene nothing changes, not even the flag.
            if (sc == null)
                return;

            // A cast that cannot take cutscene actions keeps its current collision state.
            if (cast != null && !cast.CanDoCutsceneActions)
                return;

            // Player casts are switched through CutsceneCollisionsEnabled rather than through the
            // body's Enabled flag.
            if (cast is PlayerCast playerCast)
            {
                var go = playerCast.Player;

                if (go != null)
                {
                    go.CutsceneCollisionsEnabled = _enableCollisions;

                    // Make sure collision detection is updated if the gameobject has moved
                    sc.CollisionManager.InvalidateGameObject((GameObject2d) go);
                    sc.CollisionManager.InvalidateRigidBody(go.BodyComponent);
                }
            }

            // This is not an else, so a cast that is both a PlayerCast and a
            // GameObjectCutsceneCast goes through both branches.
            if (cast is GameObjectCutsceneCast goCastAct)
            {
                var body = goCastAct.BodyComponent;

                // A cast with no body component is skipped, and no invalidation happens for it.
                if (body != null)
                {
                    body.Enabled = _enableCollisions;

                    // Make sure collision detection is updated if the gameobject has moved
                    sc.CollisionManager.InvalidateGameObject(goCastAct.GameObject);
                    sc.CollisionManager.InvalidateRigidBody(body);
                }
            }
        }

        /// <inheritdoc />
        public override void Read(BinaryReader reader)
        {
            base.Read(reader);

            EnableCollisions = reader.ReadBoolean();
        }

        /// <inheritdoc />
        public override void Write(BinaryWriter writer)
        {
            base.Write(writer);

            writer.Write(EnableCollisions);
        }
    }
}

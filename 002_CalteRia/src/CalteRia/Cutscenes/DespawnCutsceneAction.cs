/*
 * Cutscene action that, when started on a game-object cast, despawns that cast's game object;
 * other cast types and casts whose GameObject is null are left untouched.
 */
using System.ComponentModel;
using CalteRia.GameObject;

namespace CalteRia.Cutscenes
{
    /// <summary>
    /// Despawns the specified cast game object.
    /// </summary>
    /// <seealso cref="CalteRia.Cutscenes.CutsceneAction" />
    [DisplayName("Despawn gameobject")]
    public class DespawnCutsceneAction : CutsceneAction
    {
        /// <inheritdoc />
        public override string UIDisplay => "Despawn '" + CastName + "'";

        /// <inheritdoc />
        public override void Start(CutsceneCast cast, bool fastforward = false)
        {
            base.Start(cast, fastforward);

            // The pattern match also rejects a null cast, so no separate null check is needed.
            if (cast is GameObjectCutsceneCast goCast)
            {
                if (goCast.GameObject != null)
                {
                    goCast.GameObject.Despawn();
                }
            }
        }
    }
}

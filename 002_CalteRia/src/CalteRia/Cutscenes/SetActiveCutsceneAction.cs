/*
 * Cutscene action that makes a game-object cast's object active when started; it never deactivates
 * anything, and null casts, other cast types and null objects are ignored.
 */
using System.ComponentModel;

namespace CalteRia.Cutscenes
{
    /// <summary>
    /// Sets a cast gameobject's active state.
    /// </summary>
    /// <seealso cref="CalteRia.Cutscenes.CutsceneAction" />
    [DisplayName("Set GO Active")]
    public class SetActiveCutsceneAction : CutsceneAction
    {
        /// <inheritdoc />
        public override string UIDisplay => "Set active '" + CastName + "'";

        /// <inheritdoc />
        public override void Start(CutsceneCast cast, bool fastforward = false)
        {
            base.Start(cast, fastforward);

            if (cast != null && cast is GameObjectCutsceneCast)
            {
                var goCast = (GameObjectCutsceneCast) cast;

                // Because of the Active check, the setter only runs when the state actually
                // changes.
                if (goCast.GameObject != null && !goCast.GameObject.Active)
                    goCast.GameObject.Active = true;
            }
        }
    }
}

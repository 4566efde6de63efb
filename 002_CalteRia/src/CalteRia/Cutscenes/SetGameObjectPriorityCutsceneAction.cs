using System.ComponentModel;
using System.IO;
using CalteRia.Data;

namespace CalteRia.Cutscenes
{
    /// <summary>
    /// Sets a cast gameobject's rendering priority.
    /// </summary>
    /// <seealso cref="CalteRia.Cutscenes.CutsceneAction" />
    [DisplayName("Set Game Object Priority")]
    public class SetGameObjectPriorityCutsceneAction : CutsceneAction
    {
        /// <summary>
        /// Created up front so Read can assign Priority.ID without a null check.
        /// </summary>
        private RenderPriorityID _priority = new RenderPriorityID();

        /// <summary>
        /// Gets or sets the priority ID.
        /// This is the id of the rendering priority that exists in GameData.Singleton.RenderingPriorities
        /// </summary>
        /// <value>The render ID.</value>
        [Category("Specific")]
        public RenderPriorityID Priority
        {
            get => _priority;
            set
            {
                _priority = value;

                updateUIDisplay();
            }
        }

        /// <inheritdoc />
        public override string UIDisplay => "Set '" + CastName + "' priority to " + _priority.ID;

        /// <inheritdoc />
        public override void Start(CutsceneCast cast, bool fastforward = false)
        {
            base.Start(cast, fastforward);

            if (cast is GameObjectCutsceneCast goCast)
            {
                if (goCast.GameObject != null)
                {
                    // Passes the Priority object itself. Casts without a game object are skipped.
                    goCast.GameObject.OverrideRenderPriority = Priority;
                }
            }
        }

        /// <inheritdoc />
        public override void Read(BinaryReader reader)
        {
            base.Read(reader);

            // Sets ID on the existing object instead of going through the setter, so
            // updateUIDisplay is not called here.
            Priority.ID = reader.ReadString();
        }

        /// <inheritdoc />
        public override void Write(BinaryWriter writer)
        {
            base.Write(writer);

            writer.Write(Priority.ID);
        }
    }
}

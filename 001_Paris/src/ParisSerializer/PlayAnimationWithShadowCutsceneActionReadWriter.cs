/*
 * Maps PlayAnimationWithShadowCutsceneAction onto the PlayAnimationCutsceneAction layout
 * unchanged. Read, Write and GetDependencies each run the base first and add no fields; the only
 * addition is this type's name in the dependency list.
 */
using Microsoft.Xna.Framework;
using CalteRia;
using Paris.Game;
using System.IO;

namespace ParisSerializer
{
    public class PlayAnimationWithShadowCutsceneActionReadWriter : PlayAnimationCutsceneActionReadWriter
    {

        public override string LinkedClass()
        {
            return "Paris.Game.PlayAnimationWithShadowCutsceneAction";
        }

        public override int VERSION
        {
            get { return 157213640; }
        }

        public override void Read(BinaryReader reader, ref object obj)
        {
            // When obj is null, the shadow variant is built here so that the base read fills it
            // and the caller gets this subtype back.
            if (obj == null) { obj = new PlayAnimationWithShadowCutsceneAction(); }
            base.Read(reader, ref obj);
            var newObj = (PlayAnimationWithShadowCutsceneAction)obj;
        }

        public override void Write(BinaryWriter writer, object obj, bool writeType)
        {
            // No bytes are written after the base fields, which matches the empty Read.
            base.Write(writer, obj, writeType);
            var newObj = (PlayAnimationWithShadowCutsceneAction)obj;
        }

        public override System.Collections.Generic.List<string> GetDependencies(object obj)
        {
            var newObj = (PlayAnimationWithShadowCutsceneAction)obj;
            var objkeys = base.GetDependencies(obj);
            objkeys.Add(typeof(PlayAnimationWithShadowCutsceneActionReadWriter).AssemblyQualifiedName);
            return objkeys;
        }
    }
}

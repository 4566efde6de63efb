/*
 * Converts a SetAnimationTextureCutsceneAction to and from a binary stream. It writes the base
 * action fields first and then passes TextureID to BinaryContentManager.Singleton to encode and
 * decode.
 */
using System;
using System.IO;
using CalteRia;
using CalteRia.Cutscenes;
using System.Collections.Generic;

namespace ParisSerializer
{
    public class SetAnimationTextureCutsceneActionReadWriter : CutsceneActionReadWriter
    {
        public override string LinkedClass()
        {
            return "CalteRia.Cutscenes.SetAnimationTextureCutsceneAction";
        }

        /* Version to signify if the object has been changed */
        public override int VERSION
        {
            get
            {
                return 459140641;
            }
        }

        public override void Read(BinaryReader reader, ref object obj)
        {
            if(obj == null)
                obj = new SetAnimationTextureCutsceneAction();

            // Base fields are decoded first to match Write, which places them ahead of TextureID.
            base.Read(reader, ref obj);

            // TextureID is then taken from BinaryContentManager and cast to AnimationTextureID; an
            // object of another type throws InvalidCastException.
            SetAnimationTextureCutsceneAction d = (SetAnimationTextureCutsceneAction)obj;

            // READ

            d.TextureID = ((CalteRia.Graphics.Animations.AnimationTextureID)BinaryContentManager.Singleton.Read(reader));
            // ENDREAD

        }

        public override void Write(BinaryWriter writer, object obj, bool writeType)
        {
            // Base fields go out before TextureID, and Read relies on that order.
            base.Write(writer, obj, writeType);

            SetAnimationTextureCutsceneAction d = (SetAnimationTextureCutsceneAction)obj;

            // WRITE

            BinaryContentManager.Singleton.Save(writer, d.TextureID, null);
            // ENDWRITE

        }

        /// <summary>
        /// Returns the base dependency list plus this read-writer's assembly-qualified name.
        /// </summary>
        public override List<string> GetDependencies(object obj)
        {
            SetAnimationTextureCutsceneAction d = (SetAnimationTextureCutsceneAction)obj;
            var dependencies = base.GetDependencies(obj);
            dependencies.Add(typeof(SetAnimationTextureCutsceneActionReadWriter).AssemblyQualifiedName);
            return dependencies;
        }
    }
}

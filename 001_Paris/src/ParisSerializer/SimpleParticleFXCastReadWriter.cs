/*
 * Reads and writes a SimpleParticleFXCast after the CutsceneCastReadWriter base data:
 * animation-set name, particle count and spread, position, spawn rectangle, speed and a start
 * animation. Plain numbers and strings go straight through BinaryReader and BinaryWriter.
 * StartAnimation is handed to BinaryContentManager.Singleton, so its byte form is whatever that
 * manager uses. Write mirrors Read field for field.
 */
using System;

using System.Collections.Generic;
using System.IO;
using Microsoft.Xna.Framework;
using CalteRia;
using CalteRia.Audio;
using CalteRia.Cutscenes;
using CalteRia.Game;
using CalteRia.Graphics;

namespace ParisSerializer
{
    public class SimpleParticleFXCastReadWriter : CutsceneCastReadWriter
    {
        public override string LinkedClass()
        {
            return "CalteRia.Cutscenes.SimpleParticleFXCast";
        }

        public override int VERSION
        {
            get
            {
                return 2033881878;
            }
        }

        /// <summary>
        /// If obj arrives null, a new cast is made before base.Read fills the inherited part of it.
        /// </summary>
        public override void Read(System.IO.BinaryReader reader, ref System.Object obj)
        {
            if (obj == null)
            {
                obj = new CalteRia.Cutscenes.SimpleParticleFXCast();
            }
            base.Read(reader, ref obj);
            CalteRia.Cutscenes.SimpleParticleFXCast cast = (CalteRia.Cutscenes.SimpleParticleFXCast)obj;
            cast.AnimationSet = reader.ReadString();
            cast.ParticleCount = reader.ReadInt32();
            cast.ParticleSpread = reader.ReadSingle();
            // Position is assigned through a cast to CutsceneCast, so the member set is the one
            // seen through the base type, the same view Write reads from.
            float Position_X_ = reader.ReadSingle();
            float Position_Y_ = reader.ReadSingle();
            float Position_Z_ = reader.ReadSingle();
            ((CalteRia.Cutscenes.CutsceneCast)cast).Position = new Microsoft.Xna.Framework.Vector3(Position_X_, Position_Y_, Position_Z_);
            // The spawn rectangle is four Int32 values in the order X, Y, Width, Height, which is
            // 16 bytes.
            int SpawnZone_X_ = reader.ReadInt32();
            int SpawnZone_Y_ = reader.ReadInt32();
            int SpawnZone_Width_ = reader.ReadInt32();
            int SpawnZone_Height_ = reader.ReadInt32();
            cast.SpawnZone = new Microsoft.Xna.Framework.Rectangle(SpawnZone_X_, SpawnZone_Y_, SpawnZone_Width_, SpawnZone_Height_);
            float Speed_X_ = reader.ReadSingle();
            float Speed_Y_ = reader.ReadSingle();
            float Speed_Z_ = reader.ReadSingle();
            cast.Speed = new Microsoft.Xna.Framework.Vector3(Speed_X_, Speed_Y_, Speed_Z_);
            // The manager returns an object. The cast to AnimationID throws InvalidCastException
            // if a different type comes back.
            cast.StartAnimation = (CalteRia.Graphics.Animations.AnimationID)(CalteRia.BinaryContentManager.Singleton.Read(reader));
        }

        public override void Write(System.IO.BinaryWriter writer, System.Object obj, bool writeType)
        {
            base.Write(writer, obj, writeType);
            CalteRia.Cutscenes.SimpleParticleFXCast cast = (CalteRia.Cutscenes.SimpleParticleFXCast)obj;
            // BinaryWriter.Write(string) throws on null, so a missing AnimationSet is written as
            // an empty string. A round trip therefore turns null into "".
            if (cast.AnimationSet != null)
            {
                writer.Write(cast.AnimationSet);
            }
            else
            {
                writer.Write("");
            }
            writer.Write(cast.ParticleCount);
            writer.Write(cast.ParticleSpread);
            writer.Write(((CalteRia.Cutscenes.CutsceneCast)cast).Position.X);
            writer.Write(((CalteRia.Cutscenes.CutsceneCast)cast).Position.Y);
            writer.Write(((CalteRia.Cutscenes.CutsceneCast)cast).Position.Z);
            writer.Write(cast.SpawnZone.X);
            writer.Write(cast.SpawnZone.Y);
            writer.Write(cast.SpawnZone.Width);
            writer.Write(cast.SpawnZone.Height);
            writer.Write(cast.Speed.X);
            writer.Write(cast.Speed.Y);
            writer.Write(cast.Speed.Z);
            // StartAnimation is saved last, with a null third argument, matching the final Read
            // call at the same stream position.
            CalteRia.BinaryContentManager.Singleton.Save(writer, cast.StartAnimation, null);
        }

        public override List<string> GetDependencies(object obj)
        {
            CalteRia.Cutscenes.SimpleParticleFXCast cast = (CalteRia.Cutscenes.SimpleParticleFXCast)obj;
            List <string> retval = base.GetDependencies(obj);
            retval.Add(typeof(ParisSerializer.SimpleParticleFXCastReadWriter).AssemblyQualifiedName);
            return retval;
        }
    }
}

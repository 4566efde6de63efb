/*
 * Serializes a ParticlePattern's motion, gravity, rotation and animation settings after the base
 * data. Scalars and vectors are written as raw primitives, and the three animation IDs go through
 * the content manager as nested records. The two strings are length-prefixed, with null stored as
 * empty. Read walks the fields in exactly the order Write emits them, alphabetical by property
 * name in both, so the two lists must change together.
 */
using CalteRia;
using CalteRia.Graphics;
using CalteRia.Types;
using Microsoft.Xna.Framework;
using System.IO;
using System.Collections.Generic;
using System.Runtime.CompilerServices;

namespace ParisSerializer
{
	public class ParticlePatternReadWriter : BinaryReadWriter
	{
		public override string LinkedClass()
		{
			return "CalteRia.Graphics.ParticlePattern";
		}
		
		public override int VERSION
		{
			get { return -2134056135; }
		}

		public override void Read(BinaryReader reader, ref object obj)
		{
			// A null target is replaced with a new ParticlePattern before the base fields are
			// read.
			if (obj == null) obj = new ParticlePattern ();
			base.Read (reader, ref obj);
			var tobj = (ParticlePattern)obj;
			// AnimationPath reads back "" where the saved value was null, because Write
			// substitutes "" for null.
			tobj.AnimationPath = reader.ReadString();
			tobj.AudioMesssageEnabled = reader.ReadBoolean();
			tobj.BlinkNearDeath = reader.ReadBoolean();
			tobj.Disabled = reader.ReadBoolean();
			tobj.DisappearAtEndSpeed = reader.ReadBoolean();
			tobj.EnableMidSpeedAdjust = reader.ReadBoolean();
			{
				// EndAngularSpeed is two floats, Direction then Tilt, handed to AnglePair in that
				// order.
				float typed_x = reader.ReadSingle();
				float typed_y = reader.ReadSingle();
				 tobj.EndAngularSpeed = new AnglePair(typed_x, typed_y);
			}
			// Animation IDs are nested records read by the content manager and cast; the same
			// holds for IdleAnimation and StartAnimation below.
			tobj.EndAnimation = (CalteRia.Graphics.Animations.AnimationID) BinaryContentManager.Singleton.Read(reader);
			tobj.EndAnimationEnabled = reader.ReadBoolean();
			{
				// EndSpeed through GravityStartSpeedMin are five consecutive vectors, 60 bytes in
				// all (5 × 12).
				float X = reader.ReadSingle();
				float Y = reader.ReadSingle();
				float Z = reader.ReadSingle();
				 tobj.EndSpeed = new Vector3(X, Y, Z);
			}
			{
				float X = reader.ReadSingle();
				float Y = reader.ReadSingle();
				float Z = reader.ReadSingle();
				 tobj.GravityAccel = new Vector3(X, Y, Z);
			}
			{
				float X = reader.ReadSingle();
				float Y = reader.ReadSingle();
				float Z = reader.ReadSingle();
				 tobj.GravityEndSpeed = new Vector3(X, Y, Z);
			}
			{
				float X = reader.ReadSingle();
				float Y = reader.ReadSingle();
				float Z = reader.ReadSingle();
				 tobj.GravityStartSpeedMax = new Vector3(X, Y, Z);
			}
			{
				float X = reader.ReadSingle();
				float Y = reader.ReadSingle();
				float Z = reader.ReadSingle();
				 tobj.GravityStartSpeedMin = new Vector3(X, Y, Z);
			}
			tobj.Hidden = reader.ReadBoolean();
			tobj.IdleAnimation = (CalteRia.Graphics.Animations.AnimationID) BinaryContentManager.Singleton.Read(reader);
			// IdleAnimationLoopCount is a raw Int32 read right after the nested IdleAnimation
			// record, so its position depends on how many bytes that record consumed.
			tobj.IdleAnimationLoopCount = reader.ReadInt32();
			{
				float X = reader.ReadSingle();
				float Y = reader.ReadSingle();
				float Z = reader.ReadSingle();
				 tobj.MidAccel = new Vector3(X, Y, Z);
			}
			// MidAccelDelay is a single float between the MidAccel vector and the MidAngularAccel
			// pair.
			tobj.MidAccelDelay = reader.ReadSingle();
			{
				float typed_x = reader.ReadSingle();
				float typed_y = reader.ReadSingle();
				 tobj.MidAngularAccel = new AnglePair(typed_x, typed_y);
			}
			{
				float typed_x = reader.ReadSingle();
				float typed_y = reader.ReadSingle();
				 tobj.MidAngularSpeed = new AnglePair(typed_x, typed_y);
			}
			{
				float X = reader.ReadSingle();
				float Y = reader.ReadSingle();
				float Z = reader.ReadSingle();
				 tobj.MidSpeed = new Vector3(X, Y, Z);
			}
			// Name sits between MidSpeed and RotationSnap90; as a length-prefixed string its size
			// varies, and "" takes one byte.
			tobj.Name = reader.ReadString();
			tobj.RotationSnap90 = reader.ReadBoolean();
			tobj.RotationSpeed = reader.ReadSingle();
			// SpawnEmitterOnDeathClusterID is a raw Int32, unlike the animation IDs, which are
			// nested records.
			tobj.SpawnEmitterOnDeathClusterID = reader.ReadInt32();
			{
				float X = reader.ReadSingle();
				float Y = reader.ReadSingle();
				float Z = reader.ReadSingle();
				 tobj.StartAccel = new Vector3(X, Y, Z);
			}
			tobj.StartAccelDelay = reader.ReadSingle();
			{
				float typed_x = reader.ReadSingle();
				float typed_y = reader.ReadSingle();
				 tobj.StartAngularAccel = new AnglePair(typed_x, typed_y);
			}
			{
				float typed_x = reader.ReadSingle();
				float typed_y = reader.ReadSingle();
				 tobj.StartAngularSpeed = new AnglePair(typed_x, typed_y);
			}
			tobj.StartAnimation = (CalteRia.Graphics.Animations.AnimationID) BinaryContentManager.Singleton.Read(reader);
			tobj.StartAnimationEnabled = reader.ReadBoolean();
			{
				float X = reader.ReadSingle();
				float Y = reader.ReadSingle();
				float Z = reader.ReadSingle();
				 tobj.StartSpeed = new Vector3(X, Y, Z);
			}
			// TimeLimitMax is read before TimeLimitMin, the same order Write stores them in.
			tobj.TimeLimitMax = reader.ReadSingle();
			tobj.TimeLimitMin = reader.ReadSingle();
		}

		public override void Write(BinaryWriter writer, object obj, bool writeType)
		{
			base.Write (writer, obj, writeType);
			var tobj = (ParticlePattern)obj;
			// BinaryWriter.Write(string) throws on null, so null is replaced with "" here and for
			// Name below.
			writer.Write(tobj.AnimationPath == null ? "" : tobj.AnimationPath);
			writer.Write(tobj.AudioMesssageEnabled);
			writer.Write(tobj.BlinkNearDeath);
			writer.Write(tobj.Disabled);
			writer.Write(tobj.DisappearAtEndSpeed);
			writer.Write(tobj.EnableMidSpeedAdjust);
			writer.Write(tobj.EndAngularSpeed.Direction );
			writer.Write(tobj.EndAngularSpeed.Tilt );
			// EndAnimation is saved through the content manager, matching the cast read in Read.
			BinaryContentManager.Singleton.Save(writer, tobj.EndAnimation);
			writer.Write(tobj.EndAnimationEnabled);
			writer.Write(tobj.EndSpeed.X);
			writer.Write(tobj.EndSpeed.Y);
			writer.Write(tobj.EndSpeed.Z);
			writer.Write(tobj.GravityAccel.X);
			writer.Write(tobj.GravityAccel.Y);
			writer.Write(tobj.GravityAccel.Z);
			writer.Write(tobj.GravityEndSpeed.X);
			writer.Write(tobj.GravityEndSpeed.Y);
			writer.Write(tobj.GravityEndSpeed.Z);
			writer.Write(tobj.GravityStartSpeedMax.X);
			writer.Write(tobj.GravityStartSpeedMax.Y);
			writer.Write(tobj.GravityStartSpeedMax.Z);
			writer.Write(tobj.GravityStartSpeedMin.X);
			writer.Write(tobj.GravityStartSpeedMin.Y);
			writer.Write(tobj.GravityStartSpeedMin.Z);
			writer.Write(tobj.Hidden);
			BinaryContentManager.Singleton.Save(writer, tobj.IdleAnimation);
			writer.Write(tobj.IdleAnimationLoopCount);
			writer.Write(tobj.MidAccel.X);
			writer.Write(tobj.MidAccel.Y);
			writer.Write(tobj.MidAccel.Z);
			writer.Write(tobj.MidAccelDelay);
			writer.Write(tobj.MidAngularAccel.Direction );
			writer.Write(tobj.MidAngularAccel.Tilt );
			writer.Write(tobj.MidAngularSpeed.Direction );
			writer.Write(tobj.MidAngularSpeed.Tilt );
			writer.Write(tobj.MidSpeed.X);
			writer.Write(tobj.MidSpeed.Y);
			writer.Write(tobj.MidSpeed.Z);
			writer.Write(tobj.Name == null ? "" : tobj.Name);
			writer.Write(tobj.RotationSnap90);
			writer.Write(tobj.RotationSpeed);
			writer.Write(tobj.SpawnEmitterOnDeathClusterID);
			writer.Write(tobj.StartAccel.X);
			writer.Write(tobj.StartAccel.Y);
			writer.Write(tobj.StartAccel.Z);
			writer.Write(tobj.StartAccelDelay);
			writer.Write(tobj.StartAngularAccel.Direction );
			writer.Write(tobj.StartAngularAccel.Tilt );
			writer.Write(tobj.StartAngularSpeed.Direction );
			writer.Write(tobj.StartAngularSpeed.Tilt );
			// StartAnimation is the third nested record, placed between StartAngularSpeed and
			// StartAnimationEnabled.
			BinaryContentManager.Singleton.Save(writer, tobj.StartAnimation);
			writer.Write(tobj.StartAnimationEnabled);
			writer.Write(tobj.StartSpeed.X);
			writer.Write(tobj.StartSpeed.Y);
			writer.Write(tobj.StartSpeed.Z);
			// These two floats end the record, in the same Max-then-Min order Read uses.
			writer.Write(tobj.TimeLimitMax);
			writer.Write(tobj.TimeLimitMin);
		}

		public override List<string> GetDependencies(object obj)
		{
			var tobj = (ParticlePattern)obj;
			List<string> r = base.GetDependencies(obj);
			r.Add(typeof(ParticlePatternReadWriter).AssemblyQualifiedName);
			return r;
		}
	}

}

/*
 * Converts AnimatedObject2dData to and from a binary stream. Write first emits the inherited part
 * through base.Write, then writes animations, frames and their nested lists as count-prefixed
 * sequences. Read consumes them in exactly the same order to rebuild the object graph. Anchor
 * points, hit boxes, rectangles and vectors are written inline field by field, while each
 * animation message is handed to BinaryContentManager.Singleton. The two methods share no state
 * and only agree on field order, so any change to one must be mirrored in the other.
 */
using Microsoft.Xna.Framework;
using CalteRia;
using CalteRia.Graphics.Animations;
using System.IO;
using System.Collections.Generic;

namespace ParisSerializer
{
    public class AnimatedObject2dDataReadWriter : BinaryReadWriter
    {
        /// <summary>
        /// Names the handled type by a full-name string rather than by typeof, so renaming or
        /// moving AnimatedObject2dData needs this string changed by hand.
        /// </summary>
        public override string LinkedClass()
        {
            return "CalteRia.Graphics.Animations.AnimatedObject2dData";
        }

        public override int VERSION { get { return -656775658; } }

        /// <summary>
        /// Fills obj in place when the caller supplies an instance, or creates one when obj is
        /// null. base.Read runs after creation, so the inherited fields land on the same object
        /// through the ref parameter before this class's own fields are read.
        /// </summary>
        public override void Read(BinaryReader reader, ref object obj)
        {
            if (obj == null) { obj = new AnimatedObject2dData(); }
            base.Read(reader, ref obj);

            AnimatedObject2dData data = (AnimatedObject2dData)obj;
            {
                // Each list is prefixed by an Int32 count, and a count of zero or less makes the
                // loop run no times. Items are appended with Add, so a passed-in instance that
                // already holds animations keeps them and gains the ones read here.
                var count7_ = reader.ReadInt32();
                for(int i7_ = 0; i7_ < count7_; i7_++)
                {
                    AnimatedObject2dData.Animation value7_ = new AnimatedObject2dData.Animation();
                    // Fields of each animation come in name order: CycleOnLastFrame, the frame
                    // list, FreezeOnAllowedFrames, then Name. Frames, anchor points and hit boxes
                    // follow the same alphabetical ordering, matching Write below.
                    value7_.CycleOnLastFrame = reader.ReadBoolean();
                    {
                        var count8_ = reader.ReadInt32();
                        for(int i8_ = 0; i8_ < count8_; i8_++)
                        {
                            var value8_ = new AnimatedObject2dData.Frame();
                            {
                                var count9_ = reader.ReadInt32();
                                for(int i9_ = 0; i9_ < count9_; i9_++)
                                {
                                    // An anchor point is its name followed by two Single values.
                                    // For example, one named "hand" at (3, -2) takes a
                                    // length-prefixed string and then 8 bytes.
                                    var value9_ = new AnimatedObject2dData.AnchorPoint();
                                    value9_.Name = reader.ReadString();
                                    float _x = reader.ReadSingle();
                                    float _y = reader.ReadSingle();
                                    value9_.Point = new Vector2(_x,_y);
                                    value8_.AnchorPoints.Add(value9_);
                                }
                            }
                            {
                                var count10_ = reader.ReadInt32();
                                for(int i10_ = 0; i10_ < count10_; i10_++)
                                {
                                    // Hit boxes are four Int32 values (X, Y, Width, Height, 16
                                    // bytes) followed by the name, which is the reverse of anchor
                                    // points, where the name comes first.
                                    var value10_ = new AnimatedObject2dData.HitBox();
                                    int _x = reader.ReadInt32();
                                    int _y = reader.ReadInt32();
                                    int _width = reader.ReadInt32();
                                    int _height = reader.ReadInt32();
                                    value10_.Box = new Rectangle(_x,_y,_width,_height);
                                    value10_.Name = reader.ReadString();
                                    value8_.AttackBoxes.Add(value10_);
                                }
                            }
                            value8_.Duration = reader.ReadSingle();
                            value8_.Freezable = reader.ReadBoolean();
                            {
                                var count11_ = reader.ReadInt32();
                                for(int i11_ = 0; i11_ < count11_; i11_++)
                                {
                                    // Messages are read through the content manager instead of
                                    // inline, so the stream holds whatever that manager wrote for
                                    // each one. The cast throws InvalidCastException if the
                                    // returned object is not an AnimationMessage.
                                    var value11_ = (AnimationMessage)BinaryContentManager.Singleton.Read(reader);
                                    value8_.Messages.Add(value11_);
                                }
                            }
                            float _x_12_ = reader.ReadSingle();
                            float _y_13_ = reader.ReadSingle();
                            value8_.Pos = new Vector2(_x_12_,_y_13_);
                            int _x_14_ = reader.ReadInt32();
                            int _y_15_ = reader.ReadInt32();
                            int _width_16_ = reader.ReadInt32();
                            int _height_17_ = reader.ReadInt32();
                            value8_.Rect = new Rectangle(_x_14_,_y_15_,_width_16_,_height_17_);
                            // Only one byte is read for TextureID, so Write stays in step only
                            // while TextureID's type selects the one-byte BinaryWriter.Write
                            // overload.
                            value8_.TextureID = reader.ReadByte();
                            {
                                var count12_ = reader.ReadInt32();
                                for(int i12_ = 0; i12_ < count12_; i12_++)
                                {
                                    // Vulnerability boxes use the same 16-byte rectangle plus name
                                    // layout as attack boxes but go into a separate list. They
                                    // come last in each frame, after TextureID.
                                    var value12_ = new AnimatedObject2dData.HitBox();
                                    int _x = reader.ReadInt32();
                                    int _y = reader.ReadInt32();
                                    int _width = reader.ReadInt32();
                                    int _height = reader.ReadInt32();
                                    value12_.Box = new Rectangle(_x,_y,_width,_height);
                                    value12_.Name = reader.ReadString();
                                    value8_.VulnerabilityBoxes.Add(value12_);
                                }
                            }
                            value7_.Frames.Add(value8_);
                        }
                    }
                    value7_.FreezeOnAllowedFrames = reader.ReadBoolean();
                    value7_.Name = reader.ReadString();
                    data.Animations.Add(value7_);
                }
            }
            // After the animations come the object-level fields, and TextureFilenames is again a
            // count followed by that many strings.
            data.BaseTextureCount = reader.ReadInt32();
            data.ShaderPalette = reader.ReadString();
            {
                var count13_ = reader.ReadInt32();
                for(int i13_ = 0; i13_ < count13_; i13_++)
                {
                    string value13_ = reader.ReadString();
                    data.TextureFilenames.Add(value13_);
                }
            }
        }

        /// <summary>
        /// Writes the inherited part first, then mirrors Read field for field. writeType is only
        /// forwarded to the base call and plays no part in this class's own fields.
        /// </summary>
        public override void Write(BinaryWriter writer, object obj, bool writeType)
        {
            base.Write(writer, obj, writeType);

            AnimatedObject2dData data = (AnimatedObject2dData)obj;
            // Counts are taken from the live lists at write time, so a list must not change while
            // Write runs, or the count and the elements written after it disagree.
            writer.Write(data.Animations.Count);
            for(int i13_ = 0; i13_ < data.Animations.Count; i13_++)
            {
                writer.Write(data.Animations[i13_].CycleOnLastFrame);
                writer.Write(data.Animations[i13_].Frames.Count);
                for(int i14_ = 0; i14_ < data.Animations[i13_].Frames.Count; i14_++)
                {
                    writer.Write(data.Animations[i13_].Frames[i14_].AnchorPoints.Count);
                    for(int i15_ = 0; i15_ < data.Animations[i13_].Frames[i14_].AnchorPoints.Count; i15_++)
                    {
                        // A null name is written as an empty string, so it comes back from Read as
                        // "" rather than null. An empty string costs a single zero length byte.
                        writer.Write(data.Animations[i13_].Frames[i14_].AnchorPoints[i15_].Name??"");
                        writer.Write(data.Animations[i13_].Frames[i14_].AnchorPoints[i15_].Point.X);
                        writer.Write(data.Animations[i13_].Frames[i14_].AnchorPoints[i15_].Point.Y);
                    }
                    writer.Write(data.Animations[i13_].Frames[i14_].AttackBoxes.Count);
                    for(int i16_ = 0; i16_ < data.Animations[i13_].Frames[i14_].AttackBoxes.Count; i16_++)
                    {
                        writer.Write(data.Animations[i13_].Frames[i14_].AttackBoxes[i16_].Box.X);
                        writer.Write(data.Animations[i13_].Frames[i14_].AttackBoxes[i16_].Box.Y);
                        writer.Write(data.Animations[i13_].Frames[i14_].AttackBoxes[i16_].Box.Width);
                        writer.Write(data.Animations[i13_].Frames[i14_].AttackBoxes[i16_].Box.Height);
                        writer.Write(data.Animations[i13_].Frames[i14_].AttackBoxes[i16_].Name??"");
                    }
                    writer.Write(data.Animations[i13_].Frames[i14_].Duration);
                    writer.Write(data.Animations[i13_].Frames[i14_].Freezable);
                    writer.Write(data.Animations[i13_].Frames[i14_].Messages.Count);
                    for(int i17_ = 0; i17_ < data.Animations[i13_].Frames[i14_].Messages.Count; i17_++)
                    {
                        // Each message is saved through the same manager that Read uses, which
                        // keeps both sides symmetric without this class knowing the message's
                        // concrete type.
                        BinaryContentManager.Singleton.Save( writer, data.Animations[i13_].Frames[i14_].Messages[i17_]);
                    }
                    writer.Write(data.Animations[i13_].Frames[i14_].Pos.X);
                    writer.Write(data.Animations[i13_].Frames[i14_].Pos.Y);
                    writer.Write(data.Animations[i13_].Frames[i14_].Rect.X);
                    writer.Write(data.Animations[i13_].Frames[i14_].Rect.Y);
                    writer.Write(data.Animations[i13_].Frames[i14_].Rect.Width);
                    writer.Write(data.Animations[i13_].Frames[i14_].Rect.Height);
                    writer.Write(data.Animations[i13_].Frames[i14_].TextureID);
                    writer.Write(data.Animations[i13_].Frames[i14_].VulnerabilityBoxes.Count);
                    for(int i18_ = 0; i18_ < data.Animations[i13_].Frames[i14_].VulnerabilityBoxes.Count; i18_++)
                    {
                        writer.Write(data.Animations[i13_].Frames[i14_].VulnerabilityBoxes[i18_].Box.X);
                        writer.Write(data.Animations[i13_].Frames[i14_].VulnerabilityBoxes[i18_].Box.Y);
                        writer.Write(data.Animations[i13_].Frames[i14_].VulnerabilityBoxes[i18_].Box.Width);
                        writer.Write(data.Animations[i13_].Frames[i14_].VulnerabilityBoxes[i18_].Box.Height);
                        writer.Write(data.Animations[i13_].Frames[i14_].VulnerabilityBoxes[i18_].Name??"");
                    }
                }
                writer.Write(data.Animations[i13_].FreezeOnAllowedFrames);
                writer.Write(data.Animations[i13_].Name??"");
            }
            writer.Write(data.BaseTextureCount);
            writer.Write(data.ShaderPalette??"");
            writer.Write(data.TextureFilenames.Count);
            for(int i19_ = 0; i19_ < data.TextureFilenames.Count; i19_++)
            {
                // A null file name is stored as an empty string, so the element count written
                // above always matches the number of strings written.
                writer.Write(data.TextureFilenames[i19_]??"");
            }
        }

        /// <summary>
        /// Takes the base list and appends this read-writer's assembly-qualified name, as each
        /// shown derived read-writer does for itself. The cast runs before the base call and throws
        /// InvalidCastException for any object that is not an AnimatedObject2dData.
        /// </summary>
        public override List<string> GetDependencies(object obj)
        {
            AnimatedObject2dData data = (AnimatedObject2dData)obj;
            var results = base.GetDependencies(obj);
            results.Add(typeof(AnimatedObject2dDataReadWriter).AssemblyQualifiedName);
            return results;
        }
    }
}

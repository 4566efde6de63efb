/*
 * Serializes a Scene2d after the base data as background colour, base scene name, camera style,
 * two editor flags, a list of game objects, a list of groups, HUD and music settings, an offset,
 * the playfield path and the spawner flag, in that fixed order. Colours and vectors are split into
 * components, enums are stored as Int32, game objects go through BinaryContentManager.Singleton,
 * and groups are encoded inline with their member keys. As in ParisObjectReadWriter, the Begin and
 * End read and write hooks are forwarded to the scene after the base hooks.
 */
using System;
using System.IO;
using Microsoft.Xna.Framework.Content; 
using Microsoft.Xna.Framework.Input; 
using Microsoft.Xna.Framework.Media; 
using System.Collections.Generic;
using System.Diagnostics.CodeAnalysis;
using CalteRia.System.Localisation;
using CalteRia;
using CalteRia.Graphics.Playfield;
using CalteRia.System;
using CalteRia.System.Input;
using CalteRia.System.AssetPacks;
using CalteRia.Scene;
using CalteRia.Scene.HUD;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;

#pragma warning disable CS0108
#pragma warning disable CS8632


namespace ParisSerializer
{
    public class Scene2dReadWriter : CalteRia.BinaryReadWriter
    {
        public override string LinkedClass()
        {
            return "CalteRia.Scene.Scene2d";
        }

        public override int VERSION
        {
            get
            {
                return 1874108709;
            }
        }

        public override void Read(System.IO.BinaryReader reader, ref object obj)
        {
            if (obj == null)
            {
                obj = new global::CalteRia.Scene.Scene2d();
            }
            base.Read(reader, ref obj);
            global::CalteRia.Scene.Scene2d myObj = (global::CalteRia.Scene.Scene2d)obj;
            // The colour is four single bytes in R, G, B, A order, matching the four byte writes
            // in Write; opaque red, for example, is 255, 0, 0, 255.
            byte BackgroundColor_R = reader.ReadByte();
            byte BackgroundColor_G = reader.ReadByte();
            byte BackgroundColor_B = reader.ReadByte();
            byte BackgroundColor_A = reader.ReadByte();
            myObj.BackgroundColor = new global::Microsoft.Xna.Framework.Color(BackgroundColor_R, BackgroundColor_G, BackgroundColor_B, BackgroundColor_A);
            myObj.BaseScene = reader.ReadString();
            // The Int32 is cast straight to CameraStyle; the C# cast does no range check, so an
            // unknown number gives an undefined enum value instead of an error.
            myObj.CameraType = (global::CalteRia.Scene.GameCamera2d.CameraStyle)reader.ReadInt32();
            myObj.EditorLockBaseScene = reader.ReadBoolean();
            myObj.EditorRenderWithFakePerspective = reader.ReadBoolean();
            {
                // Count-prefixed list; each element is whatever the content manager reads, and it
                // has to be a GameObjectData for the cast to succeed. Elements are appended to the
                // existing GameObject2dList.
                int GameObject2dList_Count = reader.ReadInt32();
                for (int GameObject2dList_i = 0; GameObject2dList_i < GameObject2dList_Count; GameObject2dList_i++)
                {
                    global::CalteRia.Graphics.Playfield.GameObjectData GameObject2dList_value = (global::CalteRia.Graphics.Playfield.GameObjectData)CalteRia.BinaryContentManager.Singleton.Read(reader);
                    myObj.GameObject2dList.Add(GameObject2dList_value);
                }
            }
            {
                int Groups_Count = reader.ReadInt32();
                for (int Groups_i = 0; Groups_i < Groups_Count; Groups_i++)
                {
                    // Groups are read inline, not through the content manager: difficulty, member
                    // count, member keys, name, then type.
                    global::CalteRia.Scene.GameObjectGroup Groups_value = new global::CalteRia.Scene.GameObjectGroup();
                    Groups_value.Difficulty = (global::CalteRia.Game.Data.Difficulty)reader.ReadInt32();
                    Int32 Groups_value_Members_count = reader.ReadInt32();
                    for (int Groups_value_Members_i = 0; Groups_value_Members_i < Groups_value_Members_count; Groups_value_Members_i++)
                    {
                        // Each member exists in the stream only as its Guid key text; every member
                        // therefore comes back with a new default GroupMembership.
                        System.Guid Key = default(System.Guid);
                        // Guid(string) parses the text that Guid.ToString() produced in Write; a
                        // malformed string throws FormatException.
                        Key = new global::System.Guid(reader.ReadString());
                        global::CalteRia.Scene.GameObjectGroup.GroupMembership Value = new global::CalteRia.Scene.GameObjectGroup.GroupMembership();
                        Groups_value.Members.Add(Key, Value);
                    }
                    Groups_value.Name = reader.ReadString();
                    Groups_value.Type = (global::CalteRia.Scene.GameObjectGroup.GroupType)reader.ReadInt32();
                    myObj.Groups.Add(Groups_value);
                }
            }
            // HideHUD and the three strings after it follow the Groups list directly, in the order
            // Write emits them.
            myObj.HideHUD = reader.ReadBoolean();
            myObj.HUDType = reader.ReadString();
            myObj.Music = reader.ReadString();
            myObj.MusicIntro = reader.ReadString();
            // Offset is two floats, X then Y, rebuilt into a Vector2.
            float Offset_x = reader.ReadSingle();
            float Offset_y = reader.ReadSingle();
            myObj.Offset = new global::Microsoft.Xna.Framework.Vector2(Offset_x, Offset_y);
            myObj.PlayfieldPath = reader.ReadString();
            myObj.SpawnerEnabled = reader.ReadBoolean();
        }
        /// <summary>
        /// Scene-level hooks: each one calls the base hook first, then the scene's method of the
        /// same name with the reader or writer.
        /// </summary>
        public override void BeginWrite(System.IO.BinaryWriter writer, object obj)
        {
            base.BeginWrite(writer, obj);
            global::CalteRia.Scene.Scene2d myObj = (global::CalteRia.Scene.Scene2d)obj;
            myObj.BeginWrite(writer);
        }
        public override void EndWrite(System.IO.BinaryWriter writer, object obj)
        {
            base.EndWrite(writer, obj);
            global::CalteRia.Scene.Scene2d myObj = (global::CalteRia.Scene.Scene2d)obj;
            myObj.EndWrite(writer);
        }
        public override void BeginRead(System.IO.BinaryReader reader, ref object obj)
        {
            base.BeginRead(reader, ref obj);
            global::CalteRia.Scene.Scene2d myObj = (global::CalteRia.Scene.Scene2d)obj;
            myObj.BeginRead(reader);
        }
        public override void EndRead(System.IO.BinaryReader reader, ref object obj)
        {
            base.EndRead(reader, ref obj);
            global::CalteRia.Scene.Scene2d myObj = (global::CalteRia.Scene.Scene2d)obj;
            myObj.EndRead(reader);
        }

        public override void Write(System.IO.BinaryWriter writer, object obj, bool writeType)
        {
            base.Write(writer, obj, writeType);
            global::CalteRia.Scene.Scene2d myObj = (global::CalteRia.Scene.Scene2d)obj;
            writer.Write(myObj.BackgroundColor.R);
            writer.Write(myObj.BackgroundColor.G);
            writer.Write(myObj.BackgroundColor.B);
            writer.Write(myObj.BackgroundColor.A);
            writer.Write(myObj.BaseScene == null ? "" : myObj.BaseScene);
            // The enum goes out as its underlying Int32, which the cast in Read turns back.
            writer.Write((Int32)myObj.CameraType);
            writer.Write(myObj.EditorLockBaseScene);
            writer.Write(myObj.EditorRenderWithFakePerspective);
            writer.Write(myObj.GameObject2dList.Count);
            for (int i = 0; i < myObj.GameObject2dList.Count; i++)
            {
                CalteRia.BinaryContentManager.Singleton.Save(writer, myObj.GameObject2dList[i]);
            }
            // For example, one group with difficulty 1, two members, name "G" and type 0 writes
            // the Int32 1, then 1, then 2, two Guid strings, "G" and 0.
            writer.Write(myObj.Groups.Count);
            for (int i = 0; i < myObj.Groups.Count; i++)
            {
                writer.Write((int)myObj.Groups[i].Difficulty);
                writer.Write(myObj.Groups[i].Members.Count);
                // Only the keys are written, so membership values are not stored; the order in
                // which Members enumerates decides the order of keys on disk.
                foreach (var kvp in myObj.Groups[i].Members)
                {
                    writer.Write(kvp.Key.ToString());
                }
                writer.Write(myObj.Groups[i].Name == null ? "" : myObj.Groups[i].Name);
                writer.Write((int)myObj.Groups[i].Type);
            }
            writer.Write(myObj.HideHUD);
            writer.Write(myObj.HUDType == null ? "" : myObj.HUDType);
            writer.Write(myObj.Music == null ? "" : myObj.Music);
            writer.Write(myObj.MusicIntro == null ? "" : myObj.MusicIntro);
            // X and Y as floats, matching the two ReadSingle calls in Read.
            writer.Write(myObj.Offset.X);
            writer.Write(myObj.Offset.Y);
            writer.Write(myObj.PlayfieldPath == null ? "" : myObj.PlayfieldPath);
            writer.Write(myObj.SpawnerEnabled);
        }
        public override System.Collections.Generic.List<string> GetDependencies(object obj)
        {
            global::CalteRia.Scene.Scene2d myObj = (global::CalteRia.Scene.Scene2d)obj;
            List<string> temp = base.GetDependencies(obj);
            temp.Add(typeof(Scene2dReadWriter).AssemblyQualifiedName);
            // Besides this read-writer, the three enum types that are stored as Int32 are added:
            // CameraStyle, Difficulty and GroupType.
            temp.Add(typeof(global::CalteRia.Scene.GameCamera2d.CameraStyle).AssemblyQualifiedName);
            temp.Add(typeof(global::CalteRia.Game.Data.Difficulty).AssemblyQualifiedName);
            temp.Add(typeof(global::CalteRia.Scene.GameObjectGroup.GroupType).AssemblyQualifiedName);
            return temp;
        }
    }
}

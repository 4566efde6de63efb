/*
 * Serializes the instance-level settings of a world map waypoint on top of the
 * AnimatedGameObjectReadWriter data. These are a dimension flag, four marker animation set names
 * with their Vector2 offsets, an editor texture flag, and four unlock types stored as ints. They
 * are written and read only when ParisObject.SerializingScope is All or Instance; under any other
 * scope neither side touches them. Both sides test the same static value, so it must be the same
 * while writing and later reading. Otherwise the reader would expect or skip bytes the writer did
 * not produce.
 */
using Microsoft.Xna.Framework;
using CalteRia;
using Paris.Game.Menu;
using System.IO;

namespace ParisSerializer
{
    public class WorldMapWaypointReadWriter : AnimatedGameObjectReadWriter
    {

        public override string LinkedClass()
        {
            return "Paris.Game.Menu.WorldMapWaypoint";
        }

        public override int VERSION
        {
            get { return -642062334; }
        }

        public override void Read(BinaryReader reader, ref object obj)
        {
            // Unlike the other read-writers here, Read creates no WorldMapWaypoint when obj is
            // null. It passes obj straight to the base, and newObj is whatever that call leaves in
            // obj.
            base.Read(reader, ref obj);
            var newObj = (WorldMapWaypoint)obj;
            // Under any scope other than All or Instance, Read stops after the base data and
            // leaves these properties at their current values.
            if (ParisObject.SerializingScope == GameObjectAttributes.PropertyScope.All ||
                ParisObject.SerializingScope == GameObjectAttributes.PropertyScope.Instance)
            {
                newObj.IsOnDimensionX = reader.ReadBoolean();
                // Each marker is stored as its animation set name followed by its offset as two
                // floats, X then Y. Markers 1 to 4 follow in turn.
                newObj.Marker1AnimationSet = reader.ReadString();
                { float x = reader.ReadSingle(); float y = reader.ReadSingle(); newObj.Marker1Offset = new Microsoft.Xna.Framework.Vector2(x, y); }
                newObj.Marker2AnimationSet = reader.ReadString();
                { float x = reader.ReadSingle(); float y = reader.ReadSingle(); newObj.Marker2Offset = new Microsoft.Xna.Framework.Vector2(x, y); }
                newObj.Marker3AnimationSet = reader.ReadString();
                { float x = reader.ReadSingle(); float y = reader.ReadSingle(); newObj.Marker3Offset = new Microsoft.Xna.Framework.Vector2(x, y); }
                newObj.Marker4AnimationSet = reader.ReadString();
                { float x = reader.ReadSingle(); float y = reader.ReadSingle(); newObj.Marker4Offset = new Microsoft.Xna.Framework.Vector2(x, y); }
                newObj.ShowEditorTextures = reader.ReadBoolean();
                // Unlock types are stored as ints in D, L, R, U order, the same order Write uses.
                newObj.UnlockD = (WorldMapWaypoint.UnlockType)reader.ReadInt32();
                newObj.UnlockL = (WorldMapWaypoint.UnlockType)reader.ReadInt32();
                newObj.UnlockR = (WorldMapWaypoint.UnlockType)reader.ReadInt32();
                newObj.UnlockU = (WorldMapWaypoint.UnlockType)reader.ReadInt32();
            }
        }

        public override void Write(BinaryWriter writer, object obj, bool writeType)
        {
            base.Write(writer, obj, writeType);
            var newObj = (WorldMapWaypoint)obj;
            if (ParisObject.SerializingScope == GameObjectAttributes.PropertyScope.All ||
                ParisObject.SerializingScope == GameObjectAttributes.PropertyScope.Instance)
            {
                writer.Write(newObj.IsOnDimensionX);
                // Null marker names become empty strings because BinaryWriter.Write(string)
                // rejects null.
                writer.Write(newObj.Marker1AnimationSet == null ? "" : newObj.Marker1AnimationSet);
                writer.Write(newObj.Marker1Offset.X);
                writer.Write(newObj.Marker1Offset.Y);
                writer.Write(newObj.Marker2AnimationSet == null ? "" : newObj.Marker2AnimationSet);
                writer.Write(newObj.Marker2Offset.X);
                writer.Write(newObj.Marker2Offset.Y);
                writer.Write(newObj.Marker3AnimationSet == null ? "" : newObj.Marker3AnimationSet);
                writer.Write(newObj.Marker3Offset.X);
                writer.Write(newObj.Marker3Offset.Y);
                writer.Write(newObj.Marker4AnimationSet == null ? "" : newObj.Marker4AnimationSet);
                writer.Write(newObj.Marker4Offset.X);
                writer.Write(newObj.Marker4Offset.Y);
                writer.Write(newObj.ShowEditorTextures);
                writer.Write((int)newObj.UnlockD);
                writer.Write((int)newObj.UnlockL);
                writer.Write((int)newObj.UnlockR);
                writer.Write((int)newObj.UnlockU);
            }
        }

        public override System.Collections.Generic.List<string> GetDependencies(object obj)
        {
            var newObj = (WorldMapWaypoint)obj;
            var objkeys = base.GetDependencies(obj);
            objkeys.Add(typeof(WorldMapWaypointReadWriter).AssemblyQualifiedName);
            // UnlockType is listed because its values are written to the stream as ints.
            objkeys.Add(typeof(WorldMapWaypoint.UnlockType).AssemblyQualifiedName);
            return objkeys;
        }
    }
}

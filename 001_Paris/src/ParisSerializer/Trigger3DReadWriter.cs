/*
 * Serializes a Trigger3D with two zone descriptions after the inherited GameObject2d fields. The
 * Instance block holds the instance zone rectangle, its depth range, the on-screen flag and the
 * list of target ids. The Class block holds the class zone rectangle and depth range. Each block
 * is present only when the static ParisObject.SerializingScope is All or its scope, Instance
 * first, and Read must test them in that same order.
 */
namespace ParisSerializer
{
    public class Trigger3DReadWriter : GameObject2dReadWriter
    {
        public override string LinkedClass()
        {
            return "CalteRia.Gameplay.Trigger3D";
        }

        public override int VERSION { get { return 1220404280; } }

        public override void Read(System.IO.BinaryReader reader, ref object obj)
        {
            if (obj == null)
            {
                obj = new CalteRia.Gameplay.Trigger3D();
            }

            base.Read(reader, ref obj);
            CalteRia.Gameplay.Trigger3D target = (CalteRia.Gameplay.Trigger3D)obj;
            if (CalteRia.ParisObject.SerializingScope == CalteRia.GameObjectAttributes.PropertyScope.All || CalteRia.ParisObject.SerializingScope == CalteRia.GameObjectAttributes.PropertyScope.Instance)
            {
                int InstanceZone_X = reader.ReadInt32();
                int InstanceZone_Y = reader.ReadInt32();
                int InstanceZone_Width = reader.ReadInt32();
                int InstanceZone_Height = reader.ReadInt32();
                // Rectangle as four ints in X, Y, Width, Height order.
                target.InstanceZone = new Microsoft.Xna.Framework.Rectangle(InstanceZone_X, InstanceZone_Y, InstanceZone_Width, InstanceZone_Height);
                float InstanceZoneDepth_Min = reader.ReadSingle();
                float InstanceZoneDepth_Max = reader.ReadSingle();
                // The depth range is two floats, Min then Max; the floats 0.5 and 2 rebuild a
                // Range from 0.5 to 2.
                target.InstanceZoneDepth = new CalteRia.Types.Range(InstanceZoneDepth_Min, InstanceZoneDepth_Max);
                // After this flag come the Targets: a count, then one Guid string per target; each
                // handle is rebuilt from its Guid alone, so nothing else about a target is stored.
                target.OnlyTriggerWhenVisibleOnScreen = reader.ReadBoolean();
                { int sequenceSize__Targets = reader.ReadInt32(); for (int i = 0; i < sequenceSize__Targets; ++i) { CalteRia.GameObject.GameObjectHandle asproperty = new CalteRia.GameObject.GameObjectHandle(); asproperty = new CalteRia.GameObject.GameObjectHandle(new System.Guid(reader.ReadString())); target.Targets.Add(asproperty); } }
            }

            // Class zone data comes after the whole Instance block under All scope.
            if (CalteRia.ParisObject.SerializingScope == CalteRia.GameObjectAttributes.PropertyScope.All || CalteRia.ParisObject.SerializingScope == CalteRia.GameObjectAttributes.PropertyScope.Class)
            {
                int ClassZone_X = reader.ReadInt32();
                int ClassZone_Y = reader.ReadInt32();
                int ClassZone_Width = reader.ReadInt32();
                int ClassZone_Height = reader.ReadInt32();
                target.ClassZone = new Microsoft.Xna.Framework.Rectangle(ClassZone_X, ClassZone_Y, ClassZone_Width, ClassZone_Height);
                float ClassZoneDepth_Min = reader.ReadSingle();
                float ClassZoneDepth_Max = reader.ReadSingle();
                // Same two-float Min, Max layout as the instance depth.
                target.ClassZoneDepth = new CalteRia.Types.Range(ClassZoneDepth_Min, ClassZoneDepth_Max);
            }
        }

        public override void Write(System.IO.BinaryWriter writer, object obj, bool writeType)
        {
            base.Write(writer, obj, writeType);
            CalteRia.Gameplay.Trigger3D target = (CalteRia.Gameplay.Trigger3D)obj;
            if (CalteRia.ParisObject.SerializingScope == CalteRia.GameObjectAttributes.PropertyScope.All || CalteRia.ParisObject.SerializingScope == CalteRia.GameObjectAttributes.PropertyScope.Instance)
            {
                writer.Write(target.InstanceZone.X); writer.Write(target.InstanceZone.Y); writer.Write(target.InstanceZone.Width); writer.Write(target.InstanceZone.Height);
                writer.Write(target.InstanceZoneDepth.Min); writer.Write(target.InstanceZoneDepth.Max);
                writer.Write(target.OnlyTriggerWhenVisibleOnScreen);
                // Only each target's Id is written, as Guid text, in list order; a count of zero
                // writes no strings.
                writer.Write(target.Targets.Count); for (int i = 0; i < target.Targets.Count; ++i) { writer.Write(target.Targets[i].Id.ToString()); }
            }

            if (CalteRia.ParisObject.SerializingScope == CalteRia.GameObjectAttributes.PropertyScope.All || CalteRia.ParisObject.SerializingScope == CalteRia.GameObjectAttributes.PropertyScope.Class)
            {
                writer.Write(target.ClassZone.X); writer.Write(target.ClassZone.Y); writer.Write(target.ClassZone.Width); writer.Write(target.ClassZone.Height);
                // Depth bounds are written as floats exactly as stored, Min first, then Max.
                writer.Write(target.ClassZoneDepth.Min); writer.Write(target.ClassZoneDepth.Max);
            }
        }

        public override System.Collections.Generic.List<string> GetDependencies(object obj)
        {
            CalteRia.Gameplay.Trigger3D target = (CalteRia.Gameplay.Trigger3D)obj;
            System.Collections.Generic.List<string> ret = base.GetDependencies(obj);
            // Adds this reader-writer's type name to the base list.
            ret.Add(typeof(Trigger3DReadWriter).AssemblyQualifiedName);
            return ret;
        }
    }
}

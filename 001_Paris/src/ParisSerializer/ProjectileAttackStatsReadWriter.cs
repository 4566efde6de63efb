/*
 * Serializes ProjectileAttackStats after the AttackStatsReadWriter base has handled its part of
 * the stream. The layout is a Vector3 stored as three singles in X, Y, Z order, then four
 * booleans, another Vector3, a path string, an Int32 pool size and a final Vector3. Read must
 * consume exactly the order Write produces because the layout carries no field tags. Since both
 * methods call the base first, the inherited fields always come before these in the stream.
 */
using Microsoft.Xna.Framework;
using CalteRia;
using System;
using System.Collections.Generic;
using System.IO;
namespace ParisSerializer
{
    public class ProjectileAttackStatsReadWriter : AttackStatsReadWriter
    {
        public override string LinkedClass()
        {
            return "Paris.Game.System.ProjectileAttackStats";
        }

        public override int VERSION
        {
            get { return 718907648; }
        }

        public override void Read(BinaryReader reader, ref object obj)
        {
            if (obj == null)
                obj = new Paris.Game.System.ProjectileAttackStats();
            // The base must read first because Write emits the base's data before this type's
            // fields, and swapping the order would misalign every value below.
            base.Read(reader, ref obj);

            Paris.Game.System.ProjectileAttackStats instancedObj = (Paris.Game.System.ProjectileAttackStats)obj;
            // Vector3 fields are read into locals and then assembled, because the components
            // arrive as three separate four-byte singles, so one vector takes 12 bytes.
            float instancedObj_Acceleration_X = reader.ReadSingle();
            float instancedObj_Acceleration_Y = reader.ReadSingle();
            float instancedObj_Acceleration_Z = reader.ReadSingle();
            instancedObj.Acceleration = new Vector3(instancedObj_Acceleration_X, instancedObj_Acceleration_Y, instancedObj_Acceleration_Z);
            // BinaryWriter stores each boolean as one byte, and reordering these four would
            // silently swap flags rather than fail.
            instancedObj.ApplyGameGravityAndMaxSpeed = reader.ReadBoolean();
            instancedObj.CanFriendlyFire = reader.ReadBoolean();
            instancedObj.CanHurtOwner = reader.ReadBoolean();
            instancedObj.IsProjectileDirFromMaxSpeed = reader.ReadBoolean();
            float instancedObj_MaxSpeed_X = reader.ReadSingle();
            float instancedObj_MaxSpeed_Y = reader.ReadSingle();
            float instancedObj_MaxSpeed_Z = reader.ReadSingle();
            instancedObj.MaxSpeed = new Vector3(instancedObj_MaxSpeed_X, instancedObj_MaxSpeed_Y, instancedObj_MaxSpeed_Z);
            instancedObj.ProjectilePath = (string)(reader.ReadString());
            instancedObj.ProjectilePoolSize = reader.ReadInt32();
            float instancedObj_Speed_X = reader.ReadSingle();
            float instancedObj_Speed_Y = reader.ReadSingle();
            float instancedObj_Speed_Z = reader.ReadSingle();
            instancedObj.Speed = new Vector3(instancedObj_Speed_X, instancedObj_Speed_Y, instancedObj_Speed_Z);


        }

        public override void Write(BinaryWriter writer, object obj, bool writeType)
        {
            base.Write(writer, obj, writeType);
            Paris.Game.System.ProjectileAttackStats instancedObj = (Paris.Game.System.ProjectileAttackStats)obj;
            writer.Write((System.Single)instancedObj.Acceleration.X);
            writer.Write((System.Single)instancedObj.Acceleration.Y);
            writer.Write((System.Single)instancedObj.Acceleration.Z);
            writer.Write((System.Boolean)instancedObj.ApplyGameGravityAndMaxSpeed);
            writer.Write((System.Boolean)instancedObj.CanFriendlyFire);
            writer.Write((System.Boolean)instancedObj.CanHurtOwner);
            writer.Write((System.Boolean)instancedObj.IsProjectileDirFromMaxSpeed);
            writer.Write((System.Single)instancedObj.MaxSpeed.X);
            writer.Write((System.Single)instancedObj.MaxSpeed.Y);
            writer.Write((System.Single)instancedObj.MaxSpeed.Z);
            // A null ProjectilePath becomes an empty string here, and that empty string is what
            // Read hands back.
            writer.Write((System.String)(instancedObj.ProjectilePath == null ? "" : instancedObj.ProjectilePath));
            writer.Write((System.Int32)instancedObj.ProjectilePoolSize);
            writer.Write((System.Single)instancedObj.Speed.X);
            writer.Write((System.Single)instancedObj.Speed.Y);
            writer.Write((System.Single)instancedObj.Speed.Z);

        }

        public override List<string> GetDependencies(object obj)
        {
            Paris.Game.System.ProjectileAttackStats instancedObj = (Paris.Game.System.ProjectileAttackStats)obj;
            List<string> paths = base.GetDependencies(obj);
            // Only this read-writer's type is added, since no enum fields are stored.
            paths.Add(typeof(ProjectileAttackStatsReadWriter).AssemblyQualifiedName);
            return paths;
        }
    }
}

/*
 * Serialises a Paris.Game.Menu.WorldMapVehicle on top of the AnimatedGameObjectReadWriter base,
 * adding an auto-drive flag and a speed. These two values follow the base data only when
 * ParisObject.SerializingScope is Instance or All.
 */
using System.IO;
using System.Collections.Generic;
using Paris;
using CalteRia;
using CalteRia.System;
using static CalteRia.GameObjectAttributes;
using Paris.Game;
using Microsoft.Xna.Framework;

namespace ParisSerializer
{
    public class WorldMapVehicleReadWriter : AnimatedGameObjectReadWriter
    {
        public override string LinkedClass()
        {
            return "Paris.Game.Menu.WorldMapVehicle";
        }

        public override int VERSION
        {
            get { return 1138435108; }
        }

        public override void Read(BinaryReader reader, ref object obj)
        {
            if (obj == null)
            {
                obj = new Paris.Game.Menu.WorldMapVehicle();
            }
            // Base data is read first because Write calls base.Write before its own values.
            base.Read(reader, ref obj);
            Paris.Game.Menu.WorldMapVehicle worldMapVehicle = (Paris.Game.Menu.WorldMapVehicle)obj;
            if (ParisObject.SerializingScope == PropertyScope.Instance || ParisObject.SerializingScope == PropertyScope.All)
            {
                // After the base data the record is one bool byte then a four-byte float, 5 bytes
                // in all.
                worldMapVehicle.AutoDrive = reader.ReadBoolean();
                worldMapVehicle.Speed = reader.ReadSingle();
            }
        }

        public override void Write(BinaryWriter writer, object obj, bool writeType)
        {
            base.Write(writer, obj, writeType);
            Paris.Game.Menu.WorldMapVehicle worldMapVehicle = (Paris.Game.Menu.WorldMapVehicle)obj;
            // This check must match the one in Read, or Read would try to consume bytes that were
            // never written, or skip ones that were.
            if (ParisObject.SerializingScope == PropertyScope.Instance || ParisObject.SerializingScope == PropertyScope.All)
            {
                writer.Write(worldMapVehicle.AutoDrive);
                writer.Write(worldMapVehicle.Speed);
            }
        }

        public override List<string> GetDependencies(object obj)
        {
            Paris.Game.Menu.WorldMapVehicle worldMapVehicle = (Paris.Game.Menu.WorldMapVehicle)obj;
            List<string> dependencyList = base.GetDependencies(obj);
            dependencyList.Add(typeof(WorldMapVehicleReadWriter).AssemblyQualifiedName);
            return dependencyList;
        }
    }
}

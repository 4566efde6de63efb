/*
 * Serialises a Paris.Game.Menu.HowToPlayEvent, storing its player index, input, movement and wait
 * settings after the base BinaryReadWriter data. Read and Write list the twelve properties in one
 * fixed order, and that order is the only thing that tells a reader which value is which. Strings
 * and the EventType enum need conversion on the way out, and every other property maps straight to
 * a BinaryReader/BinaryWriter primitive.
 */
using System;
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
    public class HowToPlayEventReadWriter : BinaryReadWriter
    {
        public override string LinkedClass()
        {
            return "Paris.Game.Menu.HowToPlayEvent";
        }

        public override int VERSION
        {
            get { return 1351513019; }
        }

        public override void Read(BinaryReader reader, ref object obj)
        {
            if (obj == null)
            {
                obj = new Paris.Game.Menu.HowToPlayEvent();
            }
            base.Read(reader, ref obj);
            Paris.Game.Menu.HowToPlayEvent howToPlayEvent = (Paris.Game.Menu.HowToPlayEvent)obj;
            howToPlayEvent.PlayerIndex = reader.ReadInt32();
            // Strings are length-prefixed, so ReadString consumes exactly what Write(string)
            // produced. A null written as an empty string comes back as an empty string, not null.
            howToPlayEvent.PlayerInputAction = reader.ReadString();
            howToPlayEvent.PlayerInputDelay = reader.ReadSingle();
            howToPlayEvent.PlayerInputHoldDuration = reader.ReadSingle();
            howToPlayEvent.PlayerMovementDelay = reader.ReadSingle();
            howToPlayEvent.PlayerMovementStopOnGrab = reader.ReadBoolean();
            howToPlayEvent.PlayerMovementStoppingDistance = reader.ReadSingle();
            howToPlayEvent.PlayerMovementTargetName = reader.ReadString();
            // The Int32 is cast to EventType with no range check, so an unknown number yields an
            // enum value with no named member.
            howToPlayEvent.Type = (Paris.Game.Menu.HowToPlayEvent.EventType)reader.ReadInt32();
            howToPlayEvent.WaitDramaticPauseDuration = reader.ReadSingle();
            howToPlayEvent.WaitDuration = reader.ReadSingle();
            howToPlayEvent.WaitUntilHurt = reader.ReadBoolean();
        }

        public override void Write(BinaryWriter writer, object obj, bool writeType)
        {
            base.Write(writer, obj, writeType);
            Paris.Game.Menu.HowToPlayEvent howToPlayEvent = (Paris.Game.Menu.HowToPlayEvent)obj;
            writer.Write(howToPlayEvent.PlayerIndex);
            // BinaryWriter.Write(string) throws on null, so a null action is stored as an empty
            // string.
            writer.Write(howToPlayEvent.PlayerInputAction == null ? "" : howToPlayEvent.PlayerInputAction);
            writer.Write(howToPlayEvent.PlayerInputDelay);
            writer.Write(howToPlayEvent.PlayerInputHoldDuration);
            writer.Write(howToPlayEvent.PlayerMovementDelay);
            writer.Write(howToPlayEvent.PlayerMovementStopOnGrab);
            writer.Write(howToPlayEvent.PlayerMovementStoppingDistance);
            writer.Write(howToPlayEvent.PlayerMovementTargetName == null ? "" : howToPlayEvent.PlayerMovementTargetName);
            // The enum is stored as its underlying Int32 value.
            writer.Write((int)howToPlayEvent.Type);
            writer.Write(howToPlayEvent.WaitDramaticPauseDuration);
            writer.Write(howToPlayEvent.WaitDuration);
            writer.Write(howToPlayEvent.WaitUntilHurt);
        }

        public override List<string> GetDependencies(object obj)
        {
            Paris.Game.Menu.HowToPlayEvent howToPlayEvent = (Paris.Game.Menu.HowToPlayEvent)obj;
            List<string> dependencyList = base.GetDependencies(obj);
            dependencyList.Add(typeof(HowToPlayEventReadWriter).AssemblyQualifiedName);
            // EventType is listed because its values are written into the stream as integers.
            dependencyList.Add(typeof(Paris.Game.Menu.HowToPlayEvent.EventType).AssemblyQualifiedName);
            return dependencyList;
        }
    }
}

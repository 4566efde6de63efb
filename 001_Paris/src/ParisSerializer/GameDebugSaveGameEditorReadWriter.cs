/*
 * Serialises a Paris.Game.Menu.GameDebugSaveGameEditor by handing all reading and writing to
 * DebugSaveGameEditorReadWriter and adding no fields of its own. It also reports itself as a
 * dependency.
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
    public class GameDebugSaveGameEditorReadWriter : DebugSaveGameEditorReadWriter
    {
        public override string LinkedClass()
        {
            return "Paris.Game.Menu.GameDebugSaveGameEditor";
        }

        public override int VERSION
        {
            get { return 104601627; }
        }

        public override void Read(BinaryReader reader, ref object obj)
        {
            // A null target is replaced with a new editor so base.Read has an object to fill. An
            // instance the caller passes in is filled in place.
            if (obj == null)
            {
                obj = new Paris.Game.Menu.GameDebugSaveGameEditor();
            }
            base.Read(reader, ref obj);
            Paris.Game.Menu.GameDebugSaveGameEditor debugSaveGameEditor = (Paris.Game.Menu.GameDebugSaveGameEditor)obj;
        }

        public override void Write(BinaryWriter writer, object obj, bool writeType)
        {
            base.Write(writer, obj, writeType);
            Paris.Game.Menu.GameDebugSaveGameEditor debugSaveGameEditor = (Paris.Game.Menu.GameDebugSaveGameEditor)obj;
        }

        public override List<string> GetDependencies(object obj)
        {
            Paris.Game.Menu.GameDebugSaveGameEditor debugSaveGameEditor = (Paris.Game.Menu.GameDebugSaveGameEditor)obj;
            List<string> dependencyList = base.GetDependencies(obj);
            // The base list comes first, then this read-writer's assembly-qualified type name.
            dependencyList.Add(typeof(GameDebugSaveGameEditorReadWriter).AssemblyQualifiedName);
            return dependencyList;
        }
    }
}

/*
 * Serializes the tiling settings of a TiledAnimatedObjectControl on top of the
 * AnimatedObjectControl read-writer. Read and Write each process the inherited data first. The
 * control's three vectors are handled only when ParisObject.SerializingScope is All or Instance.
 * Each vector is stored as X then Y, in the order Repeat, ScrollSpeed, TileOffset.
 */
using System.Collections.Generic;
using System.IO;
using CalteRia.Menu.Control;

namespace ParisSerializer
{
    /// <summary>
    /// Used to read/write TiledAnimatedObjectControl
    /// </summary>
    public class TiledAnimatedObjectControlReadWriter : AnimatedObjectControlReadWriter
    {
        public override string LinkedClass()
        {
            return "CalteRia.Menu.Control.TiledAnimatedObjectControl";
        }

        public override int VERSION { get { return -780599105; } }

        public override void Read(BinaryReader reader, ref object obj)
        {
            // With no object supplied, a new control is created so base.Read and the reads below
            // share one instance.
            if (obj == null)
                obj = new CalteRia.Menu.Control.TiledAnimatedObjectControl();
            base.Read(reader, ref obj);
            CalteRia.Menu.Control.TiledAnimatedObjectControl paris_tiledControl = ((CalteRia.Menu.Control.TiledAnimatedObjectControl)obj);


            // The scope must match what it was when the data was written; otherwise these six
            // floats are skipped on one side only.
            if (CalteRia.ParisObject.SerializingScope == CalteRia.GameObjectAttributes.PropertyScope.All || CalteRia.ParisObject.SerializingScope == CalteRia.GameObjectAttributes.PropertyScope.Instance)
            {
                // Left-to-right argument evaluation gives X before Y for each vector. The three
                // vectors come to six floats, or 24 bytes, matching Write.
                paris_tiledControl.@Repeat = new Microsoft.Xna.Framework.Vector2((float)reader.ReadSingle(), (float)reader.ReadSingle());
                paris_tiledControl.@ScrollSpeed = new Microsoft.Xna.Framework.Vector2((float)reader.ReadSingle(), (float)reader.ReadSingle());
                paris_tiledControl.@TileOffset = new Microsoft.Xna.Framework.Vector2((float)reader.ReadSingle(), (float)reader.ReadSingle());
            }
        }

        public override void Write(BinaryWriter writer, object obj, bool writeType)
        {
            base.Write(writer, obj, writeType);
            CalteRia.Menu.Control.TiledAnimatedObjectControl paris_tiledControl = ((CalteRia.Menu.Control.TiledAnimatedObjectControl)obj);


            // Writes Repeat, ScrollSpeed and TileOffset as X/Y float pairs, in the order Read
            // expects.
            if (CalteRia.ParisObject.SerializingScope == CalteRia.GameObjectAttributes.PropertyScope.All || CalteRia.ParisObject.SerializingScope == CalteRia.GameObjectAttributes.PropertyScope.Instance)
            {
                writer.Write(paris_tiledControl.@Repeat.X);
                writer.Write(paris_tiledControl.@Repeat.Y);
                writer.Write(paris_tiledControl.@ScrollSpeed.X);
                writer.Write(paris_tiledControl.@ScrollSpeed.Y);
                writer.Write(paris_tiledControl.@TileOffset.X);
                writer.Write(paris_tiledControl.@TileOffset.Y);

            }
        }

        public override List<string> GetDependencies(object obj)
        {
            CalteRia.Menu.Control.TiledAnimatedObjectControl paris_tiledControl = ((CalteRia.Menu.Control.TiledAnimatedObjectControl)obj);
            List<string> dependencies = base.GetDependencies(obj);
            
            // Adds this read-writer's assembly-qualified name to the list from
            // AnimatedObjectControlReadWriter.
            dependencies.Add(typeof(TiledAnimatedObjectControlReadWriter).AssemblyQualifiedName);

            return dependencies;
        }
    }

}

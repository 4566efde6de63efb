namespace ParisSerializer
{
    using Microsoft.Xna.Framework;
    using Paris;
    using CalteRia;
    using CalteRia.Game;
    using CalteRia.Game.Data;
    using CalteRia.Graphics;
    using CalteRia.Graphics.Animations;
    using CalteRia.Graphics.Actor;
    using CalteRia.Graphics.Sprites;
    using Paris.Game.Actor;
    using Paris.Game.Behavior;
    using Paris.Game.Camera;
    using Paris.Game.Equipment;
    using Paris.Game.HitData;
    using Paris.Game.Screen;
    using Paris.Game.Scrolling;
    using Paris.Game.Servicables.EnvironmentInteractions;
    using Paris.Game.Servicables.EnvironmentInteractions.GroundPropertyTileData;
    using Paris.Game.Servicables.HitComponents;
    using Paris.Game.Servicables.HorfixDoOnCriteria;
    using Paris.Game.Servicables.RemoteConfigInformationProviders;
    using Paris.Game.Servicables.Sleepyfix;
    using Paris.Game.Servicables.StateInfo;
    using Paris.Libraries;
    using Paris.Libraries.Serialization;
    using ParisPreprocessor.Clientside;
    using System.Collections.Generic;
    using System.IO;
    using WitchCurse;


    /// <summary>
    /// Handler for Leonardo. It stores nothing beyond what PlayerReadWriter stores, so its stream
    /// layout is exactly the player layout.
    /// </summary>
    public class LeonardoReadWriter : PlayerReadWriter
    {
        public override string LinkedClass()
        {
            return "Paris.Game.Actor.Leonardo";
        }

        public override int VERSION => -1870855937;

        /// <summary>
        /// A null obj gets a fresh Leonardo before the base read fills it. Callers may therefore
        /// pass null or an existing instance to populate.
        /// </summary>
        public override void Read(BinaryReader reader, ref object obj)
        {
            if (obj == null)
            {
                obj = new Leonardo();
            }

            base.Read(reader, ref obj);
            Leonardo real = (Leonardo)obj;
        }

        public override void Write(BinaryWriter writer, object obj, bool writeType)
        {
            base.Write(writer, obj, writeType);
            Leonardo real = (Leonardo)obj;
        }

        /// <summary>
        /// Appends this handler after the entries of the base chain, so the list runs from the most
        /// general handler to this one.
        /// </summary>
        public override List<string> GetDependencies(object obj)
        {
            Leonardo real = (Leonardo)obj;

            List<string> result = base.GetDependencies(obj);
            result.Add(typeof(LeonardoReadWriter).AssemblyQualifiedName);

            return result;
        }
    }
}

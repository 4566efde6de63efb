/*
 * Handles a SurvivalSpawnPortal by deferring entirely to SurvivalPortalReadWriter, so its stream
 * layout is exactly the parent's, with no extra fields.
 */
using CalteRia;
using CalteRia.GameObject;
using static CalteRia.GameObjectAttributes;
using Paris.Game.Actor;
using System.IO;
using System.Collections.Generic;

namespace ParisSerializer
{
  public class SurvivalSpawnPortalReadWriter : SurvivalPortalReadWriter
  {
    /// <summary>
    /// The name of the class this ReadWriter is linked with
    /// </summary>
    /// <returns>String that holds the fully qualified class name</returns>
    public override string LinkedClass()
    {
      return "Paris.Game.Actor.SurvivalSpawnPortal";
    }

    public override int VERSION     
    { 
      get 
      { return 1374785748; }
    }

    public override void Read(BinaryReader reader, ref object obj)
    {
      if (obj == null)
      {
        // Without this step, SurvivalPortalReadWriter.Read would see null and create a plain
        // SurvivalPortal, and the cast after base.Read would fail.
        obj = new SurvivalSpawnPortal();
      }

      base.Read(reader, ref obj);
      SurvivalSpawnPortal SurvivalSpawnPortalInstance = (SurvivalSpawnPortal)obj;
    }

    public override void Write(BinaryWriter writer, object obj, bool writeType)
    {
      // All data comes from the parent; any field added later must be written here and read in
      // Read at the same point.
      base.Write(writer, obj, writeType);
      SurvivalSpawnPortal SurvivalSpawnPortalInstance = (SurvivalSpawnPortal)obj;
    }

    public override List<string> GetDependencies(object obj)
    {
      SurvivalSpawnPortal SurvivalSpawnPortalInstance = (SurvivalSpawnPortal)obj;

      List<string> Dependencies = base.GetDependencies(obj);
      // The list ends with SurvivalPortalReadWriter's entry followed by this one.
      Dependencies.Add(typeof(SurvivalSpawnPortalReadWriter).AssemblyQualifiedName);

      return Dependencies;
    }
  }
}

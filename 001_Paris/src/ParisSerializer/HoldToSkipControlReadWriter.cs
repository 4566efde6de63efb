/*
 * Serializes a HoldToSkipControl by relying entirely on the MenuObjectReadWriter base: it adds no
 * fields of its own, so its stream layout is exactly the base layout, and Read only supplies a
 * fresh instance when handed null before the base fills it.
 */
using System.Collections.Generic;
using System.IO;

namespace ParisSerializer;


/// <summary>
/// Serializer for CalteRia.Menu.Control.HoldToSkipControl.
/// </summary>

//Structure:
//	MenuObjectReadWriter
public class HoldToSkipControlReadWriter : MenuObjectReadWriter
{	

	public override string LinkedClass()
	{
		return "CalteRia.Menu.Control.HoldToSkipControl";
	}

	public override int VERSION
	{
		get
		{
			return 286365220;
		}
	}

    public override void Read(BinaryReader reader, ref object obj)
    {
        if (obj == null)
            obj = new CalteRia.Menu.Control.HoldToSkipControl();

        base.Read(reader, ref obj);

        CalteRia.Menu.Control.HoldToSkipControl myObj = (CalteRia.Menu.Control.HoldToSkipControl)obj;
    }
    public override void Write(BinaryWriter writer, object obj, bool writeType)
    {
        base.Write(writer, obj, writeType);

        CalteRia.Menu.Control.HoldToSkipControl myObj = (CalteRia.Menu.Control.HoldToSkipControl)obj;
    }

    public override List<string> GetDependencies(object obj)
    {
        CalteRia.Menu.Control.HoldToSkipControl myObj = (CalteRia.Menu.Control.HoldToSkipControl)obj;

        List<string> deps = base.GetDependencies(obj);
        // The base's list is extended in place with this serializer's assembly-qualified name, so
        // callers get the base entries followed by this one.
        deps.Add(typeof(HoldToSkipControlReadWriter).AssemblyQualifiedName);
        

        return deps;
    }
    
}

/*
 * Stores a ParticleFXSystemDefinition as Delay (float), Path (string) and TimeLimit (float) after
 * the BinaryReadWriter part. Read and Write mirror each other's order, and Read creates the object
 * when obj is null.
 */
using CalteRia.Game.Data;
using CalteRia;

namespace ParisSerializer
{
	public class ParticleFXSystemDefinitionReadWriter : BinaryReadWriter
	{
		public override string LinkedClass() { return typeof(ParticleFXSystemDefinition).FullName; }
		public override int VERSION { get { return -645828908; } }

		public override void Read(System.IO.BinaryReader reader, ref object obj)
		{
			if (obj == null) obj = new ParticleFXSystemDefinition();
			base.Read(reader, ref obj);
			ParticleFXSystemDefinition particle_f_x_system_definition = obj as ParticleFXSystemDefinition;
			particle_f_x_system_definition.Delay = reader.ReadSingle();
			// If Path was null at save time, it reads back as an empty string, because Write
			// substitutes "".
			particle_f_x_system_definition.Path = reader.ReadString();
			particle_f_x_system_definition.TimeLimit = reader.ReadSingle();
		}

		public override void Write(System.IO.BinaryWriter writer, object obj, bool writeType = true)
		{
			base.Write(writer, obj, writeType);
			ParticleFXSystemDefinition particle_f_x_system_definition = obj as ParticleFXSystemDefinition;
			writer.Write(particle_f_x_system_definition.Delay);
			// BinaryWriter.Write(string) rejects null, hence the "" substitution. The string is
			// length-prefixed, which lets Read find where TimeLimit starts.
			writer.Write(particle_f_x_system_definition.Path == null ? "" : particle_f_x_system_definition.Path);
			writer.Write(particle_f_x_system_definition.TimeLimit);
		}

		public override System.Collections.Generic.List<string> GetDependencies(object obj)
		{
			ParticleFXSystemDefinition particle_f_x_system_definition = obj as ParticleFXSystemDefinition;
			System.Collections.Generic.List<string> dependencyList = base.GetDependencies(obj);
			dependencyList.Add(typeof(ParticleFXSystemDefinitionReadWriter).AssemblyQualifiedName);
			return dependencyList;
		}
	}
}

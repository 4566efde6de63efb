/*
 * Serializes a list of player mutations as an Int32 count followed by each item, written and read
 * through BinaryContentManager.Singleton rather than field by field. Read casts every returned
 * item back to PlayerMutationInfo and appends it to t.Items, so the list's layout depends on
 * whichever routine the content manager uses for those items.
 */
using System;
using System.Collections.Generic;
using System.IO;
using Microsoft.Xna.Framework;
using Paris;
using CalteRia;

namespace ParisSerializer
{
	public class PlayerMutationListReadWriter : BinaryReadWriter
	{
		public override string LinkedClass()
		{
			return "Paris.Game.Data.PlayerMutationList"; 
		}
		
		public override int VERSION
		{
			get { return unchecked((int)532209237); }
		}
		
		public override void Read(BinaryReader reader, ref object obj)
		{
			if(obj == null)
			{
				obj = new Paris.Game.Data.PlayerMutationList();
			}
			base.Read(reader, ref obj);

			Paris.Game.Data.PlayerMutationList t = (Paris.Game.Data.PlayerMutationList)obj;
		// A count of zero or less reads no items, and entries already in t.Items are kept because
		// Add appends.
		int ItemsKey = reader.ReadInt32();
		for(int iItems = 0; iItems < ItemsKey; iItems++)
		{
			// The cast throws InvalidCastException if the content manager returns another type.
			Paris.Game.Data.PlayerMutationInfo Items = (Paris.Game.Data.PlayerMutationInfo)(BinaryContentManager.Singleton.Read(reader));
			t.Items.Add(Items);
			}
		}
		
		public override void Write(BinaryWriter writer, object obj, bool writeType)
		{
			base.Write(writer, obj, writeType);
			Paris.Game.Data.PlayerMutationList t = (Paris.Game.Data.PlayerMutationList)obj;
		writer.Write(t.Items.Count);
		for(int i = 0; i < t.Items.Count; i++)
		{
			// For three items the stream holds the Int32 3 followed by three entries, each in
			// whatever form the content manager writes.
			BinaryContentManager.Singleton.Save(writer, t.Items[i], null);
		}
		}
		
		public override List<string> GetDependencies(object obj)
		{
			Paris.Game.Data.PlayerMutationList t = (Paris.Game.Data.PlayerMutationList)obj;
			List<string> dependencies = base.GetDependencies(obj);
			dependencies.Add(typeof(PlayerMutationListReadWriter).AssemblyQualifiedName);
			return dependencies;
		}
	}
}

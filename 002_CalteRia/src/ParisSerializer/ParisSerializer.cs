/*
 * Three BinaryReadWriter subclasses that store a string-to-int dictionary, a list of string lists
 * and a list of strings as an Int32 count followed by their items, each naming through LinkedClass
 * the runtime type it handles.
 */
using System;
using System.IO;
using System.Collections.Generic;
using CalteRia;
using Microsoft.Xna.Framework;

namespace ParisSerializer
{

    public class DisctionaryStringIntSerializer : BinaryReadWriter
    {
        public override string LinkedClass()
        {
            // Names the generic type this serializer handles, in the runtime's type-name form.
            return "System.Collections.Generic.Dictionary`2[[System.String],[System.Int32]]";
        }

        /// <summary>
        /// Appends to the dictionary passed in, creating one when obj is null; Dictionary.Add
        /// throws if a read key is already present, including keys the passed-in dictionary held
        /// before.
        /// </summary>
        public override void Read(BinaryReader reader, ref object obj)
        {
            if (obj == null)
                obj = new Dictionary<string, int>();

            Dictionary<string, int> tDictionary = (Dictionary<string, int>)obj;

            int tCount = reader.ReadInt32();

            for (int i = 0; i < tCount; i++)
            {
                string tKey = reader.ReadString();
                int tValue = reader.ReadInt32();
                tDictionary.Add(tKey, tValue);
            }
        }

        public override void Write(BinaryWriter writer, object obj, bool writeType)
        {
            base.Write(writer, obj, writeType);

            Dictionary<string, int> tDictionary = (Dictionary<string, int>)obj;
            // Layout is the count, then for each pair a length-prefixed string and a four-byte
            // int; for {"a": 3} that is 1, "a", 3.
            writer.Write(tDictionary.Count);

            foreach (KeyValuePair<string, int> pair in tDictionary)
            {
                writer.Write(pair.Key);
                writer.Write(pair.Value);
            }
        }
    }

	public class ListListStringSerializer : BinaryReadWriter
	{
		public override string LinkedClass()
		{
			return "System.Collections.Generic.List`1[System.Collections.Generic.List`1[System.String]]";
		}

		public override void Read(BinaryReader reader, ref object obj)
		{
			if (obj == null)
				obj = new List<List<string>>();
			
			List<List<string>> tList = (List<List<string>>)obj;
			
			int tCount = reader.ReadInt32();

			for (int i = 0; i < tCount; i++)
			{
				List<string> tList2 = new List<string>();

				// Each inner list carries its own count, so [["x"], []] is stored as 2, 1, "x", 0
				// and read back as two new inner lists.
				int tCount2 = reader.ReadInt32();

				for (int j = 0; j < tCount2; j++)
					tList2.Add(reader.ReadString());

				tList.Add(tList2);
			}
		}

		public override void Write(BinaryWriter writer, object obj, bool writeType)
		{
			base.Write(writer, obj, writeType);

			List<List<string>> tList = (List<List<string>>)obj;
			writer.Write(tList.Count);

			foreach (List<string> tList2 in tList)
			{
				writer.Write(tList2.Count);

				foreach (string s in tList2)
					writer.Write(s);
			}
		}
	}

	public class ListStringSerializer : BinaryReadWriter
	{
		public override string LinkedClass()
		{
			return "System.Collections.Generic.List`1[[System.String]]";
		}
	
		/// <summary>
		/// Like the other readers, this adds to an existing list rather than replacing its
		/// contents.
		/// </summary>
		public override void Read(BinaryReader reader, ref object obj)
		{
			if (obj == null)
				obj = new List<string>();
			
			List<string> tList = (List<string>)obj;
			
			int tCount = reader.ReadInt32();

			for (int i = 0; i < tCount; i++)
			{
				tList.Add(reader.ReadString());
			}
		}

		public override void Write(BinaryWriter writer, object obj, bool writeType)
		{
			base.Write(writer, obj, writeType);

			List<string> tList = (List<string>)obj;
			writer.Write(tList.Count);

			foreach (string s in tList)
				writer.Write(s);
		}
	}
}

/*
 * Keeps one shared registry of BinaryReadWriter instances, keyed by their own type, and uses it to
 * turn objects into binary files and back. Readers are registered by reflection: in editor mode
 * from every assembly ContextManager lists, and on lookup from the loaded assembly named
 * Helpers.PROJECT_NAME. Saving picks a writer and writes that writer's full type name followed by
 * its payload. Loading reads that name back to pick the same writer, so both sides must agree on
 * writer type names. Load and the file-based Save switch ParisObject.SerializingScope to Class
 * while they run and put the old scope back afterwards.
 */
using System.IO;
using System.Collections.Generic;
using System;
using System.Linq;

using Paris;
using CalteRia.Context;
using CalteRia.Audio;
using System.Xml.Serialization;
using CalteRia.Scene;
using CalteRia.GameObject;
using System.Diagnostics.SymbolStore;
using System.Reflection;
using CalteRia.System.Helper;

namespace CalteRia
{
    public class BinaryContentManager
    {
        /// <summary>
        /// One instance per BinaryReadWriter subclass, keyed by that subclass's Type; a type is
        /// added at most once, so every lookup shares the same instance and any state it holds
        /// until Reset.
        /// </summary>
        Dictionary<Type, BinaryReadWriter> _readWriters = new Dictionary<Type, BinaryReadWriter>();
        /// <summary>
        /// Stays null until the assembly named Helpers.PROJECT_NAME is found, so
        /// LoadParisSerializers repeats its scan on each call until then.
        /// </summary>
        Assembly _parisSerializerAssembly = null;

        static BinaryContentManager _singleton;
        public BinaryContentManager()
        {
            if (ContextManager.Singleton.EditorMode)
            {
                Assembly[] resourcesAssemblies = ContextManager.GetAssemblyList();
                foreach (Assembly assembly in resourcesAssemblies)
                {
                    AddAssemblyReadWriters(assembly);
                }
            }
        }

        public static BinaryContentManager Singleton
        {
            // Created lazily on first access; the constructor reads
            // ContextManager.Singleton.EditorMode, so that context has to exist first.
            get { if (_singleton == null) _singleton = new BinaryContentManager(); return _singleton; }
        }

        public void Reset()
        {
            // Forwards Reset to every registered reader without removing any of them from the
            // registry.
            foreach (BinaryReadWriter reader in _readWriters.Values)
            {
                reader.Reset();
            }
        }

        void AddAssemblyReadWriters(Assembly asm)
        {
            // Each loadable subclass of BinaryReadWriter is instantiated through its parameterless
            // constructor; types already registered are skipped, so running this twice for one
            // assembly adds nothing.
            foreach (Type type in Helpers.GetLoadableTypes(asm))
            {
                if (!_readWriters.ContainsKey(type))
                    if (type.IsSubclassOf(typeof(BinaryReadWriter)))
                        _readWriters.Add(type, (BinaryReadWriter)Activator.CreateInstance(type));
            }
        }

        void LoadParisSerializers()
        {
            if (_parisSerializerAssembly == null)
            {
                // Any exception while scanning or registering is caught and dropped, leaving the
                // readers already registered in place.
                try
                {
                    // Get a list of assemblies
                    Assembly[] assemblies = AppDomain.CurrentDomain.GetAssemblies();

                    foreach (Assembly a in assemblies)
                    {
                        // The loaded assembly named PROJECT_NAME is used.
                        if (a.GetName().Name == Helpers.PROJECT_NAME)
                        {
                            _parisSerializerAssembly = a;
                            break;
                        }
                    }

                    // Use the assembly
                    AddAssemblyReadWriters(_parisSerializerAssembly);
                }
                catch (Exception e)
                {

                }

            }

        }


        public object Load(Stream stream)
        {
            object ret = null;
            using (MemoryStream ms = new MemoryStream())
            {
                // Copy to a memory stream; have to do this
                // or we could break the next reader
                stream.CopyTo(ms);
                // Rewind so reading starts at the first copied byte rather than at the end left by
                // CopyTo.
                ms.Position = 0;

                using (BinaryReader reader = new BinaryReader(ms))
                {
                    GameObjectAttributes.PropertyScope oldScope = ParisObject.SerializingScope;
                    // Class scope is in force for the whole nested read, and the previous scope is
                    // put back once Read returns.
                    ParisObject.SerializingScope = GameObjectAttributes.PropertyScope.Class;
                    ret = Read(reader);
                    ParisObject.SerializingScope = oldScope;
                }
            }

            return ret;
        }

        public object Read(BinaryReader reader)
        {
            object t = null;

            // The data must begin with the writer type name that BinaryReadWriter.Write emits when
            // writeType is true.
            BinaryReadWriter readWriter = ReadTypeReader(reader);

            // t is passed in as null, and the method returns whatever the reader leaves in it
            // after Read and then EndRead.
            readWriter.Read(reader, ref t);
            readWriter.EndRead(reader, ref t);

            return t;
        }

        public BinaryReadWriter FindReadWriterForClassType(Type t)
        {
            LoadParisSerializers();
            // Linear scan that matches LinkedType exactly, so a reader for a base class is not
            // returned for a derived object; the first match in dictionary order wins, and null
            // means there is none.
            foreach (BinaryReadWriter brw in _readWriters.Values)
            {
                if (brw.LinkedType() == t)
                {
                    return brw;
                }
            }

            return null;
        }

        public BinaryReadWriter ReadTypeReader(BinaryReader reader)
        {
            LoadParisSerializers();
            string fname = reader.ReadString();

            // The name is resolved through Helpers.GetType first and then inside the project
            // assembly; an unresolved name throws, reporting the reader count and whether that
            // assembly was found.
            Type fType = Helpers.GetType(fname);
            if (fType == null && _parisSerializerAssembly != null)
                fType = _parisSerializerAssembly.GetType(fname);

            if (fType != null)
            {
                return FindCreateReadWriter(fType);
            }
            else
                throw new NotImplementedException($"Reader for type {fname} not found. {_readWriters.Count} readers loaded. Assembly present={_parisSerializerAssembly != null}");
        }


        public List<string> Save(string filename, object obj, Type binaryWriterType)
        {
            string resultFileName = Path.GetDirectoryName(filename) + Path.DirectorySeparatorChar + Path.GetFileNameWithoutExtension(filename) + ".pbn";

            if (!Directory.Exists(Path.GetDirectoryName(resultFileName)))
            {
                Directory.CreateDirectory(Path.GetDirectoryName(resultFileName));
            }
            else
            {
                // The old file is deleted because File.OpenWrite does not truncate, and a shorter
                // write over a longer file would otherwise leave stale bytes at its end.
                if (File.Exists(resultFileName))
                {
                    File.Delete(resultFileName);
                }
            }

            BinaryReadWriter readWriter = null;
            List<string> deps = new List<string>();

            // Without an explicit writer type, the object's runtime type picks the writer; with
            // one, that writer is created on demand if it is not yet registered.
            if (binaryWriterType == null)
                readWriter = FindReadWriterForClassType(obj.GetType());
            else
                readWriter = FindCreateReadWriter(binaryWriterType);

            if (readWriter != null)
            {
                GameObjectAttributes.PropertyScope oldScope = ParisObject.SerializingScope;
                ParisObject.SerializingScope = GameObjectAttributes.PropertyScope.Class;
                using (BinaryWriter writer = new BinaryWriter(File.OpenWrite(resultFileName)))
                {
                    readWriter.Write(writer, obj, true);
                    readWriter.EndWrite(writer, obj);

                    deps = readWriter.GetDependencies(obj);
                    // Empty dependency names are dropped before the list goes back to the caller.
                    deps.RemoveAll(x => x == "");
                }
                ParisObject.SerializingScope = oldScope;

            }
            else
            {
                throw new NotSupportedException(obj.GetType().ToString() + " no way to binarize.");
            }

            return deps;
        }

        /// <summary>
        /// Stream variant for nested writes: it leaves SerializingScope unchanged, does not throw,
        /// and writes nothing when no writer is found.
        /// </summary>
        public void Save(BinaryWriter writer, object obj, Type binaryWriterType = null)
        {
            BinaryReadWriter readWriter = null;
            if (binaryWriterType == null)
                readWriter = FindReadWriterForClassType(obj.GetType());
            else
                readWriter = FindCreateReadWriter(binaryWriterType);

            if (readWriter != null)
            {
                readWriter.Write(writer, obj, true);
                readWriter.EndWrite(writer, obj);
            }
        }

        public BinaryReadWriter FindCreateReadWriter(Type binaryWriterType)
        {
            LoadParisSerializers();

            // Unregistered writer types are created and kept, so the type needs a parameterless
            // constructor and must derive from BinaryReadWriter for the cast to succeed.
            if (!_readWriters.ContainsKey(binaryWriterType))
                _readWriters.Add(binaryWriterType, (BinaryReadWriter)Activator.CreateInstance(binaryWriterType));

            if (_readWriters.ContainsKey(binaryWriterType))
                return _readWriters[binaryWriterType];
            else
                throw new NotImplementedException($"Type {binaryWriterType.FullName} not found. {_readWriters.Count} readers loaded. Assembly present={_parisSerializerAssembly != null}");
        }
    }
}

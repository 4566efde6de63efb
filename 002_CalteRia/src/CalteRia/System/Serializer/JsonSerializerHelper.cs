using System;
using System.IO;
using System.Reflection;

using CalteRia.Context;
using Paris.System.Helper;

namespace CalteRia.System.Serializer
{
	/// <summary>
	/// Contains methods to serialize/deserialize Json from/to classes.
	/// </summary>
	public static class JsonSerializerHelper
	{
        #region Variables  

        /// <summary>
        /// Created on first use by Init; every public method calls Init before using it, so callers
        /// never see it null.
        /// </summary>
        private static IJsonSerialiser _serializer = null;

        #endregion

        #region Methods

        /// <summary>
        /// Write class instance to file
        /// </summary>
        /// <param name="obj">Your object instance</param>
        /// <param name="path">where to write it</param>
        /// <returns>true if success, false otherwise</returns>
        public static bool Serialize(object obj, string path)
		{
			// preprocess path
			path = ValidateJsonPath(path, true);

            // An existing file at the target path is removed before File.Create opens a new one in
            // its place.
            if (File.Exists(path))
            {
                File.Delete(path);
            }

            // open file
            FileStream fs = File.Create(path);

			if (fs != null)
			{
				// init
				Init();

				// use serializer to write & close stream
				bool b = _serializer.Serialize(obj, fs);
				fs.Close();

				// Unloads the content manager's entry for this file so stale cached data is not
				// kept, keyed by the path with its extension removed. For example,
				// 'Data/save.json' becomes 'Data/save' before it is made relative.
				ContextManager.Singleton.UnloadContent(PathManager.GetContentManagerRelativePath(Path.ChangeExtension(path,null)));

				return b;
			}

			return false;
		}

		/// <summary>
		/// Read file and init new class instance with data
		/// </summary>
		/// <param name="obj">output object</param>
		/// <param name="path">source file</param>
		/// <param name="canThrow">should throw exception if any serializer error happen?</param>
		/// <returns>true if success, false otherwise</returns>
		public static bool Deserialize(out object obj, string path, bool canThrow = false)
		{
			// preprocess path
			path = ValidateJsonPath(path, false);

			// A missing file returns false and sets obj to null instead of throwing.
			if (File.Exists(path))
			{
				// open file
				FileStream fs = File.Open(path, FileMode.Open, FileAccess.Read, FileShare.Read);
				
				if (fs != null)
				{
					// use serializer to read & close stream
					bool b = Deserialize(out obj, fs, canThrow);
					fs.Close();

					return b;
				}
			}

			obj = null;
			return false;
		}

		/// <summary>
		/// Read file and populate existing object with data
		/// </summary>
		/// <param name="obj">output object</param>
		/// <param name="path">source file</param>
		/// <returns></returns>
		public static bool Populate(object obj, string path)
		{
			// preprocess path
			path = ValidateJsonPath(path, false);

			// open file
			FileStream fs = File.Open(path, FileMode.Open, FileAccess.Read, FileShare.Read);
			// There is no existence check here, so a missing file makes File.Open throw instead of
			// returning false.
			if (fs != null)
			{
				// use serializer to read & close stream
				bool b = Populate(obj, fs);
				fs.Close();

				return b;
			}
			else
			{
				obj = null;
				return false;
			}
		}

        /// <summary>
        /// Write class instance to stream
        /// </summary>
        /// <param name="obj">Your object instance</param>
        /// <param name="stream">where to write it</param>
        /// <returns>true if success, false otherwise</returns>
        public static bool Serialize(object obj, Stream stream)
        {
            Init();
            return _serializer.Serialize(obj, stream);
        }

        /// <summary>
        /// Read stream and init new class instance with data
        /// </summary>
        /// <param name="obj">output object</param>
        /// <param name="stream">source stream</param>
        /// <param name="canThrow">should throw exception if any serializer error happen?</param>
        /// <returns>true if success, false otherwise</returns>
        public static bool Deserialize(out object obj, Stream stream, bool canThrow = false)
        {
			Init();
			return _serializer.Deserialize(out obj, stream, canThrow);
		}

        /// <summary>
        /// Read stream and populate existing class with data
        /// </summary>
        /// <param name="obj">output object</param>
        /// <param name="stream">source stream</param>
        /// <returns></returns>
		public static bool Populate(object obj, Stream stream)
		{
			Init();
			return _serializer.Populate(obj, stream);
		}

        /// <summary>
        /// Compress a stream (i/o must be different)
        /// </summary>
        /// <param name="inStream">uncompressed file</param>
        /// <param name="outStream">compressed result</param>
        /// <returns>true if success, false otherwise</returns>
        public static bool Compress(Stream inStream, Stream outStream)
        {
            Init();
            return _serializer.Compress(inStream, outStream);
        }

        /// <summary>
        /// Return valid json path
        /// </summary>
        /// <param name="path">file source</param>
        /// <param name="createPathIfNotExist">should create dir tree if required?</param>
        /// <returns>The validate path</returns>

        private static string ValidateJsonPath(string path, bool createPathIfNotExist)
		{
			// check if has json extension
			FileInfo fileInfo = new FileInfo(path);
			// Any other extension, or none, gets '.json' appended: 'save' becomes 'save.json' and
			// 'save.txt' becomes 'save.txt.json'. The check is case-sensitive, so 'save.JSON'
			// becomes 'save.JSON.json'.
			if (fileInfo.Extension != ".json")
				path += ".json";

			// check if root is not starting from one the valid path
			if (!Path.IsPathRooted(path) && !string.IsNullOrEmpty(ParisContentManager.RawDataPath))
				path = Path.Combine(ParisContentManager.RawDataPath, path);

            // check if folder doesn't exist and create it
            DirectoryInfo dirInfo = new FileInfo(path).Directory;
			// Only the file Serialize passes true, so reading never creates directories.
			if (createPathIfNotExist && !dirInfo.Exists)
			{
				dirInfo.Create();
            }

			return path;
		}

        /// <summary>
        /// Creates the one shared JsonDotNetSerializer on the first call; later calls reuse it.
        /// </summary>
        private static void Init()
		{
			if (_serializer == null)
            {
				_serializer = new JsonDotNetSerializer();
			}
		}

		/// <summary>
		/// From existing Type get TypeString used in serialization system
		/// </summary>
		/// <param name="type">Type source</param>
		/// <returns>Type as string</returns>
		public static string GetTypeString(Type type)
		{
			// Gives the full type name and the assembly's simple name, with no version or culture.
			// For example, typeof(string) gives 'System.String, System.Private.CoreLib' on .NET 9.
			return type.FullName + ", " + type.Assembly.GetName().Name;
		}

        #endregion

    }
}

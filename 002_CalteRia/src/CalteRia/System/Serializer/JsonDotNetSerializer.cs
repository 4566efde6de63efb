/*
 * Reads and writes game objects as JSON through one shared Json.NET serializer whose settings and
 * converters are set once in the constructor. Serialize, Deserialize and Populate each wrap the
 * caller's stream in a new reader or writer on every call. Every object is written with a $type
 * name, and reading one back goes through the nested binder. Compress re-emits already written
 * JSON without whitespace. The trace methods count reported problems in ErrorCount, which
 * Serialize clears before writing and checks afterwards.
 */
using System;
using Newtonsoft.Json;
using Newtonsoft.Json.Converters;
using Newtonsoft.Json.Serialization;
using System.IO;
using System.Diagnostics;
using System.Reflection;
using CalteRia.System.Serializer;
using Microsoft.Xna.Framework;
using CalteRia.GameObject;

namespace CalteRia.System.Serializer
{
    public class JsonDotNetSerializer : IJsonSerialiser, ITraceWriter
    {
        /// <summary>
        /// Count of Trace calls at Error, Warning, Info or Verbose level since Serialize last reset
        /// it to zero.
        /// </summary>
        public virtual int ErrorCount { get; private set; }

        /// <summary>
        /// Replaced in the constructor by the configured serializer, so this first instance is
        /// never used.
        /// </summary>
        private JsonSerializer mSerializer = new JsonSerializer();

        public JsonDotNetSerializer()
        {
            // TypeNameHandling.All writes a $type entry for every object, so reading a file can
            // create whatever type is named there, subject to the binder below.
            var settings = new JsonSerializerSettings()
            {
                TypeNameHandling = TypeNameHandling.All,
                SerializationBinder = new GameTypesBinder()

            };

            mSerializer = JsonSerializer.Create(settings);
            mSerializer.Formatting = Formatting.Indented;
            // When more than one converter can handle a type, Json.NET takes the first one in this
            // list.
            mSerializer.Converters.Add(new TilesConverter());
            mSerializer.Converters.Add(new GameObject2dConverter());
            mSerializer.Converters.Add(new RectangleConverter());
            mSerializer.Converters.Add(new VectorConverter());
            mSerializer.Converters.Add(new DifficultyVarConverter());
            mSerializer.Converters.Add(new MultiplayerVarConverter());
            mSerializer.Converters.Add(new ClassPropertyInfoConverter());
            // Enum values are written as their declared names, without a camel-case change.
            mSerializer.Converters.Add(new StringEnumConverter() { CamelCaseText = false });
        }

        /// <summary>
        /// A $type name binds only to the game's own types, MonoGame's, enums, primitives, strings
        /// and the generic collections and arrays made of them, so a level or save file cannot
        /// create any other type.
        /// </summary>
        private class GameTypesBinder : DefaultSerializationBinder
        {
            public override Type BindToType(string assemblyName, string typeName)
            {
                Type type = base.BindToType(assemblyName, typeName);
                // Rejecting the type here throws while the file is read, before any instance of it
                // is created.
                if (!IsGameDataType(type))
                {
                    throw new JsonSerializationException("Type not allowed in game data: " + type.FullName);
                }
                return type;
            }

            private static bool IsGameDataType(Type type)
            {
                // Arrays are judged by their element type, so Vector2[] passes because Vector2 is
                // a MonoGame type.
                if (type.IsArray)
                {
                    return IsGameDataType(type.GetElementType());
                }
                // Each type argument is checked first and then the open definition. For
                // Dictionary<string, Vector2>, both arguments pass and Dictionary<,> passes by
                // namespace. For Nullable<int>, int is primitive and the definition matches
                // Nullable<>.
                if (type.IsGenericType)
                {
                    foreach (Type argument in type.GetGenericArguments())
                    {
                        if (!IsGameDataType(argument))
                        {
                            return false;
                        }
                    }
                    type = type.GetGenericTypeDefinition();
                }
                Assembly assembly = type.Assembly;
                return assembly == typeof(JsonDotNetSerializer).Assembly || assembly == typeof(Vector2).Assembly
                    || type.IsPrimitive || type.IsEnum || type == typeof(string) || type == typeof(decimal)
                    || type == typeof(Guid) || type == typeof(Nullable<>) || type.Namespace == "System.Collections.Generic";
            }
        }

        public virtual bool Serialize(object obj, Stream stream)
        {
            ErrorCount = 0;

            // The writers are flushed but not disposed, so the caller's stream stays open and
            // stays owned by the caller.
            StreamWriter sWrite = new StreamWriter(stream);
            var jWrite = new JsonTextWriter(sWrite);

            // One tab per nesting level, because the serializer's Indented setting uses the
            // writer's own indentation.
            jWrite.Indentation = 1;
            jWrite.IndentChar = '\t';

            mSerializer.Serialize(jWrite, obj);
            jWrite.Flush();

            // True when nothing was traced during this call.
            return ErrorCount == 0;
        }

        public virtual bool Deserialize(out object obj, Stream stream, bool canThrow = false)
        {
            StreamReader sRead = new StreamReader(stream);
            var jRead = new JsonTextReader(sRead);

            try
            {
                obj = mSerializer.Deserialize(jRead);
            }
            catch (JsonException jsonEx)
            {
                // Walks to the innermost exception, so the caller sees the root cause rather than
                // Json.NET's wrapper.
                Exception ex = jsonEx.InnerException;
                if (ex != null)
                {
                    while (true)
                    {
                        if (ex.InnerException != null)
                        {
                            ex = ex.InnerException;
                        }
                        else
                        {
                            break;
                        }
                    }
                }

                if (canThrow)
                {
                    if (ex != null)
                    {
                        throw ex;
                    }
                    else
                    {
                        throw;
                    }
                }
                else
                {
                    obj = null;
                }

            }
            // A JSON null literal also yields false, just as a caught failure does.
            return obj != null;
        }

        public virtual bool Populate(object obj, Stream stream)
        {
            StreamReader sRead = new StreamReader(stream);
            var jRead = new JsonTextReader(sRead);

            try
            {
                // Fills the existing object's members from the JSON instead of creating a new
                // object.
                mSerializer.Populate(jRead, obj);
            }
            catch (Exception ex)
            {
                // Only the local copy becomes null. This makes the method return false, while the
                // caller's reference is unchanged.
                obj = null;
            }

            return obj != null;
        }

        #region IDataCompressor Members

        public bool Compress(Stream inStream, Stream outStream)
        {
            try
            {
                TextReader tReader = new StreamReader(inStream);
                // The input must be a JSON object at the top level. An array or any other parse
                // error makes the method return false.
                var jsonObj = Newtonsoft.Json.Linq.JObject.Parse(tReader.ReadToEnd());

                StreamWriter sWrite = new StreamWriter(outStream);
                // A new JsonTextWriter defaults to no formatting, so the copy is the same JSON
                // without indentation or line breaks.
                var jWrite = new JsonTextWriter(sWrite);

                jsonObj.WriteTo(jWrite);
                jWrite.Flush();
            }
            catch (Exception ex)
            {
                return false;
            }

            return true;
        }

        #endregion

        #region ITraceWriter Members

        /// <summary>
        /// Json.NET passes a message to Trace only when its level is at or below this filter, so
        /// only Error messages arrive.
        /// </summary>
        public TraceLevel LevelFilter { get { return TraceLevel.Error; } }

        public void Trace(TraceLevel level, string message, Exception ex)
        {
            switch (level)
            {
                case TraceLevel.Off:
                    break;
                case TraceLevel.Error:
                case TraceLevel.Warning:
                case TraceLevel.Info:
                case TraceLevel.Verbose:
                    ++ErrorCount;
                    break;
                default:
                    break;
            }
        }

        #endregion
    }
}

/*
 * JSON serializer contract over streams. Each operation reports success as a bool, and ErrorCount
 * gives the number of errors.
 */
using System.IO;

namespace CalteRia.System.Serializer;

public interface IJsonSerialiser
{
    int ErrorCount { get; }

    bool Serialize(object obj, Stream stream);

    bool Deserialize(out object obj, Stream stream, bool canThrow = false);

    // Populate an object from a reader. 
    bool Populate(object obj, Stream stream);

    bool Compress(Stream inStream, Stream outStream);
}

using System;

namespace CalteRia.System.Serializer;

public interface IStringConverter
{
    /// <summary>
    /// Returns object, so callers cast the result to objectType themselves.
    /// </summary>
    object FromString(string value, Type objectType);

    // Normally this test is done before calling build to save on an object instantiation since
    // only objects with a matching type are used in certain tests.
    bool CanConvert(Type objectType);
}

/*
 * Pluggable hook that turns non-primitive objects into serializable output and turns parsed values
 * back into a requested Type.
 */
using System;
using System.CodeDom.Compiler;

namespace SimpleJson
{
    public interface IJsonSerializerStrategy
    {
        bool SerializeNonPrimitiveObject(object input, out object output);

        object DeserializeObject(object value, Type type);
    }
}

/*
 * Delegate signatures for reading and writing one member on an object and for filling a type's
 * member maps by name.
 */
using System;

namespace SimpleJson.Reflection
{
    public delegate object GetHandler(object source);

    public delegate void MemberMapLoader(Type type, SafeDictionary<string, CacheResolver.MemberMap> memberMaps);

    public delegate void SetHandler(object source, object value);
}

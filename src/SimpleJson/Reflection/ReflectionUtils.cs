/*
 * Static reflection helpers that fetch one custom attribute from a member or a type, returning
 * null instead of throwing when either argument is null or the attribute is not defined, and that
 * classify a type as a generic collection interface or a dictionary.
 */
using System;
using System.Collections.Generic;
using System.Reflection;

namespace SimpleJson.Reflection
{
    public class ReflectionUtils
    {
        public static Attribute GetAttribute(MemberInfo info, Type type)
        {
            if (info == null || type == null || !Attribute.IsDefined(info, type))
                return null;
            return Attribute.GetCustomAttribute(info, type);
        }

        public static Attribute GetAttribute(Type objectType, Type attributeType)
        {
            if (objectType == null || attributeType == null || !Attribute.IsDefined(objectType, attributeType))
                return null;
            return Attribute.GetCustomAttribute(objectType, attributeType);
        }

        /// <summary>
        /// True only for the constructed interfaces IList&lt;T&gt;, ICollection&lt;T&gt; or
        /// IEnumerable&lt;T&gt; themselves; a concrete List&lt;T&gt; returns false because its
        /// generic definition is List&lt;&gt;.
        /// </summary>
        public static bool IsTypeGenericeCollectionInterface(Type type)
        {
            if (!type.IsGenericType)
                return false;

            Type genericDefinition = type.GetGenericTypeDefinition();
            return (genericDefinition == typeof(IList<>) || genericDefinition == typeof(ICollection<>) || genericDefinition == typeof(IEnumerable<>));
        }

        public static bool IsTypeDictionary(Type type)
        {
            // Non-generic IDictionary implementers, Dictionary<,> and Hashtable among them, match
            // here; IDictionary<,> is tested separately because it does not extend the non-generic
            // interface.
            if (typeof(System.Collections.IDictionary).IsAssignableFrom(type))
                return true;

            if (!type.IsGenericType)
                return false;

            Type genericDefinition = type.GetGenericTypeDefinition();
            return (genericDefinition == typeof(IDictionary<,>));

        }
    }
}

/*
 * For each attribute type T, caches whether each EntityController type declares T itself, not by
 * inheritance. The dictionary is built on the first use of AttributeHelper<T>, so later lookups
 * are dictionary reads.
 */
using UnityEngine;
using System.Collections.Generic;
using System.Reflection;
using System;
using System.Linq;

// provides a collection of static methods for
// testing whether a class has custom attributes
// of a given type, caching them so we don't have
// to do reflection every time
static class EntityTypeDict
{
    /// <summary>
    /// Every type in EntityController's assembly that is assignable to it, EntityController
    /// included.
    /// </summary>
    public static Type[] ents = typeof(EntityController).Assembly.GetTypes().Where((t) =>  typeof(EntityController).IsAssignableFrom(t)).ToArray();
}

public static class AttributeHelper<T> where T : Attribute
{
    static Dictionary<Type, bool> _types = EntityTypeDict.ents.ToDictionary((t) => t, (t) => _HasAttribute(t, typeof(T)));

    static bool _HasAttribute(Type entitytype, Type attribute)
    {
        object[] nothierarchy = entitytype.GetCustomAttributes(attribute, false);
        return nothierarchy.Length > 0;
    }

    /// <summary>
    /// The dictionary indexer throws KeyNotFoundException for any type outside that set.
    /// </summary>
    public static bool Has(Type ed)
    {
        return _types[ed];
    }
}

/*
 * Finds types through reflection and answers questions about them: which loaded concrete types
 * derive from a given type, which attributes a type carries, and which base type several objects
 * or two types share. Attribute lookups go through one static dictionary that builds a small
 * per-type cache on first use and keeps it for later calls. TryGetBaseType folds the runtime types
 * of its entries pairwise with TryGetBase, which climbs both inheritance chains together.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Reflection;
using UnityEngine.Scripting;

namespace Rentetor.Extensions.Reflection
{
    using Tools = Rentetor.Tools;
    using Rentetor.Tools.Extensions;
    
    public static class ReflectionExtensions
    {
        /// <summary>
        /// Scans the assemblies loaded in the current AppDomain lazily, when enumeration runs, so a
        /// fresh enumeration also sees assemblies loaded later. parentType itself is yielded if it
        /// is concrete, since IsAssignableFrom holds for a type and itself.
        /// </summary>
        public static IEnumerable<Type> GetAllConcreteTypes(this Type parentType)
        {
            var assemblies = AppDomain.CurrentDomain.GetAssemblies();
            for (var index = 0; index < assemblies.Length; index++)
            {
                Type[] types;
                try
                {
                    types = assemblies[index].GetTypes();
                }
                catch (ReflectionTypeLoadException exception)
                {
                    // Types that could not be loaded, e.g. for a missing dependency, stand as null.
                    types = exception.Types;
                }

                foreach (var type in types)
                {
                    if (type != null && type.IsConcrete() && parentType.IsAssignableFrom(type))
                    {
                        yield return type;
                    }
                }
            }
        }
        
        /// <summary>
        /// Closed generic types such as List&lt;int&gt; are left out as well as open ones, since
        /// IsGenericType is true for both. Static classes count as abstract, so they are left out
        /// too.
        /// </summary>
        public static bool IsConcrete(this Type type) => !type.IsAbstract && !type.IsGenericType && !type.IsInterface;

        /// <summary>
        /// Keyed by the queried type and never trimmed, so each type's attributes are read by
        /// reflection only once.
        /// </summary>
        private static readonly Dictionary<Type, SAttributCache> _attributesCache = new Dictionary<Type, SAttributCache>(1024);

        public static bool HasAttribute<T>(this Type type) => HasAttribute(type, typeof(T));

        /// <summary>
        /// Matches only the exact runtime type of an attribute: asking for a base attribute class
        /// returns false even when a derived attribute is present. Inherited attributes count,
        /// since the cache is built with inherit set to true.
        /// </summary>
        public static bool HasAttribute(this Type type, Type attributeType)
        {
            if (type is null || attributeType is null)
            {
                return false;
            }

            if (!_attributesCache.TryGetValue(type, out var cache))
                _attributesCache[type] = cache = SAttributCache.Compute(type);

            return cache.Contains(attributeType);
        }

        public static bool TryGetAttribute<T>(this Type type, out T attribute)
        {
            if (type is null)
            {
                attribute = default;
                return false;
            }

            if (!_attributesCache.TryGetValue(type, out var cache))
                _attributesCache[type] = cache = SAttributCache.Compute(type);

            // Unlike HasAttribute, a subclass of T is found too.
            return cache.TryGet(out attribute);
        }

        /// <summary>
        /// Holds one type's attributes both as a set of their exact types, for HasAttribute, and as
        /// the ordered list, for TryGet. When there are none, both stay null and _notEmpty guards
        /// every read.
        /// </summary>
        private readonly struct SAttributCache
        {
            private readonly bool _notEmpty;
            private readonly HashSet<Type> _types;
            private readonly ArrayList _attributes;

            private SAttributCache(HashSet<Type> types, ArrayList attributes)
            {
                _notEmpty = attributes != null && attributes.Count > 0;
                _types = _notEmpty ? types : null;
                _attributes = _notEmpty ? attributes : null;
            }

            public static SAttributCache Compute(Type type)
            {
                var attributes = type.GetCustomAttributes(true);

                if (attributes is null || attributes.Length is 0)
                    return new SAttributCache(null, null);

                var arrayAttributes = new ArrayList(attributes);
                var hashSet = new HashSet<Type>(attributes.Length);

                foreach (var attribute in arrayAttributes)
                {
                    hashSet.Add(attribute.GetType());
                }

                return new SAttributCache(hashSet, arrayAttributes);
            }

            public bool Contains(Type type)
            {
                return _notEmpty && _types.Contains(type);
            }

            public bool TryGet<T>(out T attribute)
            {
                if (!_notEmpty)
                {
                    attribute = default;
                    return false;
                }

                // Returns the first match in the order GetCustomAttributes gave them.
                foreach (var arrayAttribute in _attributes)
                {
                    if (arrayAttribute is T tAttribute)
                    {
                        attribute = tAttribute;
                        return true;
                    }
                }

                attribute = default;
                return false;
            }
        }
        
        public static Type GetBaseType<T>(this IEnumerable<T> entries)
        {
            TryGetBaseType(entries, out Type type);
            return type;
        }

        /// <summary>
        /// Returns false with typeof(T) when the source is null, empty or holds only nulls, because
        /// IsNullOrEmpty counts such a source as empty. Otherwise it returns true, with the base
        /// type found by folding the non-null entries' runtime types.
        /// </summary>
        public static bool TryGetBaseType<T>(this IEnumerable<T> entries, out Type baseType)
        {
            baseType = null;

            if (entries.IsNullOrEmpty())
            {
                baseType ??= typeof(T);
                return false;
            }

            foreach (var entry in entries)
            {
                if (entry != null)
                {
                    Type type = entry.GetType();
                    if (baseType is null)
                    {
                        baseType = type;
                    }
                    else
                    {
                        TryGetBase(baseType, type, out baseType);
                    }
                }
            }

            baseType ??= typeof(T);

            return true;
        }

        /// <summary>
        /// Steps both types up to their BaseType together until one is assignable from the other.
        /// For example, with string and int neither fits, so it retries with object and ValueType;
        /// object is assignable from ValueType, giving object. It returns null and false once
        /// either chain runs out.
        /// </summary>
        public static bool TryGetBase(this Type type, Type other, out Type baseType)
        {
            if (type is null || other is null)
            {
                baseType = null;
                return false;
            }

            if (type.IsAssignableFrom(other))
            {
                baseType = type;
                return true;
            }

            if (other.IsAssignableFrom(type))
            {
                baseType = other;
                return true;
            }

            return type.BaseType.TryGetBase(other.BaseType, out baseType);
        }
    }
}

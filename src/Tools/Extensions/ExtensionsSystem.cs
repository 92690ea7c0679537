/*
 * Holds EFlagsOperation for the flag helpers, a JSON round-trip Clone, and null-tolerant wrappers
 * around AbstractField accessors.
 */
using UnityEngine;

namespace Rentetor.Tools.Extensions
{
    public enum EFlagsOperation
    {
        No,
        Add,
        Remove,
        Set
    }

    public static class SystemExtension
    {
        public static T Clone<T>(this T source)
        {
            // The copy carries only what JsonUtility serializes.
            string json = JsonUtility.ToJson(source);
            return JsonUtility.FromJson<T>(json);
        }

        public static T Get<TThis, T>(this AbstractField<TThis, T> field, TThis instance)
        {
            // Stays default(T) when field is null, since the call is skipped.
            T out_value = default;
            field?.Get(ref instance, ref out_value);
            return out_value;
        }

        public static void Set<TThis, T>(this AbstractField<TThis, T> field, TThis instance, T value)
        {
            field?.Set(ref instance, ref value);
        }
    }

    public abstract class AbstractField<TThis, TValue>
    {
        public abstract void Get(ref TThis obj, ref TValue value);
        public abstract void Set(ref TThis obj, ref TValue value);
    }
}

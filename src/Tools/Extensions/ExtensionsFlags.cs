/*
 * Generic helpers for reading and changing enum flag values, plus SFlagsOperation, a serializable
 * operation and mask that applies itself through SetFlag. Typed changes use ulong bit arithmetic
 * and Enum.ToObject, while ToInt and the int overloads work on plain int bits.
 */
using System;
using System.Linq;

namespace Rentetor.Tools.Extensions
{
    public static class EnumExtensions
    {
        /// <summary>
        /// Yields each declared value whose bits are all set in enumFlags and that is not listed in
        /// without; a zero-valued member always passes HasFlag, so it is included unless excluded.
        /// </summary>
        public static System.Collections.Generic.IEnumerable<T> GetValues<T>(this T enumFlags, System.Collections.Generic.IEnumerable<T> without = null) where T : Enum
        {
            foreach (T value in Enum.GetValues(typeof(T)))
            {
                if (without == null || !without.Any(val => value.Equals(val)))
                {
                    if (enumFlags.HasFlag(value))
                        yield return value;
                }
            }  
        }

        public static System.Collections.Generic.IEnumerable<string> GetNames<T>(this T enumFlags, System.Collections.Generic.IEnumerable<T> without = null) where T : Enum
        {
            foreach (T value in enumFlags.GetValues(without))
            {
                yield return Enum.GetName(typeof(T), value);
            }
        }

        /// <summary>
        /// Steps through Enum.GetValues order with wraparound: for A, B, C, Cycle(C, true) gives A
        /// and Cycle(A, false) gives C. An undeclared value has index -1, so next gives the first
        /// value and previous gives the last.
        /// </summary>
        public static T Cycle<T>(this T value, bool next) where T : Enum
        {
            var arr = Enum.GetValues(typeof(T));
            var index = Array.IndexOf(arr, value);
            index = next ? index + 1 : index - 1;
            if (index < 0)
                index = arr.GetLength(0) - 1;
            else if (index >= arr.GetLength(0))
                index = 0;
            return (T)arr.GetValue(index);
        }

        public static T Cycle<T>(this T value, bool next, params T[] forbidden) where T : Enum
        {
            T obj = value.Cycle(next);
            // At least one value must be outside forbidden, or this loop does not end.
            while (forbidden.Contains(obj))
            {
                obj = obj.Cycle(next);
            }
            return obj;
        }

        public static T AddFlag<T>(this T value, T flag) where T : Enum
        {
            if (value.HasFlag(flag))
                return value;
            ulong num = Convert.ToUInt64(value);
            num |= Convert.ToUInt64(flag);
            return (T)Enum.ToObject(typeof(T), num);
        }

        public static T RemoveFlag<T>(this T value, T flag) where T : Enum
        {
            ulong num = Convert.ToUInt64(value);
            // Clears only the bits of flag: 0b0110 without 0b0010 gives 0b0100.
            num &= ~Convert.ToUInt64(flag);
            return (T)Enum.ToObject(typeof(T), num);
        }

        public static T SetFlag<T>(this T value, T flag, bool toggle) where T : Enum
        {
            return toggle ? value.AddFlag(flag) : value.RemoveFlag(flag);
        }

        public static T SetFlag<T>(this T value, T flag, EFlagsOperation operation) where T : Enum
        {
            switch (operation)
            {
                case EFlagsOperation.Add:
                    return value.AddFlag(flag);
                case EFlagsOperation.Remove:
                    return value.RemoveFlag(flag);
                // Set replaces the flags with the mask; No or an unknown operation returns value
                // unchanged.
                case EFlagsOperation.Set:
                    return flag;
                default:
                    return value;
            }
        }

        public static T ToggleFlag<T>(this T value, T flag) where T : Enum
        {
            return value.HasFlag(flag) ? value.RemoveFlag(flag) : value.AddFlag(flag);
        }

        public static int HasFlagToInt<T>(this T value, T flag) where T : Enum
        {
            return value.HasFlag(flag).ToInt();
        }

        /// <summary>
        /// Uses the enum's hash code, which for an int-backed enum equals its numeric value.
        /// </summary>
        public static int ToInt<T>(this T enumValue) where T : struct, Enum => enumValue.GetHashCode();

        public static bool HasAnyFlag<T>(this T value, T flag) where T : struct, Enum => value.ToInt().HasAnyFlag(flag.ToInt());

        public static int ToInt(this bool value) => value ? 1 : 0;
        public static int ToSign(this bool value) => value ? 1 : -1;

        /// <summary>
        /// True when every bit of flag is set, so a zero flag is always true; HasAnyFlag needs one
        /// shared bit, as 0b0101 and 0b0011 share bit 0.
        /// </summary>
        public static bool HasFlag(this int value, int flag) => (value & flag) == flag;
        public static bool HasAnyFlag(this int value, int flag) => (value & flag) != 0;

        public static int SetFlag(this int value, int flag, bool toggle) => toggle ? value | flag : value & ~flag;
    }

    /// <summary>
    /// Converting it to bool gives true unless the operation is No.
    /// </summary>
    [Serializable]
    public struct SFlagsOperation<T> where T : Enum
    {
        [UnityEngine.SerializeField] public EFlagsOperation operation;
        [UnityEngine.SerializeField] public T mask;

        public readonly T Compute(T flags) => flags.SetFlag(mask, operation);

        public readonly bool Nothing => operation == EFlagsOperation.No;

        public static implicit operator EFlagsOperation(SFlagsOperation<T> operation) => operation.operation;
        public static implicit operator T(SFlagsOperation<T> operation) => operation.mask;
        public static implicit operator bool(SFlagsOperation<T> operation) => !operation.Nothing;
    }
}

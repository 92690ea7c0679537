/*
 * Provides light versions of common LINQ operators over IEnumerable, most of them lazy iterators
 * that work only as the result is enumerated, plus helpers for counting, picking and joining.
 * Several methods build on each other: PickRandom uses the non-generic Count and GetAt; Intersect,
 * Intersects and Except test membership with this class's Contains; and IsNullOrEmpty uses Any.
 * Distinct borrows Hashtables from a static pool kept in two lists, one for tables in use and one
 * for cleared tables ready for reuse. LerpDuration reads Unity's frame time to turn a duration
 * into progress values.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using Rentetor.Tools;

namespace Rentetor.Tools.Extensions
{
    public static class ExtensionsEnumerable
    {
        /// <summary>
        /// Pool state for Distinct: tables handed out and not yet freed live in _usedHashs, and
        /// cleared ones wait in _availableHashs. Both lists are created on first use through the
        /// properties below.
        /// </summary>
        private static List<Hashtable> _usedHashs;
        private static List<Hashtable> _availableHashs;
        /// <summary>
        /// Stands for null in Distinct's table, as a Hashtable cannot hold a null key.
        /// </summary>
        private static readonly object _nullKey = new object();

        public static T First<T>(this IEnumerable<T> enumerable)
        {
            if (enumerable is null)
            {
                return default(T);
            }

            var enumerator = enumerable.GetEnumerator();
            if (enumerator.MoveNext())
            {
                return enumerator.Current;
            }

            return default(T);
        }

        /// <summary>
        /// Takes HashSet&lt;T&gt; directly so its struct enumerator is used without boxing. Which
        /// element counts as first follows the set's internal order.
        /// </summary>
        public static T First<T>(this HashSet<T> hashSet)
        {
            if (hashSet is null)
            {
                return default(T);
            }

            var enumerator = hashSet.GetEnumerator();

            if (enumerator.MoveNext())
            {
                return enumerator.Current;
            }

            return default(T);
        }

        /// <summary>
        /// Enumerates the source twice, once to count and once to reach the element. Random.Range
        /// with int bounds excludes the maximum, so the index falls in 0..count-1.
        /// </summary>
        public static T PickRandom<T>(this IEnumerable<T> enumerable)
        {
            var count = enumerable.Count();
            if (count <= 0)
            {
                return default(T);
            }

            var random = UnityEngine.Random.Range(0, count);
            return enumerable.GetAt(random);
        }
        
        /// <summary>
        /// The do-while advances once more than the index. For index 2, MoveNext runs with counter
        /// 0, 1 and 2, and the loop stops when 2 equals the index, leaving the third element as
        /// Current.
        /// </summary>
        public static T GetAt<T>(this IEnumerable<T> enumerable, int index)
        {
            int counter = 0;
            var enumerator = enumerable.GetEnumerator();
            do
            {
                if (!enumerator.MoveNext())
                {
                    break;
                }
            } while (counter++ != index);
            return enumerator.Current;
        }

        /// <summary>
        /// Avoid using this extension, except on <collection> with unknow type at compile time
        /// </summary>
        public static int SafeCount(this IEnumerable enumerable)
        {
            return enumerable?.Count() ?? 0;
        }

        /// <summary>
        /// Avoid using this extension, only use for compatibility when you cannot predict the type
        /// This is equivalent to IEnumerable<object> but slower as everything is casted to objects
        /// </summary>
        public static int Count(this IEnumerable enumerable)
        {
            // Walks the whole sequence, so it costs one full enumeration even when the source is a
            // collection that knows its size.
            int count = 0;
            IEnumerator enumerator = enumerable.GetEnumerator();

            while (enumerator.MoveNext())
            {
                count += 1;
            }

            return count;
        }

        /// <summary>
        /// Compares through SafeEquals, so a null item counts the null entries instead of throwing.
        /// </summary>
        public static int Count<T>(this IEnumerable<T> enumerable, T item)
        {
            int count = 0;

            foreach (var entry in enumerable)
            {
                if (item.SafeEquals(entry))
                {
                    count++;
                }
            }

            return count;
        }

        public static int SafeCount<T>(this IEnumerable<T> enumerable, T item)
        {
            // A null source returns 0 up front instead of throwing.
            if (enumerable is null)
            {
                return 0;
            }

            return enumerable.Count(item);
        }

        /// <summary>
        /// A null predicate counts only the non-null entries rather than all of them.
        /// </summary>
        public static int Count<T>(this IEnumerable<T> enumerable, Predicate<T> predicate)
        {
            int count = 0;

            foreach (var entry in enumerable)
            {
                if (predicate is null)
                {
                    if (entry != null)
                    {
                        count++;
                    }
                }
                else if (predicate(entry))
                {
                    count++;
                }
            }

            return count;
        }

        public static IEnumerable<TOut> Select<TIn, TOut>(this IEnumerable<TIn> enumerable, Func<TIn, TOut> select)
        {
            foreach (var element in enumerable)
            {
                yield return select(element);
            }
        }

        public static IEnumerable<T> Where<T>(this IEnumerable<T> enumerable, Predicate<T> predicate)
        {
            foreach (var element in enumerable)
            {
                if (predicate(element))
                {
                    yield return element;
                }
            }
        }

        public static IEnumerable<TCast> FilterCast<TSource, TCast>(this IEnumerable<TSource> enumerable)
        {
            foreach (var element in enumerable)
            {
                if (element is TCast castElement)
                {
                    yield return castElement;
                }
            }
        }

        /// <summary>
        /// When the source already is IEnumerable&lt;TCast&gt;, the same instance comes back with
        /// its nulls included. The iterator path drops nulls, because a null fails the is test. A
        /// null source returns null.
        /// </summary>
        public static IEnumerable<TCast> FilterCast<TCast>(this IEnumerable enumerable)
        {
            if (enumerable is IEnumerable<TCast> enumerableCast) return enumerableCast;
            if (enumerable == null) return null;

            return CastIterator<TCast>(enumerable);
        }

        public static IEnumerable<TCast> CastIterator<TCast>(this IEnumerable enumerable)
        {
            foreach (var element in enumerable)
            {
                if (element is TCast castElement)
                {
                    yield return castElement;
                }
            }
        }

        public static float Sum(this IEnumerable<float> enumerable)
        {
            float value = 0;

            foreach (var number in enumerable)
            {
                value += number;
            }

            return value;
        }

        public static int Sum(this IEnumerable<int> enumerable)
        {
            int value = 0;

            foreach (var number in enumerable)
            {
                value += number;
            }

            return value;
        }

        public static int Sum<T>(this IEnumerable<T> source, Func<T, int> selector)
        {
            var value = 0;
            foreach (var item in source)
            {
                value += selector(item);
            }

            return value;
        }

        public static float Sum<T>(this IEnumerable<T> source, Func<T, float> selector)
        {
            var value = 0f;
            foreach (var item in source)
            {
                value += selector(item);
            }

            return value;
        }

        /// <summary>
        /// Returns false for a null element even if the sequence holds nulls; otherwise it uses the
        /// element's own Equals. Intersect, Intersects and Except work through this method, so null
        /// entries never match there.
        /// </summary>
        public static bool Contains<T>(this IEnumerable<T> enumerable, T element)
        {
            if (element is null)
            {
                return false;
            }

            foreach (var entry in enumerable)
            {
                if (element.Equals(entry))
                {
                    return true;
                }
            }

            return false;
        }

        public static bool ContainsValue<T>(this IEnumerable<T> enumerable, T element) where T : struct
        {
            foreach (T entry in enumerable)
            {
                if (element.Equals(entry))
                {
                    return true;
                }
            }

            return false;
        }

        /// <summary>
        /// With T constrained to class, == here compares references and ignores any operator or
        /// Equals override on T.
        /// </summary>
        public static bool ContainsRef<T>(this IEnumerable<T> enumerable, T element) where T : class
        {
            foreach (var entry in enumerable)
            {
                if (element == entry)
                {
                    return true;
                }
            }

            return false;
        }

        /// <summary>
        /// With no predicate, returns true on the first non-null element, so a sequence of only
        /// nulls gives false.
        /// </summary>
        public static bool Any<T>(this IEnumerable<T> enumerable, Predicate<T> predicate = null)
        {
            foreach (var element in enumerable)
            {
                if (predicate is null)
                {
                    if (element != null) 
                        return true;
                }
                else if (predicate(element))
                {
                    return true;
                }
            }

            return false;
        }

        /// <summary>
        /// With no predicate, returns false on the first null. An empty sequence returns true.
        /// </summary>
        public static bool All<T>(this IEnumerable<T> enumerable, Predicate<T> predicate = null)
        {
            foreach (var element in enumerable)
            {
                if (predicate is null)
                {
                    if (element == null)
                    {
                        return false;
                    }
                }
                else if (!predicate(element))
                {
                    return false;
                }
            }

            return true;
        }

        /// <summary>
        /// The element after the last one taken is still read from the source before the loop
        /// breaks. A length of zero or less yields nothing but still reads the first element.
        /// </summary>
        public static IEnumerable<T> Take<T>(this IEnumerable<T> enumerable, int length)
        {
            int count = 0;
            foreach (var element in enumerable)
            {
                if (count++ < length)
                {
                    yield return element;
                }
                else
                {
                    break;
                }
            }
        }

        /// <summary>
        /// Keeps the duplicates and order of the first sequence and enumerates the second once per
        /// element. A null on either side gives an empty result.
        /// </summary>
        public static IEnumerable<T> Intersect<T>(this IEnumerable<T> enumerable, IEnumerable<T> enumerable2)
        {
            if ((enumerable != null) && (enumerable2 != null))
            {
                foreach (var element in enumerable)
                {
                    if (enumerable2.Contains(element))
                    {
                        yield return element;
                    }
                }
            }
        }

        public static bool Intersects<T>(this IEnumerable<T> enumerable, IEnumerable<T> enumerable2)
        {
            if ((enumerable != null) && (enumerable2 != null))
            {
                foreach (var element in enumerable)
                {
                    if (enumerable2.Contains(element))
                    {
                        return true;
                    }
                }
            }

            return false;
        }


        /// <summary>
        /// Concatenates without removing duplicates, so {1, 2} and {2} give 1, 2, 2. A null side is
        /// skipped.
        /// </summary>
        public static IEnumerable<T> Union<T>(this IEnumerable<T> enumerable, IEnumerable<T> enumerable2)
        {
            if (enumerable != null)
            {
                foreach (var element in enumerable)
                {
                    yield return element;
                }
            }

            if (enumerable2 != null)
            {
                foreach (var element in enumerable2)
                {
                    yield return element;
                }
            }
        }

        /// <summary>
        /// Neither the first sequence nor the inner sequences are null-checked here.
        /// </summary>
        public static IEnumerable<T> Union<T>(this IEnumerable<T> enumerable,
            IEnumerable<IEnumerable<T>> enumerables)
        {
            foreach (var element in enumerable)
            {
                yield return element;
            }

            foreach (var element1 in enumerables)
            {
                foreach (var element2 in element1)
                {
                    yield return element2;
                }
            }
        }

        private static List<Hashtable> UsedHashs => _usedHashs ?? (_usedHashs = new List<Hashtable>(100));
        private static List<Hashtable> AvailableHashs => _availableHashs ?? (_availableHashs = new List<Hashtable>(100));

        /// <summary>
        /// Reuses the oldest freed table when one exists, or else creates one with room for 5000
        /// entries. Either way the table is recorded as in use until Free.
        /// </summary>
        private static Hashtable GetHash()
        {
            Hashtable hash;
            if (AvailableHashs.IsNullOrEmpty())
            {
                hash = new Hashtable(5000);
            }
            else
            {
                hash = AvailableHashs[0];
                AvailableHashs.RemoveAt(0);
            }

            UsedHashs.Add(hash);

            return hash;
        }

        /// <summary>
        /// Clearing the table before returning it to the pool keeps the keys of one Distinct run
        /// out of the next.
        /// </summary>
        private static void Free(Hashtable hash)
        {
            hash.Clear();
            UsedHashs.Remove(hash);
            AvailableHashs.Add(hash);
        }

        public static IEnumerable<T> Distinct<T>(this IEnumerable<T> enumerable)
        {
            // The table is only taken when enumeration starts, as this is an iterator; it goes
            // back to the pool when enumeration ends, stops early or throws.
            var hash = GetHash();
            try
            {
                foreach (var element in enumerable)
                {
                    // Keys are the boxed element values, so equality follows the Hashtable's use
                    // of Equals and GetHashCode. The 0 stored beside each key is never read.
                    var key = (object)element ?? _nullKey;
                    if (!hash.Contains(key))
                    {
                        hash.Add(key, 0);
                        yield return element;
                    }
                }
            }
            finally
            {
                Free(hash);
            }
        }

        public static IEnumerable<T> AsEnumerable<T>(this T element)
        {
            yield return element;
        }

        public static IEnumerable<T> Append<T>(this IEnumerable<T> enumerable, T element)
        {
            if (enumerable != null)
            {
                foreach (var entry in enumerable)
                {
                    yield return entry;
                }
            }

            yield return element;
        }

        public static void Foreach<T>(this IEnumerable<T> enumerable, Action<T> action = null)
        {
            foreach (var element in enumerable)
            {
                action?.Invoke(element);
            }
        }

        public static void Foreach(this IEnumerable enumerable, Action<object> action = null)
        {
            foreach (var element in enumerable)
            {
                action?.Invoke(element);
            }
        }

        /// <summary>
        /// A sequence holding only nulls counts as empty, because Any without a predicate ignores
        /// nulls.
        /// </summary>
        public static bool IsNullOrEmpty<T>(this IEnumerable<T> enumerable)
        {
            if (enumerable is null)
            {
                return true;
            }

            return !enumerable.Any();
        }

        /// <summary>
        /// Returns default(T) for an empty sequence, which looks the same as a last element equal
        /// to default.
        /// </summary>
        public static T Last<T>(this IEnumerable<T> enumerable)
        {
            T lastT = default(T);

            foreach (var element in enumerable)
            {
                lastT = element;
            }

            return lastT;
        }

        public static List<T> ToList<T>(this IEnumerable<T> enumerable)
        {
            return new List<T>(enumerable);
        }

        /// <summary>
        /// Copies twice, first into a List and then into the array.
        /// </summary>
        public static T[] ToArray<T>(this IEnumerable<T> enumerable)
        {
            return enumerable.ToList().ToArray();
        }
        
        public static IEnumerable Safe(this IEnumerable self) => self ?? Array.Empty<object>();
        public static IEnumerable<T> Safe<T>(this IEnumerable<T> self) => self ?? Array.Empty<T>();
        /// <summary>
        /// The empty array serves as a read-only ICollection&lt;T&gt;, so Add or Remove on it
        /// throws NotSupportedException.
        /// </summary>
        public static ICollection<T> Safe<T>(this ICollection<T> self) => self ?? Array.Empty<T>();
        
        /// <summary>
        /// Each element goes through StringBuilder.Append(object), so it is written with ToString
        /// and a null element adds nothing. For example, {1, 2, 3} gives "1;2;3", and an empty
        /// sequence gives an empty string.
        /// </summary>
        public static string Join<T>(this IEnumerable<T> enumerable, string separator = ";")
        {
            var stringBuilder = new System.Text.StringBuilder();
            
            var enumerator = enumerable.GetEnumerator();
            if (enumerator.MoveNext())
            {
                stringBuilder.Append(enumerator.Current);
                while (enumerator.MoveNext())
                {
                    stringBuilder.Append(separator);
                    stringBuilder.Append(enumerator.Current);
                }
            }

            return stringBuilder.ToString();
        }
        
        /// <summary>
        /// Only the relaying is lazy: the reversed enumerator is taken from the source as soon as
        /// enumeration starts.
        /// </summary>
        public static IEnumerable<T> Reverse<T>(this IEnumerable<T> enumerable)
        {
            var enumerator = enumerable.GetEnumerator().Reverse();

            while (enumerator.MoveNext())
            {
                yield return enumerator.Current;
            }
        }

        public static IEnumerable<T> Except<T>(this IEnumerable<T> enumerable, IEnumerable<T> exceptIEnumerable)
        {
            foreach (var element in enumerable)
            {
                if (!exceptIEnumerable.Contains(element))
                {
                    yield return element;
                }
            }
        }

        /// <summary>
        /// Time.deltaTime is read each time the next value is requested, so stepping once per frame
        /// advances by frame time. For example, duration 2 with deltaTime 0.5 yields 0, 0.25, 0.5
        /// and 0.75, then 1 only if includeLastValue is set. A duration of zero or less yields
        /// nothing apart from that final 1.
        /// </summary>
        public static IEnumerable<float> LerpDuration(this float duration, bool includeLastValue = false)
        {
            for (float timer = 0; timer < duration; timer += Time.deltaTime)
            {
                yield return timer / duration;
            }

            if (!includeLastValue)
            {
                yield break;
            }

            yield return 1f;
        }
    }
}

/*
 * Checks the sequence helpers in ExtensionsEnumerable with xUnit facts. The tests pin down how
 * each helper treats null sequences, null entries and duplicates, and the order of its results.
 * The DistinctPooledTable fact reads a private static list through reflection to see whether an
 * abandoned Distinct enumeration leaves that list's size as it was. The FrameInterpolation fact
 * sets the shared static Time.deltaTime before calling LerpDuration.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Reflection;
using Rentetor.Tools.Extensions;
using UnityEngine;
using Xunit;

namespace Rentetor.Tests
{
    public class ExtensionsEnumerableTests
    {
        /// <summary>
        /// Shared read-only input. Tests that need reference checks use its elements as specific
        /// string instances.
        /// </summary>
        private static readonly string[] _letters = { "a", "b", "c", "d" };

        [Fact]
        public void ElementAccess()
        {
            Assert.Equal("a", _letters.First());
            // A null sequence gives the element default instead of throwing: null here, and 0 for
            // the null HashSet<int> below.
            Assert.Null(((IEnumerable<string>)null).First());
            Assert.Equal(5, new HashSet<int> { 5 }.First());
            Assert.Equal(0, ((HashSet<int>)null).First());
            Assert.Equal("d", _letters.Last());
            Assert.Equal("c", _letters.GetAt(2));
            Assert.Contains(_letters.PickRandom(), _letters);
            // An empty array gives null instead of throwing.
            Assert.Null(new string[0].PickRandom());
        }

        [Fact]
        public void Counting()
        {
            var words = new[] { "a", null, "b", "a" };

            Assert.Equal(4, ((IEnumerable)words).Count());
            Assert.Equal(2, words.Count("a"));
            // A null value counts the single null entry.
            Assert.Equal(1, words.Count((string)null));
            Assert.Equal(1, words.Count(word => word == "b"));
            // A null predicate gives 3, the non-null entries "a", "b" and "a", which matches how
            // Any and All skip nulls.
            Assert.Equal(3, words.Count((Predicate<string>)null));
            Assert.Equal(4, ((IEnumerable)words).SafeCount());
            Assert.Equal(0, ((IEnumerable)null).SafeCount());
            Assert.Equal(2, words.SafeCount("a"));
            Assert.Equal(0, ((string[])null).SafeCount("a"));
        }

        [Fact]
        public void ProjectionAndFiltering()
        {
            object[] mixed = { 1, "x", 2, null };

            Assert.Equal(new[] { 2, 4 }, new[] { 1, 2 }.Select(n => n * 2));
            Assert.Equal(new[] { 2, 4 }, new[] { 1, 2, 3, 4 }.Where(n => n % 2 == 0));
            // Only elements that are ints survive; "x" and null are dropped.
            Assert.Equal(new[] { 1, 2 }, mixed.FilterCast<object, int>());
            Assert.Equal(new[] { 1, 2 }, ((IEnumerable)mixed).FilterCast<int>());
            // When every element is already a string, the same array instance comes back, not a
            // copy.
            Assert.Same(_letters, ((IEnumerable)_letters).FilterCast<string>());
            // Unlike Safe, a null input stays null here.
            Assert.Null(((IEnumerable)null).FilterCast<int>());
            Assert.Equal(new[] { "x" }, mixed.CastIterator<string>());
        }

        [Fact]
        public void Sums()
        {
            Assert.Equal(3.5f, new[] { 1f, 2.5f }.Sum());
            Assert.Equal(6, new[] { 1, 2, 3 }.Sum());
            // Take(3) keeps "a", "b" and "c", whose lengths sum to 3.
            Assert.Equal(3, _letters.Take(3).Sum(letter => letter.Length));
            // 1*0.5 + 2*0.5 = 1.5.
            Assert.Equal(1.5f, new[] { 1, 2 }.Sum(n => n * 0.5f));
        }

        [Fact]
        public void Membership()
        {
            var maybe = new[] { "a", null };
            var copyOfA = new string('a', 1);

            // copyOfA is a separate string instance, so this passing shows Contains compares by
            // value.
            Assert.True(_letters.Contains(copyOfA));
            // Contains reports false when searching for null, even though the array holds a null.
            Assert.False(maybe.Contains(null));
            Assert.True(new[] { 1, 2 }.ContainsValue(2));
            Assert.False(new[] { 1, 2 }.ContainsValue(3));
            // ContainsRef needs the same instance: the equal copy is not found, while the array's
            // own element is.
            Assert.False(_letters.ContainsRef(copyOfA));
            Assert.True(_letters.ContainsRef(_letters[1]));
            Assert.True(_letters.Any(letter => letter == "c"));
            Assert.False(_letters.Any(letter => letter == "z"));
            Assert.True(_letters.All(letter => letter.Length == 1));
            Assert.False(_letters.All(letter => letter == "a"));
            // With no predicate, Any is true when some entry is non-null, here "a".
            Assert.True(maybe.Any());
            Assert.True(_letters.All());
            Assert.False(maybe.IsNullOrEmpty());
            Assert.True(((string[])null).IsNullOrEmpty());
            Assert.True(_letters.Intersects(new[] { "z", "c" }));
            Assert.False(_letters.Intersects(new[] { "z" }));
            // A null second sequence counts as no overlap.
            Assert.False(_letters.Intersects(null));
        }

        [Fact]
        public void NullEntriesCountAsAbsent()
        {
            var nulls = new string[] { null, null };

            // Null entries count as absent: two nulls make Any false and IsNullOrEmpty true, one
            // null makes All false, and an empty array makes All true.
            Assert.False(nulls.Any());
            Assert.False(new[] { "a", null }.All());
            Assert.True(new string[0].All());
            Assert.True(nulls.IsNullOrEmpty());
        }

        [Fact]
        public void CombiningSequences()
        {
            var numbers = new[] { 1, 2, 2, 3 };

            Assert.Equal(new[] { 1, 2 }, numbers.Take(2));
            Assert.Empty(numbers.Take(0));
            // Duplicates and order from the left side are kept, giving 2,2,3, and a null right
            // side gives an empty result.
            Assert.Equal(new[] { 2, 2, 3 }, numbers.Intersect(new[] { 3, 2 }));
            Assert.Empty(numbers.Intersect(null));
            // Union concatenates without removing duplicates, and a null left side acts as empty.
            Assert.Equal(new[] { 1, 2, 2, 3, 4 }, numbers.Union(new[] { 4 }));
            Assert.Equal(new[] { 4 }, ((int[])null).Union(new[] { 4 }));
            // Each sequence in the array is appended in turn.
            Assert.Equal(new[] { 1, 2, 2, 3, 4, 5 }, numbers.Union(new[] { new[] { 4 }, new[] { 5 } }));
            Assert.Equal(new[] { 1, 2, 3 }, numbers.Distinct());
            // Every occurrence of 2 is removed.
            Assert.Equal(new[] { 1, 3 }, numbers.Except(new[] { 2 }));
            Assert.Equal(new[] { 1, 2, 2, 3, 9 }, numbers.Append(9));
            Assert.Equal(new[] { 9 }, ((int[])null).Append(9));
            Assert.Equal(new[] { 7 }, 7.AsEnumerable());
            Assert.Equal(new[] { 3, 2, 2, 1 }, numbers.Reverse());
        }

        [Fact]
        public void DistinctPooledTable()
        {
            // Distinct keeps each value's first position, so "b" comes before "a"; nulls are kept
            // once.
            Assert.Equal(new[] { "b", "a" }, new[] { "b", "a", "b" }.Distinct().ToArray());
            Assert.Equal(new[] { "a", "b" }, new[] { "a", "a", "b" }.Distinct().ToArray());
            Assert.Equal(new[] { "a", null }, new[] { "a", null, "a", null }.Distinct());

            // The private static list is read directly so its size can be compared before and
            // after an enumeration.
            var used = (List<Hashtable>)typeof(ExtensionsEnumerable)
                .GetField("_usedHashs", BindingFlags.NonPublic | BindingFlags.Static).GetValue(null);
            var loaned = used.Count;
            // Breaking out disposes the iterator after one element.
            foreach (var first in new[] { 1, 2 }.Distinct())
                break;
            // The list size must equal its value from before the loop.
            Assert.Equal(loaned, used.Count);
        }

        [Fact]
        public void ConversionAndIteration()
        {
            IEnumerable<int> numbers = new[] { 1, 2, 3 };
            var seen = new List<object>();

            Assert.Equal(new List<int> { 1, 2, 3 }, numbers.ToList());
            Assert.Equal(new[] { 1, 2, 3 }, numbers.ToArray());
            // Each Safe overload turns null into an empty sequence.
            Assert.Empty(((IEnumerable)null).Safe());
            Assert.Empty(((IEnumerable<int>)null).Safe());
            Assert.Empty(((ICollection<int>)null).Safe());
            // A non-null sequence comes back as the same instance.
            Assert.Same(numbers, numbers.Safe());
            // With no argument, Join separates items with ";". A null item becomes an empty slot,
            // and an empty sequence gives "".
            Assert.Equal("1;2;3", numbers.Join());
            Assert.Equal("a, , b", new[] { "a", null, "b" }.Join(", "));
            Assert.Equal("", new int[0].Join());

            // Both Foreach overloads visit items in order into the same list, so the generic items
            // come before "x".
            numbers.Foreach(n => seen.Add(n));
            ((IEnumerable)new[] { "x" }).Foreach(seen.Add);
            Assert.Equal(new object[] { 1, 2, 3, "x" }, seen);
        }

        [Fact]
        public void FrameInterpolation()
        {
            // deltaTime is a shared static, so it is set here to fix the step at 0.25 s for the
            // checks below.
            Time.deltaTime = 0.25f;

            // The steps run from 0 in deltaTime increments while below the duration. Passing true
            // appends the end value, so a zero duration gives just 1.
            Assert.Equal(new[] { 0f, 0.25f, 0.5f, 0.75f }, 1f.LerpDuration());
            Assert.Equal(new[] { 0f, 0.25f, 0.5f, 0.75f, 1f }, 1f.LerpDuration(true));
            Assert.Equal(new[] { 1f }, 0f.LerpDuration(true));
        }
    }
}

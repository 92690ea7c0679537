/*
 * Checks the general helpers. TryDispose disposes a value and returns null to assign back, and
 * Clone deep-copies a serializable object. The AbstractField accessors read and write through a
 * subclass's ref methods, and are also called through a null instance. IsDefault and SafeEquals
 * are checked with null inputs. NameField shows the two ref overrides a subclass supplies.
 */
using System;
using System.Collections.Generic;
using Rentetor.Tools.Extensions;
using Xunit;

namespace Rentetor.Tests
{
    public class SystemExtensionsTests
    {
        private class Resource : IDisposable
        {
            public bool disposed;
            public void Dispose() => disposed = true;
        }

        [Serializable]
        public class Save
        {
            public string name;
            public List<int> scores;
        }

        public class Person
        {
            public string name;
        }

        private class NameField : AbstractField<Person, string>
        {
            public override void Get(ref Person obj, ref string value) => value = obj.name;
            public override void Set(ref Person obj, ref string value) => obj.name = value;
        }

        [Fact]
        public void TryDisposeDisposesAndClears()
        {
            var resource = new Resource();
            // The second variable keeps the object reachable after field is cleared, so the
            // dispose flag can still be checked.
            var field = resource;

            // The returned null is assigned back, which disposes the object and clears the
            // variable in one step. A null input just returns null.
            field = field.TryDispose();

            Assert.Null(field);
            Assert.True(resource.disposed);
            Assert.Null(((Resource)null).TryDispose());
        }

        [Fact]
        public void CloneCopiesDeeply()
        {
            var save = new Save { name = "hero", scores = new List<int> { 1, 2 } };

            // The list is copied as well as the object, so the two Save instances share nothing.
            var copy = save.Clone();

            Assert.NotSame(save, copy);
            Assert.NotSame(save.scores, copy.scores);
            Assert.Equal("hero", copy.name);
            Assert.Equal(new[] { 1, 2 }, copy.scores);
        }

        [Fact]
        public void FieldAccessors()
        {
            var person = new Person { name = "Ann" };
            var field = new NameField();

            // These overloads take the object by value and return or store through the ref
            // overrides.
            Assert.Equal("Ann", field.Get(person));
            field.Set(person, "Bob");
            Assert.Equal("Bob", person.name);

            // A null accessor gives the default value, and Set through it leaves the name as
            // "Bob".
            Assert.Null(((NameField)null).Get(person));
            ((NameField)null).Set(person, "Eve");
            Assert.Equal("Bob", person.name);
        }

        [Fact]
        public void DefaultAndEquality()
        {
            Assert.True(0.IsDefault());
            Assert.False(1.IsDefault());
            Assert.True(((string)null).IsDefault());
            // SafeEquals treats two nulls as equal, compares by value, and is false when only one
            // side is null.
            Assert.True(((string)null).SafeEquals(null));
            Assert.True("a".SafeEquals(new string('a', 1)));
            Assert.False("a".SafeEquals(null));
        }
    }
}

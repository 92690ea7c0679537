using System;
using System.Collections.Generic;
using Rentetor.Extensions.Reflection;
using Rentetor.Tools.Extensions;
using Xunit;

namespace Rentetor.Tests
{
    public abstract class Animal { }
    public class Dog : Animal { }
    public class Puppy : Dog { }
    public class Cat : Animal { }

    public class MarkAttribute : Attribute
    {
        public string tag;
    }

    public class SpecialMarkAttribute : MarkAttribute { }

    [Mark(tag = "base")] public class Marked { }
    public class MarkedChild : Marked { }
    [SpecialMark] public class SpecialMarked { }

    public class ReflectionExtensionsTests
    {
        [Fact]
        public void ConcreteTypes()
        {
            var types = typeof(Animal).GetAllConcreteTypes().ToList();

            Assert.Equal(3, types.Count);
            Assert.Contains(typeof(Dog), types);
            Assert.Contains(typeof(Puppy), types);
            Assert.Contains(typeof(Cat), types);
            Assert.True(typeof(Dog).IsConcrete());
            Assert.False(typeof(Animal).IsConcrete());
            Assert.False(typeof(IDisposable).IsConcrete());
            Assert.False(typeof(List<int>).IsConcrete());
        }

        [Fact]
        public void AttributeLookup()
        {
            Assert.True(typeof(Marked).HasAttribute<MarkAttribute>());
            Assert.True(typeof(MarkedChild).HasAttribute(typeof(MarkAttribute)));
            Assert.False(typeof(Dog).HasAttribute<MarkAttribute>());
            Assert.False(((Type)null).HasAttribute<MarkAttribute>());
            Assert.False(typeof(Dog).HasAttribute(null));

            Assert.True(typeof(MarkedChild).TryGetAttribute(out MarkAttribute mark));
            Assert.Equal("base", mark.tag);
            Assert.False(typeof(Dog).TryGetAttribute(out mark));
            Assert.Null(mark);
            Assert.False(((Type)null).TryGetAttribute(out mark));
        }

        [Fact]
        public void HasAttributeMatchesExactTypesWhileTryGetAttributeFindsSubclasses()
        {
            Assert.False(typeof(SpecialMarked).HasAttribute<MarkAttribute>());
            Assert.True(typeof(SpecialMarked).TryGetAttribute(out MarkAttribute mark));
            Assert.IsType<SpecialMarkAttribute>(mark);
        }

        [Fact]
        public void CommonBaseType()
        {
            Assert.Equal(typeof(Animal), new Animal[] { new Dog(), null, new Cat() }.GetBaseType());
            Assert.True(new Animal[] { new Puppy(), new Dog() }.TryGetBaseType(out var baseType));
            Assert.Equal(typeof(Dog), baseType);

            Assert.False(new Animal[] { null }.TryGetBaseType(out baseType));
            Assert.Equal(typeof(Animal), baseType);
            Assert.False(((Animal[])null).TryGetBaseType(out baseType));
            Assert.Equal(typeof(Animal), baseType);

            Assert.True(typeof(Puppy).TryGetBase(typeof(Cat), out baseType));
            Assert.Equal(typeof(Animal), baseType);
            Assert.True(typeof(Cat).TryGetBase(typeof(Puppy), out baseType));
            Assert.Equal(typeof(Animal), baseType);
            Assert.False(typeof(IDisposable).TryGetBase(typeof(Cat), out baseType));
            Assert.Null(baseType);
            Assert.False(typeof(Cat).TryGetBase(null, out baseType));
        }
    }
}

/*
 * Checks the reflection helpers: concrete-type discovery across loaded assemblies, attribute
 * lookup and common-base search. The subjects are an Animal hierarchy and the Mark attribute pair
 * declared here. One fact builds a dynamic assembly, loads it from memory, and checks that
 * discovery still works when one of its types cannot resolve its base.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Reflection;
using System.Reflection.Emit;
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
            // Abstract Animal is excluded, and Puppy is found even though it derives from Animal
            // only through Dog.
            var types = typeof(Animal).GetAllConcreteTypes().ToList();

            Assert.Equal(3, types.Count);
            Assert.Contains(typeof(Dog), types);
            Assert.Contains(typeof(Puppy), types);
            Assert.Contains(typeof(Cat), types);
            Assert.True(typeof(Dog).IsConcrete());
            Assert.False(typeof(Animal).IsConcrete());
            // Interfaces are not concrete, and neither is the closed generic List<int>.
            Assert.False(typeof(IDisposable).IsConcrete());
            Assert.False(typeof(List<int>).IsConcrete());

            // A loaded assembly with one type whose base lives in an assembly that is not there.
            var missing = new PersistedAssemblyBuilder(new AssemblyName("MissingDependency"), typeof(object).Assembly);
            var missingBase = missing.DefineDynamicModule("MissingDependency").DefineType("MissingBase", TypeAttributes.Public);
            // MissingBase is created but its assembly is never saved or loaded, so the type built
            // on it below cannot be resolved.
            missingBase.CreateType();
            var partly = new PersistedAssemblyBuilder(new AssemblyName("PartlyLoadable"), typeof(object).Assembly);
            var module = partly.DefineDynamicModule("PartlyLoadable");
            module.DefineType("Unloadable", TypeAttributes.Public, missingBase).CreateType();
            module.DefineType("Loadable", TypeAttributes.Public, typeof(EventArgs)).CreateType();
            var image = new MemoryStream();
            // The assembly is written to an in-memory image and loaded from those bytes.
            partly.Save(image);
            var loadable = Assembly.Load(image.ToArray()).GetType("Loadable");

            // Loadable is still listed despite its sibling type, whose base is missing.
            Assert.Contains(loadable, typeof(EventArgs).GetAllConcreteTypes().ToList());
        }

        [Fact]
        public void AttributeLookup()
        {
            Assert.True(typeof(Marked).HasAttribute<MarkAttribute>());
            // The attribute is found on MarkedChild through its base class Marked. A null type or
            // a null attribute type gives false.
            Assert.True(typeof(MarkedChild).HasAttribute(typeof(MarkAttribute)));
            Assert.False(typeof(Dog).HasAttribute<MarkAttribute>());
            Assert.False(((Type)null).HasAttribute<MarkAttribute>());
            Assert.False(typeof(Dog).HasAttribute(null));

            // The inherited attribute instance is returned with its tag, and a failed lookup sets
            // the out value to null.
            Assert.True(typeof(MarkedChild).TryGetAttribute(out MarkAttribute mark));
            Assert.Equal("base", mark.tag);
            Assert.False(typeof(Dog).TryGetAttribute(out mark));
            Assert.Null(mark);
            Assert.False(((Type)null).TryGetAttribute(out mark));
        }

        [Fact]
        public void HasAttributeMatchesExactTypesWhileTryGetAttributeFindsSubclasses()
        {
            // HasAttribute matches the attribute type exactly, so SpecialMark does not count as
            // Mark. TryGetAttribute accepts the subclass and returns it.
            Assert.False(typeof(SpecialMarked).HasAttribute<MarkAttribute>());
            Assert.True(typeof(SpecialMarked).TryGetAttribute(out MarkAttribute mark));
            Assert.IsType<SpecialMarkAttribute>(mark);
        }

        [Fact]
        public void CommonBaseType()
        {
            // The null entry is skipped, and the common base of Dog and Cat is Animal.
            Assert.Equal(typeof(Animal), new Animal[] { new Dog(), null, new Cat() }.GetBaseType());
            Assert.True(new Animal[] { new Puppy(), new Dog() }.TryGetBaseType(out var baseType));
            Assert.Equal(typeof(Dog), baseType);

            // With no non-null entries, or a null array, the result is false, and the out value
            // falls back to the element type Animal.
            Assert.False(new Animal[] { null }.TryGetBaseType(out baseType));
            Assert.Equal(typeof(Animal), baseType);
            Assert.False(((Animal[])null).TryGetBaseType(out baseType));
            Assert.Equal(typeof(Animal), baseType);

            // TryGetBase gives the same answer in either order.
            Assert.True(typeof(Puppy).TryGetBase(typeof(Cat), out baseType));
            Assert.Equal(typeof(Animal), baseType);
            Assert.True(typeof(Cat).TryGetBase(typeof(Puppy), out baseType));
            Assert.Equal(typeof(Animal), baseType);
            // An interface shares no base class with Cat, so the result is false with a null type.
            Assert.False(typeof(IDisposable).TryGetBase(typeof(Cat), out baseType));
            Assert.Null(baseType);
            Assert.False(typeof(Cat).TryGetBase(null, out baseType));
        }
    }
}

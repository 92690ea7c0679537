/*
 * Equality helpers that go through EqualityComparer<T>.Default, so nulls and value types compare
 * without throwing.
 */
using System;
using System.Collections.Generic;

namespace Rentetor.Tools.Extensions
{
    public static class ExtensionsSystems
    {
        public static bool IsDefault<T>(this T x) => EqualityComparer<T>.Default.Equals(x, default(T));
        public static bool SafeEquals<T>(this T x, T y) => EqualityComparer<T>.Default.Equals(x, y);
    }
}

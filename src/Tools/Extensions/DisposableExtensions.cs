using System;

namespace Rentetor.Tools.Extensions
{
    /// <summary>
    /// Returns null so callers can dispose and clear a field in one statement, as in field =
    /// field.TryDispose().
    /// </summary>
    public static class DisposableExtensions
    {
        /// <summary>
        /// Call safely IDiposable.Dispose then return null.
        /// </summary>
        public static T TryDispose<T>(this T diposable) where T : class, IDisposable
        {
            diposable?.Dispose();
            return null;
        }
    }
}

/*
 * Disposes an object if it is not null and swallows any exception Dispose throws, so cleanup paths
 * can continue.
 */
using System;
using System.Runtime.CompilerServices;

namespace DisposeTools
{
    internal static class DisposableExtensions
    {
        [MethodImpl(MethodImplOptions.NoInlining)]
        public static void DisposeSafely(this IDisposable o)
        {
            try
            {
                o?.Dispose();
            }
            catch
            {
            }
        }
    }
}

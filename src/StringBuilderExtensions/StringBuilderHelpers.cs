/*
 * Extensions that delete one character in place from either end of a StringBuilder; the builder
 * must be non-empty, since Remove throws ArgumentOutOfRangeException when Length is 0.
 */
using System.Text;
using System.Runtime.CompilerServices;

namespace StringBuilderExtensions
{
    internal static class StringBuilderHelpers
    {
        [MethodImpl(MethodImplOptions.NoInlining)]
        public static void RemoveFirstChar(this StringBuilder builder)
        {
            builder.Remove(0, 1);
        }
        [MethodImpl(MethodImplOptions.NoInlining)]
        public static void RemoveLastChar(this StringBuilder builder)
        {
            builder.Remove(builder.Length - 1, 1);
        }
    }
}

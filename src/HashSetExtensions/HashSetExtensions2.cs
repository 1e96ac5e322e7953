/*
 * Adds each element of a sequence to a HashSet, and does nothing when either the set or the
 * sequence is null.
 */
using System.Collections.Generic;
using System.Runtime.CompilerServices;

namespace HashSetExtensions
{
    static class HashSetExtensions2
    {
        [MethodImpl(MethodImplOptions.NoInlining)]
        public static void AddItems<T>(this HashSet<T> o, IEnumerable<T> items)
        {
            if (o != null && items != null)
            {
                foreach (var item in items)
                {
                    // An element already in the set is left as is, because HashSet.Add returns
                    // false instead of throwing.
                    o.Add(item);
                }
            }
          
        }
    }
}

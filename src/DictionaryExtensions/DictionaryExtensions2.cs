/*
 * Adds a KeyValuePair to a Dictionary through its Key and Value, and does nothing when the
 * dictionary is null.
 */
using System.Collections.Generic;
using System.Windows;
using System.Runtime.CompilerServices;

namespace DictionaryExtensions
{
    static class DictionaryExtensions2
    {
        [MethodImpl(MethodImplOptions.NoInlining)]


        public static void AddPair<TKey, TValue>(this Dictionary<TKey, TValue> o, KeyValuePair<TKey, TValue> v)
        {
            if (o != null)
            {
                // Dictionary.Add throws ArgumentException if the key is already present.
                o.Add(v.Key, v.Value);
            }   
        }
    }
}

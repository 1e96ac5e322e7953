/*
 * Holds two values of independent types, fixed at construction, and gives them value equality. Two
 * pairs are equal when both elements compare equal under the default equality comparers, and their
 * hash codes then match. Null elements are allowed throughout.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Runtime.CompilerServices;

namespace Collections
{
    internal sealed class Pair<TFirst, TSecond>
    {
        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        private readonly TFirst first;

        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        private readonly TSecond second;

        [MethodImpl(MethodImplOptions.NoInlining)]
        [SpecialName]
        public TFirst First() => first;

        [MethodImpl(MethodImplOptions.NoInlining)]
        [SpecialName]
        public TSecond Second() => second;

        [MethodImpl(MethodImplOptions.NoInlining)]
        [DebuggerHidden]
        public Pair(TFirst first,
            TSecond second)
        {
            this.first = first;
            this.second = second;
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        [DebuggerHidden]
        public override bool Equals(object o)
        {
            // The as cast yields null for null or for any other type, including a pair with
            // different type arguments, so those compare unequal.
            Pair<TFirst, TSecond> other = o as Pair<TFirst, TSecond>;
            return other != null
                && EqualityComparer<TFirst>.Default.Equals(first, other.first)
                && EqualityComparer<TSecond>.Default.Equals(second, other.second);
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        [DebuggerHidden]
        public override int GetHashCode()
        {
            // Unchecked lets the multiply-and-add wrap on overflow instead of throwing; the
            // default comparer hashes a null element to zero.
            return unchecked((-234363838 * -1521134295 + EqualityComparer<TFirst>.Default.GetHashCode(first)) * -1521134295
                + EqualityComparer<TSecond>.Default.GetHashCode(second));
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        [DebuggerHidden]
        public override string ToString()
        {
            // Null elements become null arguments, which string.Format renders as empty text.
            return string.Format((IFormatProvider) null, LicenseValidation.LicenseChecker.LookupString(0), new object[] { first?.ToString(), second?.ToString() });
        }
    }
}

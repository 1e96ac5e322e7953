/*
 * Extension helpers on strings: a digit check, culture-invariant conversion to other types, and
 * SHA-256 and SHA-512 hashing whose digests are rendered as text through a shared private
 * formatter.
 */
using System;
using System.Globalization;
using System.Runtime.CompilerServices;
using System.Security.Cryptography;
using System.Text;

namespace StringTools
{
    internal static class StringExtensions2
    {
        [MethodImpl(MethodImplOptions.NoInlining)]
        public static bool IsNumeric(this string o)
        {
            if (string.IsNullOrEmpty(o))
                return false;
            foreach (char c in o)
            {
                // Only ASCII 0 to 9 pass, so signs, decimal points, spaces and other Unicode
                // digits make it false; "-5" and "1.0" both fail.
                if (c < '0' || c > '9')
                    return false;
            }
            return true;
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public static TResult ParseAs<TResult>(this string o)
        {
            if (o == null)
                return default (TResult);
            // With the invariant culture, "1.5" converts to 1.5 whatever the user's culture; text
            // that does not parse makes ChangeType throw.
            return o is TResult ? (TResult) (object) o : (TResult) Convert.ChangeType(o, typeof (TResult), CultureInfo.InvariantCulture);
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public static object ParseAs(this string o, System.Type targetType)
        {
            if (targetType.Equals(typeof (string)))
                return o;
            // Unlike the generic overload, an empty string gives null here instead of reaching
            // ChangeType.
            return string.IsNullOrEmpty(o) ? null : Convert.ChangeType(o, targetType, CultureInfo.InvariantCulture);
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public static string Sha256Hash(this string o, Encoding encoding = null)
        {
            // Text is encoded as UTF-8 unless another encoding is passed; a null string makes
            // GetBytes throw.
            using (var provider = new SHA256CryptoServiceProvider())
                return StringExtensions2.ToHexString(provider.ComputeHash((encoding ?? Encoding.UTF8).GetBytes(o)));
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public static string Sha512Hash(this string o, Encoding encoding = null)
        {
            using (var provider = new SHA512CryptoServiceProvider())
                return StringExtensions2.ToHexString(provider.ComputeHash((encoding ?? Encoding.UTF8).GetBytes(o)));
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        private static string ToHexString(byte[] o)
        {
            // The builder is sized for two characters per byte, and one formatted chunk is
            // appended for each digest byte.
            StringBuilder stringBuilder = new StringBuilder(o.Length * 2);
            foreach (byte num in o)
                stringBuilder.Append(num.ToString(LicenseValidation.LicenseChecker.LookupString(100), CultureInfo.InvariantCulture));
            return stringBuilder.ToString();
        }
    }
}

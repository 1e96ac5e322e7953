using System;
using System.Collections.Generic;
using System.Globalization;
using System.Runtime.CompilerServices;
using System.Text;
using LicenseValidation;

namespace CookieTools
{
    /// <summary>
    /// Cookie strings are parsed into name/value pairs, skipping fields whose names are reserved.
    /// </summary>
    internal static class CookieHelper
    {
        private static readonly string[] _reservedHeaderField = new string[] { LicenseChecker.LookupString(1762), LicenseChecker.LookupString(1778), LicenseChecker.LookupString(1796), LicenseChecker.LookupString(1816), LicenseChecker.LookupString(1828) };
        [MethodImpl(MethodImplOptions.NoInlining)]
        public static Dictionary<string, string> ParseCookies(string header)
        {
           var result = new Dictionary<string, string>();
            if (!string.IsNullOrEmpty(header))
            {
                foreach (var item in header.Split(new char[] { ';' }, StringSplitOptions.RemoveEmptyEntries))
                {
                    // One semicolon-separated piece yields at most one pair. Pieces with an empty
                    // key or value are dropped.
                    var kv = RemoveReservedHeaderField(item.Trim());
                    if (!string.IsNullOrEmpty(kv.Key) && !string.IsNullOrEmpty(kv.Value))
                    {
                        // Keys use the default case-sensitive comparer, and a later duplicate
                        // overwrites the earlier one.
                        if (result.ContainsKey(kv.Key))
                        {
                            result[kv.Key] = kv.Value;
                        }
                        else
                        {
                            result.Add(kv.Key, kv.Value);
                        }
                    }
                }
            }
            return result;
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public static string NormalizeCookies(string header)
        {
            if (string.IsNullOrEmpty(header))
            {
                return string.Empty;
            }

            var dictionary = ParseCookies(header);
            StringBuilder sb = new StringBuilder(header.Length);


            // The result can be empty even for a non-empty header when no piece yields a usable
            // pair.
            if (dictionary.Count > 0)
            {
                foreach (var item in dictionary)
                {
                    sb.AppendFormat(CultureInfo.CurrentCulture, LicenseChecker.LookupString(1734), item.Key, item.Value);
                }
                // Only reached when at least one entry was appended. It drops the final character
                // of the last formatted entry.
                sb.Remove(sb.Length - 1, 1);
            }
            return sb.ToString();
        }


        [MethodImpl(MethodImplOptions.NoInlining)]
        public static string MergeCookies(string header1, string header2)
        {
            if (header1 == null)
            {
                header1 = string.Empty;
            }

            // An empty second header returns header1 as given, without parsing or reformatting it.
            if (string.IsNullOrEmpty(header2))
            {
                return header1;
            }

            var dictionary = ParseCookies(header1);
            var dictionary2 = ParseCookies(header2);
            foreach (var item in dictionary2)
            {
                // Values from header2 win over header1 for the same key.
                if (dictionary.ContainsKey(item.Key))
                {
                    dictionary[item.Key] = item.Value;
                }
                else
                {
                    dictionary.Add(item.Key, item.Value);
                }
            }

            var mergedHeader = string.Empty;

            if (dictionary.Count > 0)
            {
                StringBuilder sb = new StringBuilder(header1.Length + header2.Length);
                foreach (var item in dictionary)
                {
                    sb.AppendFormat(CultureInfo.CurrentCulture, LicenseChecker.LookupString(1734), item.Key, item.Value);
                }
                sb.Remove(sb.Length - 1, 1);
                mergedHeader = sb.ToString();
            }

            return mergedHeader;
        }


        [MethodImpl(MethodImplOptions.NoInlining)]
        private static KeyValuePair<string, string> RemoveReservedHeaderField(string kv)
        {
            if (!string.IsNullOrEmpty(kv))
            {
                try
                {
                    // A piece can hold several tokens separated by commas or spaces. Only the
                    // first non-reserved pair is returned.
                    var sequence = kv.Split(new char[] { ',', ' ' }, StringSplitOptions.RemoveEmptyEntries);
                    var temp = new Dictionary<string, string>();
                    foreach (var item in sequence)
                    {
                        var i = item.IndexOf(LicenseChecker.LookupString(1756), StringComparison.OrdinalIgnoreCase);
                        // Requiring i > 0 rejects tokens with nothing before the separator. The
                        // value starts one character after it.
                        if (i > 0)
                        {
                            // Add throws on a name repeated within the piece. The catch then
                            // returns default, so the whole piece is dropped.
                            temp.Add(item.Substring(0, i), item.Substring(i + 1));
                        }
                    }

                    foreach (var item in temp)
                    {
                        if (!IsReservedHeader(item.Key))
                        {
                            return new KeyValuePair<string, string>(item.Key, item.Value);
                        }
                    }
                }
                catch (Exception)
                {
                }
            }
            return default(KeyValuePair<string, string>);
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        private static bool IsReservedHeader(string header)
        {
            for (int i = 0; i < _reservedHeaderField.Length; i++)
            {
                // The whole name must match a reserved field, ignoring case, so a cookie whose name
                // only begins with one is kept.
                if (string.Equals(header, _reservedHeaderField[i], StringComparison.OrdinalIgnoreCase))
                    return true;
            }
            return false;
        }
    }
}

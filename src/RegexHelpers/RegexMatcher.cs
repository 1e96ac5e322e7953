/*
 * Wraps .NET regular expressions in two styles: instances compile one pattern in the constructor
 * and reuse it for single-match queries, while the static methods take the pattern on each call.
 * Each query has a string form and an As form that passes the matched text to
 * StringExtensions2.ParseAs for conversion to TType. Group queries read the named group when one
 * is given and otherwise group 1, the first capturing group. The instance constructors default to
 * RegexOptions.None, whereas every static method defaults to IgnoreCase.
 */
using System.Linq;
using System.Runtime.CompilerServices;
using System.Collections.Generic;
using System.Text.RegularExpressions;
using StringTools;

namespace RegexHelpers
{
    /// <summary>
    /// 正则表达式基础封装
    /// </summary>
    internal class RegexMatcher
    {
        /// <summary>
        /// Set once in the constructor and never replaced, so every instance query runs the same
        /// pattern and options.
        /// </summary>
        private readonly Regex _regex;

        /// <summary>
        /// 构造正则表达式
        /// </summary>
        /// <param name="pattern">正则表达式规则</param>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public RegexMatcher(string pattern) : this(pattern, RegexOptions.None)
        {
        }

        /// <summary>
        /// 构造正则表达式
        /// </summary>
        /// <param name="pattern">正则表达式规则</param>
        /// <param name="options">匹配选项</param>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public RegexMatcher(string pattern, RegexOptions options)
        {
            // An invalid pattern makes the Regex constructor throw ArgumentException here, so a
            // bad pattern fails at construction instead of at the first query.
            _regex = new Regex(pattern, options);
        }

        /// <summary>
        /// 匹配一次
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public string FirstMatch(string input)
        {
            var match = _regex.Match(input);

            if (match != null && match.Success)
            {
                return match.Value;
            }

            // A failed match yields an empty string instead of null, so callers cannot tell it
            // apart from a zero-length match.
            return string.Empty;
        }

        /// <summary>
        /// 匹配一次，并转换为指定类型
        /// </summary>
        /// <typeparam name="TType">目标类型</typeparam>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public TType FirstMatchAs<TType>(string input)
        {
            var match = _regex.Match(input);

            if (match != null && match.Success)
            {
                return StringExtensions2.ParseAs<TType>(match.Value);
            }

            // On a failed match ParseAs is skipped and default(TType) comes back directly, e.g. 0
            // for int, whereas MatchValueAs always calls ParseAs and passes it an empty string.
            return default(TType);
        }

        /// <summary>
        /// 匹配一次，获取其中一处值
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public string FirstGroup(string input, string groupName = null)
        {
            var match = _regex.Match(input);

            if (match != null && match.Success)
            {
                // With groupName null the first capturing group is read: for pattern id=(\d+) and
                // input id=42 this returns 42, whereas the whole match would be id=42. A group
                // that took no part in the match gives an empty string.
                return groupName == null ? match.Groups[1].Value : match.Groups[groupName].Value;
            }

            return string.Empty;
        }

        /// <summary>
        /// 匹配一次，获取其中一处值，并转换为指定类型
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public TType FirstGroupAs<TType>(string input, string groupName = null)
        {
            var match = _regex.Match(input);

            if (match != null && match.Success)
            {
                // Chooses the group the same way as FirstGroup, then converts its text; input that
                // does not match returns default(TType) without calling ParseAs.
                return groupName == null ? StringExtensions2.ParseAs<TType>(match.Groups[1].Value) : StringExtensions2.ParseAs<TType>(match.Groups[groupName].Value);
            }

            return default(TType);
        }

        /// <summary>
        /// 匹配一次
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public static string MatchValue(string input, string pattern, RegexOptions options = RegexOptions.IgnoreCase)
        {
            // When nothing matches, Regex.Match returns an unsuccessful match whose Value is
            // empty, so the result is an empty string.
            return Regex.Match(input, pattern, options).Value ?? string.Empty;
        }

        /// <summary>
        /// 匹配一次，并转换为指定类型
        /// </summary>
        /// <typeparam name="TType">目标类型</typeparam>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public static TType MatchValueAs<TType>(string input, string pattern, RegexOptions options = RegexOptions.IgnoreCase)
        {
            // The text is passed straight through, so a failed match hands an empty string to
            // ParseAs.
            return StringExtensions2.ParseAs<TType>(MatchValue(input, pattern, options));
        }

        /// <summary>
        /// 匹配多次
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public static List<string> MatchAll(string input, string pattern, RegexOptions options = RegexOptions.IgnoreCase)
        {
            var results = new List<string>();
            var matches = Regex.Matches(input, pattern, options);

            // Matches arrive in input order and do not overlap, because each scan resumes after
            // the previous match; pattern \d+ over a1b22c333 gives 1, 22 and 333.
            if (matches != null && matches.Count > 0)
            {
                foreach (Match match in matches)
                {
                    results.Add(match.Value);
                }
            }
            return results;
        }

        /// <summary>
        /// 匹配多次，并转换为指定类型
        /// </summary>
        /// <typeparam name="TType">目标类型</typeparam>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public static List<TType> MatchAllAs<TType>(string input, string pattern, RegexOptions options = RegexOptions.IgnoreCase)
        {
            // Each matched string is converted separately, keeping order and count; the lambda
            // runs inside ToList, so anything ParseAs throws surfaces from this call.
            return MatchAll(input, pattern, options)
                .Select(value => StringExtensions2.ParseAs<TType>(value))
                .ToList();
        }

        /// <summary>
        /// 匹配一次，获取其中一处值
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public static string MatchGroup(string input, string pattern, string groupName = null, RegexOptions options = RegexOptions.IgnoreCase)
        {
            var match = Regex.Match(input, pattern, options);

            if (match != null && match.Success)
            {
                // Selects the group exactly as FirstGroup does, but with the pattern and options
                // supplied on each call.
                return groupName == null ? match.Groups[1].Value : match.Groups[groupName].Value;
            }

            return string.Empty;
        }

        /// <summary>
        /// 匹配一次，获取其中一处值，并转换为指定类型
        /// </summary>
        /// <typeparam name="TType">目标类型</typeparam>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public static TType MatchGroupAs<TType>(string input, string pattern, string groupName = null, RegexOptions options = RegexOptions.IgnoreCase)
        {
            // A failed match passes an empty string to ParseAs, unlike FirstGroupAs, which returns
            // default(TType) directly.
            return StringExtensions2.ParseAs<TType>(MatchGroup(input, pattern, groupName, options));
        }

        /// <summary>
        /// 匹配多次，并返回所有指定的地方值
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public static List<string> MatchGroups(string input, string pattern, string groupName = null, RegexOptions options = RegexOptions.IgnoreCase)
        {
            var results = new List<string>();
            var matches = Regex.Matches(input, pattern, options);

            if (matches != null && matches.Count > 0)
            {
                // The groupName test sits outside the loops, so each branch reads the same group
                // from every match. A match in which the group did not take part adds an empty
                // string, so the list length equals the match count.
                if (groupName == null)
                {
                    foreach (Match match in matches)
                    {
                        results.Add(match.Groups[1].Value);
                    }
                }
                else
                {
                    foreach (Match match in matches)
                    {
                        results.Add(match.Groups[groupName].Value);
                    }
                }
            }
            return results;
        }

        /// <summary>
        /// 匹配多次，并返回所有指定的地方值
        /// </summary>
        /// <typeparam name="TType">目标类型</typeparam>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public static List<TType> MatchGroupsAs<TType>(string input, string pattern, string groupName = null, RegexOptions options = RegexOptions.IgnoreCase)
        {
            // Converts each group value separately, keeping the order and the empty entries that
            // MatchGroups produced.
            return MatchGroups(input, pattern, groupName, options)
                .Select(value => StringExtensions2.ParseAs<TType>(value))
                .ToList();
        }
    }
}

/*
 * Holds named string parameters under lowercase keys and converts them between command-line
 * arguments, an existing dictionary and flat text. Both constructors that take input unescape
 * values with Uri.UnescapeDataString and store them through the indexer, which lowercases the key,
 * so later keys differing only in case overwrite earlier ones. ToQueryString re-escapes values
 * while ToString writes them raw, and both join each pair as prefix, key, separator, value,
 * separator from the same LookupString entries.
 */
using System;
using System.Collections.Generic;
using System.Text;
using System.Linq;

namespace QueryStrings
{
	/// <summary>
	/// Enumeration yields the stored lowercase keys with their unescaped values, in the
	/// dictionary's own order.
	/// </summary>
	class QueryCollection : System.Collections.Generic.IEnumerable<System.Collections.Generic.KeyValuePair<string, string>>, System.Collections.IEnumerable
	{
		[System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
		public QueryCollection()
		{
			Runtime.NoOpHost.Initialize();
			parameters = new System.Collections.Generic.Dictionary<string, string>();
		}

		[System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
		public QueryCollection(System.Collections.Generic.Dictionary<string, string> values)
		{
			Runtime.NoOpHost.Initialize();
			parameters = new System.Collections.Generic.Dictionary<string, string>();
			foreach (System.Collections.Generic.KeyValuePair<string, string> pair in values)
			{
				// Null or empty values become empty strings, since UnescapeDataString is only
				// reached for non-empty input.
				this[pair.Key] = string.IsNullOrEmpty(pair.Value) ? string.Empty : System.Uri.UnescapeDataString(pair.Value);
			}
		}

		[System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
		public QueryCollection(string[] args)
		{
			Runtime.NoOpHost.Initialize();
			parameters = new System.Collections.Generic.Dictionary<string, string>();
			for (int index = 0; index < args.Length; index++)
			{
				string name = args[index];
				// Only arguments beginning with the prefix from LookupString(4592) start a pair,
				// and other arguments are skipped unless consumed as a value. The Substring(2)
				// below assumes that prefix is two characters long.
				if (name.StartsWith(LicenseValidation.LicenseChecker.LookupString(4592), System.StringComparison.Ordinal))
				{
					name = name.Substring(2);
					// A prefixed name in last position has no value and is dropped. For two args,
					// a prefixed X followed by a%20b, the loop stores key x with value "a b" and
					// advances index past the value.
					if (index + 1 < args.Length)
					{
						string rawValue = args[index + 1];
						string value = string.IsNullOrEmpty(rawValue) ? string.Empty : System.Uri.UnescapeDataString(rawValue);
						this[name] = value;
						index++;
					}
				}
			}
		}

		public string this[string key]
		{
			[System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
			get
			{
				// Lowercasing with the invariant culture makes lookup case-insensitive, and a null
				// key throws here.
				key = key.ToLowerInvariant();
				if (parameters.ContainsKey(key))
				{
					return parameters[key];
				}
				// A missing key reads as an empty string, so callers cannot tell an absent key
				// from an empty value.
				return string.Empty;
			}
			[System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
			set
			{
				// The setter adds or overwrites, so assigning an existing key never throws.
				key = key.ToLowerInvariant();
				if (parameters.ContainsKey(key))
				{
					parameters[key] = value;
				}
				else
				{
					parameters.Add(key, value);
				}
			}
		}

		[System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
		public System.Collections.Generic.IEnumerator<System.Collections.Generic.KeyValuePair<string, string>> GetEnumerator()
		{
			return parameters.GetEnumerator();
		}

		[System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
		System.Collections.IEnumerator System.Collections.IEnumerable.GetEnumerator()
		{
			return parameters.GetEnumerator();
		}

		[System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
		public bool Remove(string key)
		{
			key = key.ToLowerInvariant();
			// Returns false for an absent key without throwing.
			return parameters.ContainsKey(key) && parameters.Remove(key);
		}

		[System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
		public string ToQueryString()
		{
			System.Text.StringBuilder builder = new System.Text.StringBuilder();
			foreach (System.Collections.Generic.KeyValuePair<string, string> pair in parameters)
			{
				// Null values are written as empty before escaping, and only values are escaped
				// while keys are written as stored.
				builder.Append(LicenseValidation.LicenseChecker.LookupString(4592) + pair.Key + LicenseValidation.LicenseChecker.LookupString(354) + System.Uri.EscapeDataString(pair.Value ?? string.Empty) + LicenseValidation.LicenseChecker.LookupString(354));
			}
			// TrimEnd strips only trailing whitespace from the joined text.
			return builder.ToString().TrimEnd();
		}

		[System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
		public System.Collections.Generic.Dictionary<string, string> ToDictionary()
		{
			// Returns a separate copy, so changes to it do not affect this collection.
			return new System.Collections.Generic.Dictionary<string, string>(parameters);
		}

		[System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
		public override string ToString()
		{
			System.Text.StringBuilder builder = new System.Text.StringBuilder();
			foreach (System.Collections.Generic.KeyValuePair<string, string> pair in parameters)
			{
				// Values are appended unescaped, so a value containing percent sequences would
				// change if passed back through the args constructor, which unescapes it.
				builder.Append(LicenseValidation.LicenseChecker.LookupString(4592) + pair.Key + LicenseValidation.LicenseChecker.LookupString(354) + pair.Value + LicenseValidation.LicenseChecker.LookupString(354));
			}
			return builder.ToString().TrimEnd();
		}

		/// <summary>
		/// Keys are always lowercase invariant, since every write goes through the indexer setter.
		/// </summary>
		private readonly System.Collections.Generic.Dictionary<string, string> parameters;
	}
}

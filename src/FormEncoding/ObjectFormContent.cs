using Collections;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net.Http;
using System.Net.Http.Headers;
using System.Reflection;
using System.Text;
using System.Web;

namespace FormEncoding
{
    /// <summary>
    /// Form data in application/x-www-form-urlencoded encoding.
    /// </summary>
    internal class ObjectFormContent : ByteArrayContent
    {
        /// <summary>
        /// Media type for form data.
        /// </summary>
        public static readonly string FormMediaType = "application/x-www-form-urlencoded";

        private static readonly byte[] EmptyBytes = new byte[] { };

        public ObjectFormContent(object o) : base(GetContentBytes(o))
        {
            Headers.ContentType = new MediaTypeHeaderValue(FormMediaType);
        }

        /// <summary>
        /// Empty or null gives an empty string. Spaces become "+" in form style, so "a b&amp;c"
        /// encodes as "a+b%26c".
        /// </summary>
        private static string EncodeComponent(string o)
        {
            if (string.IsNullOrEmpty(o)) return string.Empty;

            // HttpUtility.UrlEncode doesn't encode all URL unsafe characters,
            // so use Uri.EscapeDataString instead which does
            return Uri.EscapeDataString(o).Replace("%20", "+");
        }

        private static byte[] GetContentBytes(object o)
        {
            // A null object gives an empty body.
            if (o == null) return EmptyBytes;

            string s = o as string;
            if (s != null) return GetStringBytes(s);

            // if value type is not string, then assume parameters are given as
            // anonymous type instance or some other object with properties
            string content = string.Empty;

            // algorithm:
            // - get value of all properties, with reflection
            // - create form data URL encoded string

            if (string.IsNullOrEmpty(content))
            {
                // Only public instance properties are read and become fields.
                PropertyInfo[] properties = o.GetType().GetProperties();

                IEnumerable<Pair<PropertyInfo, object>> kvps =
                    from prop in properties
                    select new Pair<PropertyInfo, object>(prop, prop.GetValue(o, null));

                // A null property value becomes an empty string, so { a = 1, b = null } gives
                // "a=1&b=".
                content = string.Join("&",
                    from kvp in kvps
                    select EncodeComponent(kvp.First().Name) + "=" + EncodeComponent(Convert.ToString(kvp.Second())));
            }

            return Encoding.UTF8.GetBytes(content);
        }

        private static byte[] GetStringBytes(string o)
        {
            if (string.IsNullOrEmpty(o)) return EmptyBytes;
            // Text is taken as already encoded, and only "%20" is changed to "+".
            return Encoding.UTF8.GetBytes(o.Replace("%20", "+"));
        }
    }
}

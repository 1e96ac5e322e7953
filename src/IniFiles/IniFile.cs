using System;
using System.Runtime.InteropServices;
using System.Text;
using CookieTools;
using NativeCookies;

namespace IniFiles
{
    /// <summary>
    /// The WebBrowser's cookie store. The WebBrowser shares wininet's cookies, so they are read and
    /// written through wininet.
    /// </summary>
    internal static class IniFile
    {
        private const int InternetCookieHttpOnly = 0x2000;
        private const int ErrorInsufficientBuffer = 122;

        /// <summary>
        /// Returns the cookie header for the url, or an empty string when it has no cookie.
        /// </summary>
        public static string ReadCookies(string url)
        {
            uint size = 1024;
            var data = new StringBuilder((int)size);
            if (CookieNative.InternetGetCookieEx(url, null, data, ref size, InternetCookieHttpOnly, IntPtr.Zero))
            {
                return data.ToString();
            }

            // A buffer that is too small leaves the length needed in size; any other failure means
            // there is no cookie.
            if (Marshal.GetLastWin32Error() != ErrorInsufficientBuffer)
            {
                return string.Empty;
            }

            data = new StringBuilder((int)size + 1);
            return CookieNative.InternetGetCookieEx(url, null, data, ref size, InternetCookieHttpOnly, IntPtr.Zero) ? data.ToString() : string.Empty;
        }

        /// <summary>
        /// Writes each name and value of the cookie header for the url. Reserved fields such as the
        /// path or the expiry are not written.
        /// </summary>
        public static void WriteCookies(string url, string cookie)
        {
            foreach (var item in CookieHelper.ParseCookies(cookie))
            {
                CookieNative.InternetSetCookie(url, item.Key, item.Value);
            }
        }
    }
}

/*
 * Exposes the wininet calls that read and write cookies in the WinINet cookie store.
 */
using System;
using System.Text;
using System.Runtime.InteropServices;

namespace NativeCookies
{
    internal static class CookieNative
    {
        /// <summary>
        /// Size is passed by reference because it carries the StringBuilder capacity in and the
        /// length the cookie data needs out. A caller can then retry with a larger buffer.
        /// </summary>
        [DllImport("wininet.dll", EntryPoint = "InternetGetCookieEx", CharSet = CharSet.Auto, SetLastError = true)]
        public static extern bool InternetGetCookieEx(string url, string cookieName, StringBuilder cookieData, ref uint size, int flags, IntPtr reserved);
        [DllImport("wininet.dll", EntryPoint = "InternetSetCookie", CharSet = CharSet.Auto, SetLastError = true)]
        public static extern bool InternetSetCookie(string url, string cookieName, string cookieData);
        /// <summary>
        /// This variant takes flags and a reserved pointer, and returns an int cookie state rather
        /// than a bool.
        /// </summary>
        [DllImport("wininet.dll", EntryPoint = "InternetSetCookieEx", CharSet = CharSet.Auto, SetLastError = true)]
        public static extern int InternetSetCookieEx(string url, string cookieName, string cookieData, int flags, IntPtr reserved);
    }
}

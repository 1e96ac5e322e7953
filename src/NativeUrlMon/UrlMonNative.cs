/*
 * Exposes urlmon's UrlMkSetSessionOption; CharSet.Ansi marshals pBuffer as a narrow string whose
 * length goes in dwBufferLength.
 */
using System.Runtime.InteropServices;

namespace NativeUrlMon
{
    internal static class UrlMonNative
    {
        [DllImport("urlmon.dll", EntryPoint = "UrlMkSetSessionOption", CharSet = CharSet.Ansi)]
        public static extern int UrlMkSetSessionOption(int dwOption, string pBuffer, int dwBufferLength, int dwReserved);
    }
}

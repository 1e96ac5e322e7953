/*
 * Exposes gdi32 BitBlt, which copies a block of pixels from one device context to another using
 * the raster operation in dwRop.
 */
using System.Runtime.InteropServices;

namespace NativeGdi
{
    internal static class GdiNative
    {
        [DllImport("gdi32.dll", EntryPoint = "BitBlt", CharSet = CharSet.Auto, ExactSpelling = true, SetLastError = true)]
        public static extern int BitBlt(HandleRef hDC, int x, int y, int nWidth, int nHeight, HandleRef hSrcDC, int xSrc, int ySrc, int dwRop);
    }
}

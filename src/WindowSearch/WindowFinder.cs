using System;
using System.Collections.Generic;
using System.Runtime.InteropServices;

namespace WindowSearch
{
    internal static class WindowFinder
    {
        [DllImport("user32.dll", EntryPoint = "FindWindowEx", CharSet = CharSet.Auto, SetLastError = true)]
        private static extern IntPtr FindWindowEx(IntPtr parent, IntPtr childAfter, string className, string windowName);

        /// <summary>
        /// Yields every window below parent, at any depth, whose class matches and whose title
        /// matches when one is given. childAfter only skips the direct children up to it.
        /// </summary>
        public static IEnumerable<IntPtr> FindWindowsMatching(IntPtr parent, IntPtr childAfter, string windowName, string className)
        {
            for (var found = FindWindowEx(parent, childAfter, className, windowName); found != IntPtr.Zero; found = FindWindowEx(parent, found, className, windowName))
            {
                yield return found;
            }

            for (var child = FindWindowEx(parent, childAfter, null, null); child != IntPtr.Zero; child = FindWindowEx(parent, child, null, null))
            {
                foreach (var found in FindWindowsMatching(child, IntPtr.Zero, windowName, className))
                {
                    yield return found;
                }
            }
        }
    }
}

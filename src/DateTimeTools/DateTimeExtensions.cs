/*
 * Formats a DateTime with a format string fetched by index from LicenseChecker, using the current
 * culture's date and time conventions.
 */
using System;
using System.Globalization;
using System.Runtime.CompilerServices;

namespace DateTimeTools
{
    internal static class DateTimeExtensions
    {
        [MethodImpl(MethodImplOptions.NoInlining)]
        public static string ToLocalizedString(this System.DateTime o)
        {
            return o.ToString(LicenseValidation.LicenseChecker.LookupString(58), DateTimeFormatInfo.CurrentInfo);
        }
    }
}

/*
 * Reports whether a type implements a given interface or is, or derives from, a given class,
 * matching generic types by their open definition.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.CompilerServices;

namespace TypeTools
{
    internal static class TypeExtensions
    {
        [MethodImpl(MethodImplOptions.NoInlining)]
        public static bool ImplementsOrInherits(this System.Type o, System.Type targetType)
        {
            TypeExtensions.TypeMatcher matcher = new TypeExtensions.TypeMatcher();
            matcher.TargetType = targetType;
            if (o == null)
                throw new ArgumentNullException(LicenseValidation.LicenseChecker.LookupString(108));
            if (matcher.TargetType == null)
                throw new ArgumentNullException(LicenseValidation.LicenseChecker.LookupString(120));
            // Interfaces are checked first, then the type itself and its base classes; object is
            // never compared, so a target of object gives false.
            if (o.GetInterfaces().Any(matcher.Matches))
                return true;
            for (; o != null && o != typeof (object); o = o.BaseType)
            {
                if (matcher.Matches(o))
                    return true;
            }
            return false;
        }

        private sealed class TypeMatcher
        {
            public System.Type TargetType;

            [MethodImpl(MethodImplOptions.NoInlining)]
            internal bool Matches(System.Type o)
            {
                // List<int> is reduced to List<> before comparison, so an open target like List<>
                // matches, while a closed target such as IEnumerable<int> never matches a generic
                // type.
                return this.TargetType == (o.IsGenericType ? o.GetGenericTypeDefinition() : o);
            }
        }
    }
}

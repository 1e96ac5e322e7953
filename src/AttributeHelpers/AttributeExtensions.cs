/*
 * Reads attributes by reflection, from the runtime type of any object or from the declared field
 * behind an enum value, returning the first match or null when none exists. The Description
 * helpers unwrap DescriptionAttribute.Description from those results and yield null when the
 * attribute is absent.
 */
using System;
using System.ComponentModel;
using System.Runtime.CompilerServices;
using System.Reflection;
namespace AttributeHelpers
{
    internal static class AttributeExtensions
    {
        [MethodImpl(MethodImplOptions.NoInlining)]
        public static TAttribute GetAttribute<TAttribute>(this object value) where TAttribute : Attribute
        {
            // Uses the runtime type, not the static type, and passes false, so attributes declared
            // only on a base class are not found.
            var attributes = value.GetType()
                    .GetCustomAttributes(typeof(TAttribute), false);

            if (attributes.Length == 0)
            {
                return default(TAttribute);
            }

            return attributes[0] as TAttribute;
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public static TAttribute GetEnumAttribute<TAttribute>(this Enum value) where TAttribute : Attribute
        {
            // ToString supplies the member name, e.g. Color.Red becomes "Red", and that name
            // selects the enum field whose attributes are read.
            var attributes = value.GetType()
                    .GetField(value.ToString())
                    .GetCustomAttributes(typeof(TAttribute), false);

            if (attributes.Length == 0)
            {
                return default(TAttribute);
            }

            return attributes[0] as TAttribute;
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public static string GetDescription(this object value)
        {
            return value.GetAttribute<DescriptionAttribute>()?.Description;
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public static string GetEnumDescription(this Enum value)
        {
            return value.GetEnumAttribute<DescriptionAttribute>()?.Description;
        }
    }
}

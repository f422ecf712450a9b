using System;
using System.ComponentModel;
using System.Linq;
using System.Reflection;
using System.Runtime.Serialization;
using System.Xml.Linq;

namespace EvreVex.Sync.Common.XmlLinq
{
    /// <summary>
    /// Defines a set of <see cref="System.Xml.Linq.XElement"/> extension methods.
    /// </summary>
    internal static class XElementExtensions
    {
        /// <summary>
        /// Returns the value of the specified element or the default value of the target type.
        /// </summary>
        /// <typeparam name="T">The type of value required.</typeparam>
        /// <param name="element">The element from where the value should be extracted.</param>
        /// <returns>The value of the specified element.</returns>
        public static T ValueOrDefault<T>(this XElement element)
        {
            return ValueOrDefault(element, default(T));
        }

        /// <summary>
        /// Returns the value of the specified element or the supplied default value of the target type.
        /// </summary>
        /// <typeparam name="T">The type of value required.</typeparam>
        /// <param name="element">The element from where the value should be extracted.</param>
        /// <param name="defaultValue">The default value to be used if the element has no value.</param>
        /// <returns>The value of the specified element or a default value.</returns>
        public static T ValueOrDefault<T>(this XElement element, T defaultValue)
        {
            T result = defaultValue;
            Type targetType = typeof (T);

            // A missing element and an empty element both give the default. Whitespace counts as a
            // value and goes on to conversion.
            if (element == null || string.IsNullOrEmpty(element.Value))
            {
                result = defaultValue;
            }
            else if (targetType.IsEnum)
            {
                var enumvalue = element.Value;
                // Enum text is matched against each member's EnumMember value, ignoring case, not
                // against the member name. Single() throws if any member lacks exactly one such
                // attribute.
                foreach (var name in Enum.GetNames(targetType))
                {
                    var field = targetType.GetField(name);
                    if (string.Equals(
                            ((EnumMemberAttribute)field.GetCustomAttributes(typeof(EnumMemberAttribute), true).Single())
                                .Value, enumvalue,
                            StringComparison.InvariantCultureIgnoreCase))
                    {
                        // There is no break, so if several members match the last one wins. No
                        // match leaves the default.
                        result = (T)field.GetValue(null);
                    }
                }
            }
            else
            {
                string s = element.Value;
                var converter = TypeDescriptor.GetConverter(typeof(T));
                // Text the converter cannot parse throws here rather than falling back to the
                // default.
                result = (T)converter.ConvertFromString(s);
            }

            return result;
        }
    }
}

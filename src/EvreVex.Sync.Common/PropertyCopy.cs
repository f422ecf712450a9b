using System.Linq;
using System.Reflection;

namespace EvreVex.Sync.Common
{
    /// <summary>
    /// Copies property values between objects of different types
    /// </summary>
    public static class PropertyCopy
    {
        /// <summary>
        /// Copies every readable public property of the source to the target's writable public property of the same name and type
        /// </summary>
        /// <param name="source">Source object to copy properties from</param>
        /// <param name="target">Target object to copy properties to</param>
        public static void Copy(object source, object target)
        {
            // Property types must match exactly, so int does not copy to int?. Indexers are
            // skipped. A null source or target throws.
            var targetProperties = target.GetType().GetProperties(BindingFlags.Public | BindingFlags.Instance)
                .Where(p => p.CanWrite && p.GetSetMethod() != null && p.GetIndexParameters().Length == 0)
                .ToDictionary(p => p.Name);

            foreach (var sourceProperty in source.GetType().GetProperties(BindingFlags.Public | BindingFlags.Instance))
            {
                PropertyInfo targetProperty;
                if (sourceProperty.CanRead && sourceProperty.GetIndexParameters().Length == 0
                    && targetProperties.TryGetValue(sourceProperty.Name, out targetProperty)
                    && targetProperty.PropertyType == sourceProperty.PropertyType)
                {
                    // Reference values are assigned, not cloned, so both objects share them. A
                    // throwing getter or setter surfaces as TargetInvocationException.
                    targetProperty.SetValue(target, sourceProperty.GetValue(source));
                }
            }
        }
    }
}

using System.Linq;

namespace EvreVex.Sync.Common
{
    /// <summary>
    /// Provides extension methods for easily copying object properties from 1 object to another
    /// </summary>
    public static class PropertyCopyExtensions
    {
        /// <summary>
        /// Copies all object properties that have the same name and type from this object to the supplied target object
        /// </summary>
        /// <param name="source">Source object to copy properties from</param>
        /// <param name="target">Target object to copy properties to</param>
        /// <returns>The target/destination object that has had the properties copied to it; can be simply ignored</returns>
        /// <typeparam name="T">The explicit type of the target object; allows inline initialization using the object initializer pattern</typeparam>
        public static T CopyTo<T>(this object source, T target)
        {
            // copy all of the values
            PropertyCopy.Copy(source, target);
            // return the new object that has been changed/updated based on the source
            return target;
        }

        /// <summary>
        /// Copies all object properties that have the same name and type from this object to a new object of the specified type
        /// </summary>
        public static T CopyToNew<T>(this object source)
            where T : new()
        {
            // first, create the new object instance
            var target = new T();
            // copy all of the values
            PropertyCopy.Copy(source, target);
            // return the new object that has been changed/updated based on the source
            return target;
        }
    }
}

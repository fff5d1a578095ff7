using ECOPES.Record;
using ECOPES.Record.Common;
using System;
using System.Reflection;

namespace ECOPES.Model.Extension
{
    /// <summary>
    /// Reflection-based copy helpers. Property lookups are by name and public instance only, and a
    /// missing name fails at the point of use rather than being skipped.
    /// </summary>
    public static class EntityExtension
    {
        /// <summary>
        /// Copies the specified properties from the source object to the destination object.
        /// </summary>
        /// <typeparam name="T">The type of the source object.</typeparam>
        /// <typeparam name="U">The type of the destination object.</typeparam>
        /// <param name="source">The source object.</param>
        /// <param name="destination">The destination object.</param>
        /// <param name="propertyNames">An array of property names to be copied.</param>
        /// <returns>The destination object with the copied properties.</returns>
        public static U CopyPropertiesTo<T, U>(this T source, U destination, string[] propertyNames)
        {
            // Types come from the generic arguments, not the runtime objects, so a property
            // declared only on a derived type of the source or destination is not found.
            Type st = typeof(T);
            Type dt = typeof(U);

            foreach (var p in propertyNames)
            {
                // GetProperty returns null for an unknown name, so a name absent on either side
                // makes the next lines throw NullReferenceException.
                var sP = st.GetProperty(p);
                var dP = dt.GetProperty(p);
                var o = sP.GetValue(source);
                dP.SetValue(destination, o);
            }

            return destination;
        }

        /// <summary>
        /// Copies the structured properties from the source object to the destination object.
        /// </summary>
        /// <typeparam name="T">The type of the source object.</typeparam>
        /// <typeparam name="U">The type of the destination object.</typeparam>
        /// <param name="source">The source object.</param>
        /// <param name="destination">The destination object.</param>
        /// <param name="propertyNames">An array of property names to be copied.</param>
        /// <returns>The destination object with the copied properties.</returns>
        public static U CopyStructuredPropertiesTo<T, U>(this T source, U destination, string[] propertyNames)
        {
            Type st = typeof(T);
            Type dt = typeof(U);

            // For a struct U every SetValue below writes into this box, and the cast at the end
            // is what carries the changes back.
            object dest = destination;

            foreach (var p in propertyNames)
            {
                var dP = dt.GetProperty(p);

                var pt = typeof(LanguageString);

                // LanguageString destinations are assembled from flattened source properties named
                // by the destination name plus each LanguageString property name, so "Name" reads
                // e.g. "Name" + a component name.
                if (dP.PropertyType == pt || Nullable.GetUnderlyingType(dP.PropertyType) == pt)
                {
                    object o = new LanguageString();
                    foreach (var cp in pt.GetProperties())
                    {
                        // Every public property of LanguageString needs a matching source
                        // property, otherwise ccp is null and GetValue throws.
                        var ccp = st.GetProperty(p + cp.Name);
                        // Values that are not strings become null through the as cast instead of
                        // failing.
                        var cv = ccp.GetValue(source) as string;
                        cp.SetValue(o, cv);
                    }
                    dP.SetValue(dest, o);
                }
                else
                {
                    PropertyInfo sP = st.GetProperty(p);
                    
                    var o = sP.GetValue(source);
                    dP.SetValue(dest, o);
                }
            }

            // Unboxing the written copy back into destination is required for value types; for
            // reference types it is the same instance.
            destination = (U)dest;

            return destination;
        }

        /// <summary>
        /// Performs a shallow copy of the specified source object.
        /// </summary>
        /// <typeparam name="T">The type of the source object.</typeparam>
        /// <param name="source">The source object to be copied.</param>
        /// <returns>A new object that is a shallow copy of the source object.</returns>
        public static T ShallowCopy<T>(this T source) where T : class, new()
        {
            // MemberwiseClone is protected on object, so it is reached through reflection;
            // reference fields are shared with the source, not duplicated.
            return (T)typeof(object).GetMethod("MemberwiseClone", BindingFlags.NonPublic | BindingFlags.Instance).Invoke(source, null);
        }

        /// <summary>
        /// Runs the action on the same instance and returns it, so setup can be chained inside an
        /// expression.
        /// </summary>
        public static T With<T>(this T source, Action<T> action)
        {
            action(source);
            return source;
        }
    }
}

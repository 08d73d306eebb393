using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using SylaRa.Core.Logging;
using JetBrains.Annotations;

namespace SylaRa.Core.Helper
{
    /// <summary>
    ///     Helperclass to se TypeInformation
    /// </summary>
    internal static class TypeHelper
    {
        /// <summary>
        ///     finds all Types decorated with the specified TAttribute attribute
        /// </summary>
        /// <typeparam name="TAttribute">The attribute class to look for</typeparam>
        /// <param name="inherit">should inherited attributes also be found</param>
        /// <returns>all types having the TAttribute attribute</returns>
        [CanBeNull]
        public static IEnumerable<Type> GetTypesWith<TAttribute>(bool inherit) where TAttribute : Attribute
        {
            try
            {
                // ToList runs the query here, so an AppDomainUnloadedException is caught by this
                // try instead of surfacing later while the caller enumerates.
                return
                    (from a in
                        AppDomain.CurrentDomain.GetAssemblies().SelectMany(GetLoadableTypes, (a, t) => new {a, t})
                    where a.t.IsDefined(typeof (TAttribute), inherit)
                    select a.t).ToList();
            }
            // AppDomain is unloaded
            catch (AppDomainUnloadedException e)
            {
                Log.Exception(e);
            }

            // An unloaded domain yields null, not an empty sequence, so callers must check for
            // null.
            return null;
        }

        /// <summary>
        /// finds all classes served from an interface
        /// </summary>
        /// <typeparam name="TInterface">The interface to discover</typeparam>
        [CanBeNull]
        public static IEnumerable<Type> GetTypesWithInterface<TInterface>() where TInterface : class
        {
            try
            {
                // Only the interface itself is excluded; abstract classes and derived interfaces
                // also pass IsAssignableFrom and are returned.
                return
                  (from a in AppDomain.CurrentDomain.GetAssemblies().SelectMany(GetLoadableTypes, (a, t) => new { a, t })
                      where typeof(TInterface).IsAssignableFrom(a.t) && a.t != typeof(TInterface)
                  select a.t).ToList();
            }
            // AppDomain is unloaded
            catch (AppDomainUnloadedException e)
            {
                Log.Exception(e);
            }

            return null;
        }

        /// <summary>
        /// The types of one assembly; an assembly whose types cannot all be loaded is ignored, so
        /// the others are still searched.
        /// </summary>
        private static IEnumerable<Type> GetLoadableTypes(Assembly assembly)
        {
            try
            {
                return assembly.GetTypes();
            }
            // Probably a GAC Assembly, ignore it 
            catch (ReflectionTypeLoadException e)
            {
                Log.Exception(e);
                // The whole assembly is skipped, including any types that did load.
                return Enumerable.Empty<Type>();
            }
        }
    }
}

#region Usings

using System.Reflection;

using SylaRa.Core.Logging;

#endregion

namespace SylaRa.Core.Helper
{
    /// <summary>
    /// AssemblyHelper extension class.
    /// </summary>
    public static class AssemblyHelper
    {
        /// <summary>
        /// Touches the specified assembly.
        /// </summary>
        /// <param name="assemblyName">Name of the assembly.</param>
        public static void Touch(string assemblyName)
        {
            // The loaded assembly is discarded; loading it is the only effect, and a missing
            // assembly throws.
            Assembly.Load(assemblyName);
        }

    }
}

using System;
using System.Linq;
using System.Reflection;
using System.Resources;
using SylaRa.Core.Extensions;

namespace SylaRa.Core.Logging {
    /// <summary>
    /// Finds the text of a support code in the Errors resources of every loaded assembly: each
    /// type whose name starts with "Errors" and that has a static ResourceManager property.
    /// </summary>
    public static class ErrorCodes {
        public static ErrorCode Get(String code) {
            foreach (var assembly in AppDomain.CurrentDomain.GetAssemblies()) {
                Type[] types;
                try {
                    types = assembly.GetTypes();
                } catch (ReflectionTypeLoadException ex) {
                    types = ex.Types.Where(t => t != null).ToArray();
                }
                foreach (var type in types.Where(t => t.Name.StartsWithOrdinal("Errors"))) {
                    var property = type.GetProperty("ResourceManager", BindingFlags.Static | BindingFlags.Public | BindingFlags.NonPublic);
                    var resourceManager = property != null ? property.GetValue(null) as ResourceManager : null;
                    if (resourceManager == null) {
                        continue;
                    }
                    try {
                        var text = resourceManager.GetString(code);
                        if (text != null) {
                            return new ErrorCode(code, text);
                        }
                    } catch (MissingManifestResourceException) {
                        // the class has no resource compiled beside it
                    }
                }
            }
            return new ErrorCode(code, null);
        }
    }
}

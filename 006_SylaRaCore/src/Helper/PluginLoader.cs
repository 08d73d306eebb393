/*
 * Discovers plugin types in DLL files and creates instances of them. LoadFromDirectory searches a
 * folder tree, drops ignored and non-DLL files, and loads each assembly through LoadFromFile,
 * which keeps public concrete classes assignable to TInterface; every kept type is recorded with
 * its file path. LoadInstances then constructs an object per recorded type, collecting failures
 * per type instead of stopping. Types accumulate across calls until Clear empties the types,
 * instances and file names; IgnoreDlls is kept.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Reflection;
using System.Security;
using System.IO;
using SylaRa.Core.Exceptions;

namespace SylaRa.Core.Helper
{
    internal class PluginLoader<TInterface>
        where TInterface : class
    {
        /// <summary>
        /// Receives each created instance together with the full path of the file its type came
        /// from, or null when no path is recorded.
        /// </summary>
        public delegate void InstanceLoaded(TInterface instance, string fileName);


        /// <summary>
        /// Only derived loaders can be created; they expose loading through the protected members.
        /// </summary>
        protected PluginLoader()
        {
            PluginTypes = new ObservableCollection<Type>();
            PluginInstances = new ObservableCollection<TInterface>();
            PluginFileNames = new Dictionary<Type, string>();
            IgnoreDlls = new List<string>();
        }

        public ObservableCollection<Type> PluginTypes { get; private set; }

        public Dictionary<Type, string> PluginFileNames { get; private set; }

        public ObservableCollection<TInterface> PluginInstances { get; private set; }

        /// <summary>
        /// Suffixes compared case-insensitively with each file name; any match excludes the file.
        /// </summary>
        public List<string> IgnoreDlls { get; private set; }

        public void Clear()
        {
            PluginTypes.Clear();
            PluginInstances.Clear();
            PluginFileNames.Clear();
        }

        /// <summary>
        /// A count of -1 turns off the constructor filter.
        /// </summary>
        protected int LoadFromDirectory(string pathName, string searchPattern)
        {
            return LoadFromDirectory(pathName, searchPattern, -1);
        }

        /// <summary>
        /// Returns how many types this call added. A module that fails with PluginLoadException is
        /// skipped and the scan goes on; a failure listing the folder, such as a missing directory,
        /// ends the call with PluginLoadException.
        /// </summary>
        protected int LoadFromDirectory(string pathName, string searchPattern, int constructorParameterCount)
        {
            int count = 0;
            try
            {
                IEnumerable<string> modules = GetFilteredModules(pathName, searchPattern);

                foreach (string moduleFileName in modules)
                {
                    IEnumerable<Type> types;
                    try
                    {
                        types = LoadFromFile(moduleFileName, constructorParameterCount);
                    }
                    catch (PluginLoadException)
                    {
                        continue;
                    }

                    foreach (Type type in types)
                    {
                        PluginTypes.Add(type);
                        // Dictionary.Add throws ArgumentException for a type already recorded, for
                        // example when the same folder is loaded twice without Clear; the outer
                        // catch turns that into PluginLoadException, by which point PluginTypes
                        // already holds the type.
                        PluginFileNames.Add(type, moduleFileName);
                        count++;
                    }
                }
            }
            catch (UnauthorizedAccessException e)
            {
                throw new PluginLoadException("Unable to load plugins", e);
            }
            catch (ArgumentException e)
            {
                throw new PluginLoadException("Unable to load plugins", e);
            }
            catch (IOException e)
            {
                throw new PluginLoadException("Unable to load plugins", e);
            }

            return count;
        }

        private IEnumerable<string> GetFilteredModules(string pluginFolder)
        {
            return GetFilteredModules(pluginFolder, "*.dll");
        }

        private IEnumerable<string> GetFilteredModules(string pluginFolder, string searchPattern)
        {
            var dllDir = new DirectoryInfo(pluginFolder);
            // AllDirectories makes the search include every subfolder.
            FileInfo[] modules = dllDir.GetFiles(searchPattern, SearchOption.AllDirectories);
            var filteredModules = new List<string>();
            
            // With IgnoreDlls null the result is empty, not unfiltered.
            if (IgnoreDlls != null)
            {
                foreach (FileInfo mod in modules)
                {
                    if (mod.Name.EndsWith(".dll", StringComparison.OrdinalIgnoreCase))
                    {
                        // Matching is by suffix, so an entry Tests.dll also excludes My.Tests.dll.
                        if (!IgnoreDlls.Any(ignore => mod.Name.EndsWith(ignore, StringComparison.OrdinalIgnoreCase)))
                        {
                            filteredModules.Add(mod.FullName);
                        }
                    }
                }
            }

            return filteredModules.ToArray();
        }

        protected static IEnumerable<Type> LoadFromFile(string fileName)
        {
            return LoadFromFile(fileName, -1);
        }

        protected static IEnumerable<Type> LoadFromFile(string fileName, int constructorParameterCount)
        {
            var output = new Collection<Type>();
            try
            {
                Assembly assembly = Assembly.LoadFrom(fileName);

                Type[] types;
                try
                {
                    // A TypeLoadException here only skips this assembly with an empty result; the
                    // same exception from elsewhere in the block becomes PluginLoadException.
                    types = assembly.GetExportedTypes();
                }
                catch (TypeLoadException)
                {
                    /*
                     * should only occur if one of the types that creates an instance of this assembly does
                     * not represent a valid class, skip this assembly
                     */
                    return output;
                }

                foreach (Type type in types.Where(type => type.IsClass && !type.IsAbstract))
                {
                    // GetConstructors returns public instance constructors only, so a class
                    // without one is never kept.
                    ConstructorInfo[] constructors = type.GetConstructors();
                    if (constructors.Any())
                    {
                        if (constructorParameterCount >= 0)
                        {
                            // Requires at least one constructor with exactly that many parameters;
                            // other constructors may also exist.
                            if (! constructors.Any(constInfo => constInfo.GetParameters().Length == constructorParameterCount))
                            {
                                continue;
                            }
                        }

                        if (typeof(TInterface).IsAssignableFrom(type))
                        {
                            output.Add(type);
                        }
                    }
                }
            }
            catch (TypeLoadException e)
            {
                throw new PluginLoadException("Unable to load plugins", e);
            }
            catch (ArgumentException e)
            {
                throw new PluginLoadException("Unable to load plugins", e);
            }
            catch (IOException e)
            {
                throw new PluginLoadException("Unable to load plugins", e);
            }
            catch (BadImageFormatException e)
            {
                throw new PluginLoadException("Unable to load plugins", e);
            }
            catch (SecurityException e)
            {
                throw new PluginLoadException("Unable to load plugins", e);
            }

            return output;
        }

        /// <summary>
        /// Constructs every type in PluginTypes, including ones from earlier loads, so calling it
        /// twice adds a second set of instances. With arguments, Activator picks a public
        /// constructor matching them; with none, a parameterless one is needed. Returns each failed
        /// type with its exception; an empty dictionary means all succeeded.
        /// </summary>
        protected Dictionary<Type, Exception> LoadInstances(InstanceLoaded notifyLoaded, params object[] args)
        {
            var errors = new Dictionary<Type, Exception>();
            foreach (Type pluginType in PluginTypes)
            {
                TInterface instance;
                try
                {
                    if (args.Any())
                    {
                        instance = Activator.CreateInstance(pluginType, args) as TInterface;
                    }
                    else
                    {
                        instance = Activator.CreateInstance(pluginType) as TInterface;
                    }
                }
                catch (Exception e)
                {
                    errors.Add(pluginType, e);
                    continue;
                }

                if (instance == null)
                {
                    errors.Add(pluginType, new PluginLoadException("Cannot load instance (instance is null)."));
                }
                else
                {
                    PluginInstances.Add(instance);
                    if (notifyLoaded != null)
                    {
// ReSharper disable AccessToForEachVariableInClosure
                        KeyValuePair<Type, string> fileName =
                            PluginFileNames.FirstOrDefault(fn => fn.Key == pluginType);
// ReSharper restore AccessToForEachVariableInClosure
                        notifyLoaded(instance, fileName.Value);
                    }
                }
            }

            return errors;
        }
    }
}

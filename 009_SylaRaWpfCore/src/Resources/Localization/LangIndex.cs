/*
 * Supplies localized strings by resource key through one shared LangIndex. That instance is held
 * only weakly, so after it is collected the next Instance read builds a new one.
 */
using System;

namespace SylaRa.WpfCore.Resources.Localization
{
    public class LangIndex
    {
        private static volatile WeakReference instance = new WeakReference(null);


        public static LangIndex Instance
        {
            get
            {
                // This is double-checked creation. The lock is taken on the WeakReference itself,
                // which stays the same object because only its Target is ever set.
                LangIndex idx = instance.Target as LangIndex;
                if (idx == null)
                    lock (instance)
                    {
                        idx = instance.Target as LangIndex;

                        if (idx == null)
                            instance.Target = idx = new LangIndex();
                    }
                return idx;
            }
        }

        public string this[string id]
        {
            get
            {
                if (string.IsNullOrEmpty(id))
                    return "<null>";

                // If the resource lookup fails with one of the exceptions caught below, the key
                // itself is returned, so callers show the key instead of failing.
                try
                {
                    return LangWpfCore.ResourceManager.GetString(id);
                }
                catch (ArgumentException)
                {
                    return id;
                }
                catch (InvalidOperationException)
                {
                    return id;
                }
                catch (System.Resources.MissingManifestResourceException)
                {
                    return id;
                }
                catch (System.Resources.MissingSatelliteAssemblyException)
                {
                    return id;
                }
            }
        }
    }
}

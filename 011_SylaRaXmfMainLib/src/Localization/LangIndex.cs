namespace SylaRa.Xmf.MainLib.Localization
{
    using System;

    /// <summary>
    /// LangIndex provides strings that are localized according to culture..
    /// </summary>
    public class LangIndex
    {
        /// <summary>
        /// Held weakly, so the instance can be collected when unused and is rebuilt on the next
        /// access.
        /// </summary>
        private static volatile WeakReference instance = new WeakReference(null);

        /// <summary>
        /// Gets the singleton instance of <see cref="LangIndex"/>
        /// </summary>
        public static LangIndex Instance
        {
            get
            {
                var result = instance.Target as LangIndex;
                if (result == null)
                {
                    // Locks on the WeakReference itself, which is never replaced, so all callers
                    // share one lock object.
                    lock (instance)
                    {
                        // Checked again under the lock because another thread may have created the
                        // instance while this one waited.
                        result = instance.Target as LangIndex;
                        if (result == null)
                        {
                            result = new LangIndex();
                            instance.Target = result;
                        }
                    }
                }

                return result;
            }
        }

        /// <summary>
        /// Gets the specified identifier.
        /// </summary>
        /// <value>The string value for the specified identifier or <paramref name="id"/> if not found.</value>
        public string this[string id]
        {
            get
            {
                // Null and empty identifiers return the marker "<null>" rather than looking
                // anything up.
                if (string.IsNullOrEmpty(id))
                {
                    return "<null>";
                }

                try
                {
                    // A missing key or any of the caught resource failures falls back to the
                    // identifier itself, so the interface shows the raw id instead of failing.
                    return LangXmf.ResourceManager.GetString(id)??id;
                }
                catch (ArgumentException)
                {
                    return id;
                }
                catch (System.InvalidOperationException)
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

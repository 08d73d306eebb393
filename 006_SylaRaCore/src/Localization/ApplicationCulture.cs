/*
 * Holds the application's chosen culture, invariant until set. Setting it applies the culture to
 * the current thread and as the default for threads.
 */
using System.Globalization;
using System.Threading;

namespace SylaRa.Core.Localization
{
    internal static class ApplicationCulture
    {
        private static CultureInfo current = CultureInfo.InvariantCulture;

        public static CultureInfo Current
        {
            get { return current; }
            // Sets both the format culture and the UI culture, on the calling thread and as the
            // process-wide defaults.
            set
            {
                current = value;
                CultureInfo.DefaultThreadCurrentCulture = current;
                CultureInfo.DefaultThreadCurrentUICulture = current;
                Thread.CurrentThread.CurrentCulture = current;
                Thread.CurrentThread.CurrentUICulture = current;
            }

        }
        
    }

}

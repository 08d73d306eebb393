/*
 * Writes a debug log line naming each assembly in the current application domain and where it was
 * loaded from. Start logs those already present, then subscribes to the domain's load event so
 * later loads are logged as they happen.
 */
using System;
using System.Linq;
using System.Reflection;
using SylaRa.Core.Extensions;
using SylaRa.Core.Logging;

namespace SylaRa.Core.ApplicationFrame
{
    internal class AssemblyMonitor
    {
        public AssemblyMonitor() {
        }

        bool _running;

        public void Start()
        {
            // A repeated Start returns here, so the handler is never subscribed twice.
            if ( _running) return;
            _running = true;
            foreach ( var assembly in AppDomain.CurrentDomain.GetAssemblies()) {
                NewAssembly( assembly);
            }
            AppDomain.CurrentDomain.AssemblyLoad += CurrentDomainAssemblyLoad;            
        }

        private void CurrentDomainAssemblyLoad( object sender, AssemblyLoadEventArgs args)
        {
            NewAssembly( args.LoadedAssembly);            
        }
 
        private static void NewAssembly(Assembly assembly) {
            try {
                Log.Debug("Loaded {0} from {1}".FormatInvariant( assembly.FullName, assembly.Location));
            } catch ( NotSupportedException exc) {
                Log.Exception( exc);
            }
        }
    }
}

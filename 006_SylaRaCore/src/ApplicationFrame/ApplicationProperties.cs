/*
 * Holds a dirty-exit flag and a last-version string that only code in this assembly can set.
 */
using SylaRa.Core.Models;

namespace SylaRa.Core.ApplicationFrame
{
    public class ApplicationProperties 
    {
        public ApplicationProperties( string companyName, string applicationName) {
        }

        public bool DirtyExit{ get; internal set; }
        public string LastVersion{ get; internal set; }
    }
}

/*
 * Starts an external program with optional arguments, logs its name and reports success as a bool;
 * Win32, disposed-object and IO errors are logged and give false, while other exceptions pass
 * through.
 */
using System;
using System.Diagnostics;
using System.IO;
using SylaRa.Core.Extensions;
using SylaRa.Core.Logging;

namespace SylaRa.Core.Helper
{
    internal static class ProcessHelper
    {
        public static bool Start(string path, string arguments = null)
        {
            try
            {
                // Process.Start can return null when no new process is started, which still counts
                // as success; disposing releases only the Process object.
                using (var process = Process.Start(path, arguments))
                {
                    if (process != null)
                    {
                        Log.Info("Starting process {0}".FormatInvariant(process.ProcessName));
                    }
                }

                return true;
            }
            catch (System.ComponentModel.Win32Exception e)
            {
                Log.Exception(e);
            }
            catch (ObjectDisposedException e)
            {
                Log.Exception(e);
            }
            catch (IOException e)
            {
                Log.Exception(e);
            }

            return false;
        }
    }
}

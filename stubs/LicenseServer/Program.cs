// Stand-in for the licence server that LicenseHandler (006) calls: starts the always-refusing
// server on 127.0.0.1 at the port given as the first argument and runs until Ctrl+C.
using System;
using System.Globalization;
using System.Threading;

namespace LicenseServer
{
    internal static class Program
    {
        private static int Main(string[] args)
        {
            int port;
            if (args.Length < 1 || !int.TryParse(args[0], NumberStyles.None, CultureInfo.InvariantCulture, out port))
            {
                Console.Error.WriteLine("Usage: LicenseServer <port>");
                return 1;
            }

            var stop = new ManualResetEvent(false);
            Console.CancelKeyPress += (sender, e) => { e.Cancel = true; stop.Set(); };
            using (var server = new RefusingLicenseServer(port))
            {
                server.Start();
                Console.WriteLine("Licence server stand-in (refuses everything) on {0} - Ctrl+C stops it", server.Address);
                stop.WaitOne();
            }

            return 0;
        }
    }
}

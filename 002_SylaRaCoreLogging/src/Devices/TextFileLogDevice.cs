using System;
using System.Globalization;
using System.IO;
using SylaRa.Core.Logging.Behaviors;

namespace SylaRa.Core.Logging.Devices {
    /// <summary>
    /// Writes each entry to a new log file in LocalApplicationData\company\application\Logs. The
    /// folder's earlier files are handed to the archive behaviour first. The file stays readable
    /// by others while it is written.
    /// </summary>
    public class TextFileLogDevice : ILogDevice {
        private readonly StreamWriter _writer;

        public TextFileLogDevice(IArchiveFilesBehavior archiveBehavior, String companyName, String applicationName) {
            var folder = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData),
                                      companyName ?? String.Empty, applicationName ?? String.Empty, "Logs");
            Directory.CreateDirectory(folder);
            if (archiveBehavior != null) {
                archiveBehavior.Archive(folder);
            }

            FileName = Path.Combine(folder, String.Format(CultureInfo.InvariantCulture, "{0:yyyy-MM-dd_HH-mm-ss}_{1}.log",
                                                          DateTime.Now, System.Diagnostics.Process.GetCurrentProcess().Id));
            var stream = new FileStream(FileName, FileMode.Append, FileAccess.Write, FileShare.ReadWrite | FileShare.Delete);
            _writer = new StreamWriter(stream) {AutoFlush = true};
        }

        public String FileName { get; private set; }

        /// <summary>
        /// Raw entries are written as they are; the others behind their time and type.
        /// </summary>
        public void Log(LogTypes type, String message) {
            if (type == LogTypes.Raw) {
                _writer.WriteLine(message);
            } else {
                _writer.WriteLine("{0:yyyy-MM-dd HH:mm:ss.fff} [{1}] {2}", DateTime.Now, LogConstants.LogTypeStrings[type], message);
            }
        }

        public void Dispose() {
            _writer.Dispose();
        }
    }
}

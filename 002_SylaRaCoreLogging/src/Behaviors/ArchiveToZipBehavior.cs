using System;
using System.IO;
using System.IO.Compression;

namespace SylaRa.Core.Logging.Behaviors {
    /// <summary>
    /// Moves the log files of the folder into Logs.zip beside them. A file that another process
    /// still holds stays where it is.
    /// </summary>
    public class ArchiveToZipBehavior : IArchiveFilesBehavior {
        public void Archive(string logFolder) {
            var logFiles = Directory.GetFiles(logFolder, "*.log");
            if (logFiles.Length == 0) {
                return;
            }

            using (var archive = ZipFile.Open(Path.Combine(logFolder, "Logs.zip"), ZipArchiveMode.Update)) {
                foreach (var logFile in logFiles) {
                    try {
                        using (var source = new FileStream(logFile, FileMode.Open, FileAccess.Read, FileShare.None)) {
                            var entry = archive.CreateEntry(Path.GetFileName(logFile));
                            using (var target = entry.Open()) {
                                source.CopyTo(target);
                            }
                        }
                        File.Delete(logFile);
                    } catch (IOException) {
                        // still in use by a running instance
                    } catch (UnauthorizedAccessException) {
                        // not ours to move
                    }
                }
            }
        }
    }
}

/*
 * Declares one archiving operation that takes a log folder path.
 */
namespace SylaRa.Core.Logging.Behaviors {
    public interface IArchiveFilesBehavior {
        void Archive(string logFolder);
    }
}

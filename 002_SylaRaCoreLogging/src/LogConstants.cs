/*
 * Maps each LogTypes value to the label that ConsoleLogDevice and TextFileLogDevice print in
 * square brackets.
 */
using System.Collections.Generic;

namespace SylaRa.Core.Logging {
    /// <summary>
    /// The names under which log entries show their type.
    /// </summary>
    public static class LogConstants {
        /// <summary>
        /// Read with the indexer, so a type without an entry here, such as All or a combined flag,
        /// throws KeyNotFoundException.
        /// </summary>
        public static readonly Dictionary<LogTypes, string> LogTypeStrings = new Dictionary<LogTypes, string> {
            {LogTypes.Raw, "Raw"},
            {LogTypes.Info, "Info"},
            {LogTypes.Warning, "Warning"},
            {LogTypes.Error, "Error"},
            {LogTypes.Exception, "Exception"},
            {LogTypes.ExceptionPrevent, "ExceptionPrevent"},
            {LogTypes.Debug, "Debug"},
            {LogTypes.Command, "Command"},
            {LogTypes.Advanced, "Advanced"},
            {LogTypes.Fatal, "Fatal"}
        };
    }
}

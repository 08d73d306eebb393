using System;

namespace SylaRa.Core.Logging {
    /// <summary>
    /// A support code and its text, as the Errors resources of the program hold them.
    /// </summary>
    public class ErrorCode {
        public ErrorCode(String code, String text) {
            Code = code;
            Text = text;
        }

        public String Code { get; private set; }

        /// <summary>
        /// Null when no loaded Errors resource holds the code.
        /// </summary>
        public String Text { get; private set; }
    }
}

using System;
using System.IO;
using System.Text;

using SylaRa.Core.Exceptions;

namespace SylaRa.Core.Extensions.Helper
{
    /// <summary>
    /// Contains methods to simplificate the file access.
    /// </summary>
    public static class FileHelper
    {
        /// <summary>
        /// Creates a directory and ingnores the error.
        /// </summary>
        /// <param name="path">The path to create.</param>
        /// <returns><see langword="true" />, if the directory exists.</returns>
        public static bool CreateDirectoryIfNotExists(string path)
        {
            // Null or empty paths are reported as not existing instead of letting CreateDirectory
            // throw.
            if (string.IsNullOrEmpty(path))
            {
                return false;
            }

            if (Directory.Exists(path))
            {
                return true;
            }
            try
            {
                Directory.CreateDirectory(path);
            }
            catch (ArgumentException) { }
            catch (IOException) { }
            catch (UnauthorizedAccessException) { }
            catch (NotSupportedException) { }

            // Re-checks existence so a swallowed failure returns false and a concurrent creation
            // still returns true.
            return Directory.Exists(path);
        }

        /// <summary>
        /// Reads the last write time from file.
        /// </summary>
        /// <param name="path">The path to a file.</param>
        /// <returns>The last write time.</returns>
        public static DateTime GetLastWriteTime(string path)
        {
            // A missing file yields default DateTime; File.GetLastWriteTime would instead return a
            // 1601 date.
            if (!File.Exists(path))
            {
                return new DateTime();
            }
            try
            {
                return File.GetLastWriteTime(path);
            }
            catch (ArgumentException) { }
            catch (IOException) { }
            catch (NotSupportedException) { }
            catch (UnauthorizedAccessException) { }

            return new DateTime();
        }

        /// <summary>
        /// Saves text into file and overwrite the existings.
        /// </summary>
        /// <param name="fileName">The file path to a file.</param>
        /// <param name="content">The content to save.</param>
        /// <exception cref="UnexpectedException">If an <see cref="Exception"/> has been occurred.</exception>
        public static void WriteAllText(string fileName, string content)
        {
            try
            {
                // GetDirectoryName returns null for a root path and empty for a bare file name;
                // only a real directory part is created.
                string directory = Path.GetDirectoryName(fileName) ?? string.Empty;
                if (directory.Length > 0)
                {
                    Directory.CreateDirectory(directory);
                }
                // Writes UTF-8 without a byte order mark and replaces any existing file.
                File.WriteAllText(fileName, content);
            }
            catch (ArgumentException ex)
            {
                throw CoreAssert.CreateException<UnexpectedException>(ex.Message, ex);
            }
            catch (IOException ex)
            {
                throw CoreAssert.CreateException<UnexpectedException>(ex.Message, ex);
            }
            catch (UnauthorizedAccessException ex)
            {
                throw CoreAssert.CreateException<UnexpectedException>(ex.Message, ex);
            }
            catch (NotSupportedException ex)
            {
                throw CoreAssert.CreateException<UnexpectedException>(ex.Message, ex);
            }
            catch (System.Security.SecurityException ex)
            {
                throw CoreAssert.CreateException<UnexpectedException>(ex.Message, ex);
            }
        }

        /// <summary>
        /// Reads text from file.
        /// </summary>
        /// <param name="fileName">The path to a file.</param>
        /// <returns>The entire text.</returns>
        /// <exception cref="UnexpectedException">If an <see cref="Exception"/> has been occurred.</exception>
        public static string ReadTextFromFile(string fileName)
        {
            // Exceptions are kept and rethrown only after the stream is disposed in finally.
            FileStream fs = null;
            Exception thrownException = null;
            StringBuilder builder = new StringBuilder();

            try
            {
                // Read from file.
                fs = new FileStream(fileName, FileMode.Open,
                    FileAccess.Read, FileShare.ReadWrite);
                // FileShare.ReadWrite lets the file be read while another process holds it open
                // for writing.
                using (StreamReader reader = new StreamReader(fs))
                {
                    // Append readed contents.
                    builder.Append(reader.ReadToEnd());
                }
            }
            catch (ArgumentException ex)
            {
                thrownException = ex;
            }
            catch (NotSupportedException ex)
            {
                thrownException = ex;
            }
            catch (IOException ex)
            {
                thrownException = ex;
            }
            catch (System.Security.SecurityException ex)
            {
                thrownException = ex;
            }
            catch (UnauthorizedAccessException ex)
            {
                thrownException = ex;
            }
            catch (ObjectDisposedException ex)
            {
                thrownException = ex;
            }
            catch (OutOfMemoryException ex)
            {
                thrownException = ex;
            }
            finally
            {
                // Disposing the reader also disposes fs, so this second dispose must stay
                // harmless.
                if (fs != null)
                {
                    fs.Dispose();
                }
            }
            if (thrownException != null)
            {
                throw CoreAssert.CreateException<UnexpectedException>(thrownException);
            }
            return builder.ToString();
        }

        /// <summary>
        /// Deletes a file path.
        /// </summary>
        /// <param name="fileName">The path to a file.</param>
        /// <param name="silent"><see langword="true" /> to don't throw an exception if an error occurred.</param>
        /// <exception cref="UnexpectedException">If an <see cref="IOException"/> and <paramref name="silent"/> is <see langword="false" /> has been occurred.</exception>
        /// <returns><see langword="true" />, if the operation was successful.</returns>
        public static bool Delete(string fileName, bool silent = true)
        {
            // A missing file counts as successfully deleted.
            if (!File.Exists(fileName))
            {
                return true;
            }
            Exception thrownException = null;
            try
            {
                File.Delete(fileName);
            }
            catch (ArgumentException ex)
            {
                thrownException = ex;
            }
            catch (IOException ex)
            {
                thrownException = ex;
            }
            catch (NotSupportedException ex)
            {
                thrownException = ex;
            }
            catch (UnauthorizedAccessException ex)
            {
                thrownException = ex;
            }

            // With silent set, errors are swallowed and the result comes only from the existence
            // check below.
            if (thrownException != null &&
                !silent)
            {
                throw CoreAssert.CreateException<UnexpectedException>(thrownException);
            }
            // Can be false after a swallowed error, or true if another process removed the file.
            return !File.Exists(fileName);
        }
    }
}

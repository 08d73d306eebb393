// Placeholder: the program hides its licence keys behind the Keys resource and this decryption.
// Neither is rebuilt here: no key is decoded and no working decoder is written, so KeyProvider
// finds no key and every signed licence is refused.
using System;

namespace SylaRa.Core.Encryption
{
    /// <summary>
    /// Decryption of the hidden licence keys; not available in this build.
    /// </summary>
    internal static class SimpleEncryption
    {
        /// <summary>
        /// Always throws; KeyProvider.GetSignature logs it and returns no key.
        /// </summary>
        public static string SimpleDecryptWithPassword(string cipherText, string password)
        {
            throw new InvalidOperationException("Key decryption is not available in this build.");
        }
    }
}

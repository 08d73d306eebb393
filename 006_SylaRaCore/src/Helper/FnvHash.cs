using System;
using System.Text;

namespace SylaRa.Core.Helper
{
    /// <summary>
    /// Fowler-Noll-Vo hash (FNV-1a) of a text's UTF-8 bytes in 32 or 64 bits.
    /// </summary>
    public static class FnvHash
    {
        /// <summary>Hashes the text with FNV-1a.</summary>
        /// <param name="text">The text to hash.</param>
        /// <param name="bits">32 or 64.</param>
        public static ulong GetHash(string text, int bits)
        {
            ulong hash;
            ulong prime;
            if (bits == 32)
            {
                hash = 2166136261;
                prime = 16777619;
            }
            else if (bits == 64)
            {
                hash = 14695981039346656037;
                prime = 1099511628211;
            }
            else
            {
                throw new ArgumentOutOfRangeException("bits", bits, "Only 32 and 64 bits are supported.");
            }

            foreach (byte b in Encoding.UTF8.GetBytes(text ?? string.Empty))
            {
                hash = unchecked((hash ^ b) * prime);
                if (bits == 32)
                    hash &= 0xFFFFFFFF;
            }

            return hash;
        }
    }
}

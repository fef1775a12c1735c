/*
 * Decodes base32 text by adding five bits per character to a buffer and emitting a byte each time
 * eight bits are ready; bits left over at the end are dropped.
 */
using System;
using System.Collections.Generic;

namespace Ixroro.Tools
{
    /// <summary>
    /// Base32 (RFC 4648) : alphabet A-Z puis 2-7, le remplissage '=' final est ignoré.
    /// </summary>
    public static class Base32
    {
        private const string ALPHABET = "ABCDEFGHIJKLMNOPQRSTUVWXYZ234567";

        public static byte[] FromBase32String(string input)
        {
            var bytes = new List<byte>();
            int buffer = 0;
            int bits = 0;
            foreach (char c in input.TrimEnd('='))
            {
                int value = ALPHABET.IndexOf(c);
                // Lowercase letters are not in the alphabet and throw; '=' is trimmed only at the
                // end.
                if (value < 0)
                {
                    throw new FormatException("Caractère base32 invalide : " + c);
                }
                // For example, "MY" gives M=12 and Y=24, ten bits 0110011000; the byte 0x66 comes
                // out, and the two low zero bits are left over and then dropped.
                buffer = (buffer << 5) | value;
                bits += 5;
                if (bits >= 8)
                {
                    bits -= 8;
                    bytes.Add((byte)(buffer >> bits));
                    // Masking keeps only the unused low bits, so the buffer never holds more than
                    // 12 bits.
                    buffer &= (1 << bits) - 1;
                }
            }
            return bytes.ToArray();
        }
    }
}

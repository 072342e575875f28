using System;
using System.IO;
using System.IO.Compression;
using System.Security.Cryptography;

namespace USBClipboard
{
    /// <summary>
    /// This class encrypts and decrypts buffers with AES in CBC mode
    /// </summary>
    class Encryption
    {
        private const int BlockSize = 16;   // The AES block, in bytes

        /// <summary>
        /// The size of an encryption block and of its initialisation vector
        /// </summary>
        /// <returns>the block size in bytes</returns>
        public static int GetBlockSize()
        {
            return BlockSize;
        }

        /// <summary>
        /// Make a new random initialisation vector
        /// </summary>
        /// <returns>one block of random bytes</returns>
        public static byte[] GetIV()
        {
            byte[] IV = new byte[BlockSize];
            using (RandomNumberGenerator Generator = RandomNumberGenerator.Create())
            {
                Generator.GetBytes(IV);
            }
            return IV;
        }

        /// <summary>
        /// Optionally compress, then optionally encrypt a buffer, which is replaced by the result
        /// </summary>
        /// <param name="Buffer">The data, replaced by the result</param>
        /// <param name="IV">The initialisation vector</param>
        /// <param name="Key">The key, 16 or 32 bytes</param>
        /// <param name="Encrypt">true to encrypt</param>
        /// <param name="Compress">true to compress</param>
        /// <returns>true on success</returns>
        public static bool EncryptBuffer(ref byte[] Buffer, byte[] IV, byte[] Key, bool Encrypt, bool Compress)
        {
            if (Compress)
            {
                MemoryStream Compressed = new MemoryStream();
                using (DeflateStream Deflater = new DeflateStream(Compressed, CompressionMode.Compress))
                {
                    Deflater.Write(Buffer, 0, Buffer.Length);
                }
                Buffer = Compressed.ToArray();
            }
            if (Encrypt)
            {
                Buffer = Transform(Buffer, IV, Key, true);
            }
            return true;
        }

        /// <summary>
        /// Optionally decrypt, then optionally decompress a buffer, which is replaced by the result
        /// </summary>
        /// <param name="Buffer">The data, replaced by the result</param>
        /// <param name="IV">The initialisation vector it was encrypted with</param>
        /// <param name="Key">The key it was encrypted with</param>
        /// <param name="Decrypt">true to decrypt</param>
        /// <param name="Decompress">true to decompress</param>
        /// <returns>true on success; a wrong key throws a CryptographicException</returns>
        public static bool DecryptBuffer(ref byte[] Buffer, byte[] IV, byte[] Key, bool Decrypt, bool Decompress)
        {
            if (Decrypt)
            {
                Buffer = Transform(Buffer, IV, Key, false);
            }
            if (Decompress)
            {
                MemoryStream Decompressed = new MemoryStream();
                using (DeflateStream Inflater = new DeflateStream(new MemoryStream(Buffer), CompressionMode.Decompress))
                {
                    Inflater.CopyTo(Decompressed);
                }
                Buffer = Decompressed.ToArray();
            }
            return true;
        }

        private static byte[] Transform(byte[] Buffer, byte[] IV, byte[] Key, bool Encrypt)
        {
            using (Aes Cipher = Aes.Create())
            {
                Cipher.Mode = CipherMode.CBC;
                Cipher.Padding = PaddingMode.PKCS7;
                Cipher.Key = Key;
                Cipher.IV = IV;
                ICryptoTransform Transformer = Encrypt ? Cipher.CreateEncryptor() : Cipher.CreateDecryptor();
                return Transformer.TransformFinalBlock(Buffer, 0, Buffer.Length);
            }
        }
    }
}

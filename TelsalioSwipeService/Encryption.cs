/*
 * Decrypts Base64 text with Triple DES. The string overload decodes the key and ciphertext from
 * Base64, hashes the key with SHA-256, and keeps the first 16 bytes as the cipher key. It then
 * passes them to the byte overload, which decrypts into a preallocated buffer and returns only the
 * bytes written. The result is read as UTF-16 text.
 */
using System;
using System.Text;
using System.Security.Cryptography;
using System.IO;

namespace syvaria.Tokenizer.TelsalioSwipeService
{
    static class Encryption
    {
        [System.Reflection.Obfuscation(Feature = "msil encryption", Exclude = false)]
        public static string Decrypt(string symmetricKey, string encryptedText)
        {
            // A null encryptedText throws here, while blank or whitespace-only text is returned
            // unchanged.
            if (string.IsNullOrEmpty(encryptedText.Trim()))
                return encryptedText;
            byte[] cipherData = Convert.FromBase64String(encryptedText);
            byte[] key = Convert.FromBase64String(symmetricKey);
            SHA256Managed hash = new SHA256Managed();
            byte[] hashedkey = hash.ComputeHash(key);
            // The 32-byte SHA-256 digest is cut to 16 bytes, a key length Triple DES accepts.
            byte[] newKey = new byte[16];
            Array.Copy(hashedkey, 0, newKey, 0, 16);
            byte[] decryptBuffer = Decrypt(newKey, cipherData, CipherMode.CBC);
            return Encoding.Unicode.GetString(decryptBuffer);
        }
        [System.Reflection.Obfuscation(Feature = "msil encryption", Exclude = false)]
        public static byte[] Decrypt(byte[] abKey, byte[] abDataToDecrypt, CipherMode mode = CipherMode.CBC)
        {
            byte[] cDecryptedBytes = null;
            using (TripleDESCryptoServiceProvider crypt = new TripleDESCryptoServiceProvider())
            {
                crypt.Mode = mode;
                crypt.Key = abKey;
                crypt.IV = new byte[] { 0x00, 0x04, 0x30, 0x02, 0x11, 0x00, 0x00, 0x00 };
                // BlockSize is in bits (64 for Triple DES), so a 32-byte ciphertext gets a 96-byte
                // buffer, more than the plaintext can need.
                byte[] tmpBuf = new byte[crypt.BlockSize + abDataToDecrypt.GetLength(0)];
                long lDecBuffLen = -1;
                using (MemoryStream memStreamDecryptedResult = new MemoryStream(tmpBuf))
                {
                    using (CryptoStream decStream = new CryptoStream(memStreamDecryptedResult, crypt.CreateDecryptor(), CryptoStreamMode.Write))
                    {
                        decStream.Write(abDataToDecrypt, 0, abDataToDecrypt.GetLength(0));
                        decStream.FlushFinalBlock();
                        // After FlushFinalBlock, Position is the plaintext length with padding
                        // removed.
                        lDecBuffLen = memStreamDecryptedResult.Position;
                    }
                }
                cDecryptedBytes = new byte[lDecBuffLen];
                // Copies out only the decrypted bytes, dropping the unused end of the buffer.
                Array.Copy(tmpBuf, 0, cDecryptedBytes, 0, lDecBuffLen);
            }
            return cDecryptedBytes;
        }
    }
}

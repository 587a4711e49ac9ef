/*
 * Encrypts and decrypts strings with AES, using Base64 text as the ciphertext and the Aes.Create
 * defaults of CBC mode and PKCS7 padding. Key and IV are the UTF-8 bytes of the given strings. The
 * password must therefore encode to 16, 24 or 32 bytes and the iv to 16 bytes, or assigning them
 * throws.
 */
using System.IO;
using System.Security.Cryptography;
using System.Text;

namespace Clients.EvbeNor.Helpers
{
    public static class Cryptography
    {
        /// <summary>
        /// Example: a 5-byte value pads to one 16-byte block, which Base64 turns into 24
        /// characters.
        /// </summary>
        public static string Encrypt(string value, string password, string iv)
        {
            byte[] encrypted;

            using (var aes = Aes.Create())
            {
                var toEncrypt = Encoding.UTF8.GetBytes(value);

                aes.Key = Encoding.UTF8.GetBytes(password);
                aes.IV = Encoding.UTF8.GetBytes(iv);

                using (var encryptor = aes.CreateEncryptor(aes.Key, aes.IV))
                {
                    using (var msEncrypt = new MemoryStream())
                    using (var csEncrypt = new CryptoStream(msEncrypt, encryptor, CryptoStreamMode.Write))
                    {
                        csEncrypt.Write(toEncrypt, 0, toEncrypt.Length);
                        // Writes the padded final block into the memory stream before its bytes
                        // are read out.
                        csEncrypt.FlushFinalBlock();

                        encrypted = msEncrypt.ToArray();
                    }
                }

                aes.Clear();
            }

            return System.Convert.ToBase64String(encrypted);
        }

        /// <summary>
        /// The input must be valid Base64 produced with the same key and IV; StreamReader reads the
        /// decrypted bytes back as text, UTF-8 by default.
        /// </summary>
        public static string Decrypt(string encrypted, string password, string iv)
        {
            string decrypted;
            var raw = System.Convert.FromBase64String(encrypted);

            using (var aes = Aes.Create())
            {
                aes.Key = Encoding.UTF8.GetBytes(password);
                aes.IV = Encoding.UTF8.GetBytes(iv);

                using (var decryptor = aes.CreateDecryptor(aes.Key, aes.IV))
                {
                    using (var msDecrypt = new MemoryStream(raw))
                    using (var csDecrypt = new CryptoStream(msDecrypt, decryptor, CryptoStreamMode.Read))
                    using (var srDecrypt = new StreamReader(csDecrypt))
                    {
                        decrypted = srDecrypt.ReadToEnd();
                    }
                }

                aes.Clear();
            }

            return decrypted;
        }
    }
}

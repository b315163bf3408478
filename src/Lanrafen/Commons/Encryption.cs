/*
 * Encrypts and decrypts strings with Rijndael at 128-bit block and key size, CBC mode and PKCS7
 * padding, turning the iv and key strings into bytes with UTF-8. Encrypt writes the text through a
 * CryptoStream into memory and returns Base64, and Decrypt reverses those steps. A value
 * round-trips only when both calls get the same iv and key.
 */
using System;
using System.IO;
using System.Security.Cryptography;
using System.Text;

namespace Lanrafen.Commons
{
    public class Encryption
    {
        public static string Encrypt(string inputText, string iv, string key)
        {
            // Null and empty input come back unchanged and are not encrypted.
            if (string.IsNullOrEmpty(inputText))
                return inputText;


            using (var Rijndael = new RijndaelManaged())
            {
                Rijndael.BlockSize = 128;
                Rijndael.KeySize = 128;
                Rijndael.Mode = CipherMode.CBC;
                Rijndael.Padding = PaddingMode.PKCS7;
                // The IV must be 16 bytes to match the 128-bit block size, so iv must encode to
                // exactly 16 UTF-8 bytes, for example 16 ASCII characters; multi-byte characters
                // change the count.
                Rijndael.IV = Encoding.UTF8.GetBytes(iv);
                Rijndael.Key = Encoding.UTF8.GetBytes(key);

                var encryptor = Rijndael.CreateEncryptor(Rijndael.Key, Rijndael.IV);
                byte[] encrypted;
                using (MemoryStream mStream = new MemoryStream())
                {
                    using (CryptoStream ctStream = new CryptoStream(mStream, encryptor, CryptoStreamMode.Write))
                    {
                        using (StreamWriter sw = new StreamWriter(ctStream))
                        {
                            sw.Write(inputText);
                        }
                        // This read comes only after the writer's using block ends, because
                        // disposing the writer closes the CryptoStream, which writes the final
                        // padded block; an earlier read would miss that block.
                        encrypted = mStream.ToArray();
                    }
                }

                return Convert.ToBase64String(encrypted);
            }
        }


        public static string Decrypt(string targetText, string iv, string key)
        {
            if (string.IsNullOrEmpty(targetText))
                return targetText;

            string plain = null;

            using (var Rijndael = new RijndaelManaged())
            {
                Rijndael.BlockSize = 128;
                Rijndael.KeySize = 128;
                Rijndael.Mode = CipherMode.CBC;
                Rijndael.Padding = PaddingMode.PKCS7;
                Rijndael.IV = Encoding.UTF8.GetBytes(iv);
                Rijndael.Key = Encoding.UTF8.GetBytes(key);

                var decryptor = Rijndael.CreateDecryptor(Rijndael.Key, Rijndael.IV);
                // Input that is not valid Base64 makes FromBase64String throw before any
                // decryption starts.
                using (MemoryStream mStream = new MemoryStream(Convert.FromBase64String(targetText)))
                {
                    using (CryptoStream ctStream = new CryptoStream(mStream, decryptor, CryptoStreamMode.Read))
                    {
                        using (StreamReader reader = new StreamReader(ctStream))
                        {
                            plain = reader.ReadToEnd();
                        }
                    }
                }
            }

            return plain;
        }
    }
}

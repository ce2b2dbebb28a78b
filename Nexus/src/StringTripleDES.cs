/*
 * Encrypts and decrypts byte arrays and strings with Triple DES, building a newly configured
 * algorithm object for every call, so one instance can be reused and holds only the key and IV.
 */
using System;
using System.Security.Cryptography;
using System.Text;

namespace Nexus
{
    /// <summary>
    /// Triple DES (CBC, PKCS7 padding) with a fixed key and IV. Strings are UTF-8 in and base64 out.
    /// </summary>
    public class StringTripleDES
    {
        private readonly byte[] _key;
        private readonly byte[] _iv;

        /// <param name="key">24-byte key.</param>
        /// <param name="iv">8-byte initialisation vector.</param>
        public StringTripleDES(byte[] key, byte[] iv)
        {
            _key = key;
            _iv = iv;
        }

        public byte[] Encrypt(byte[] plain)
        {
            using (var des = Create())
            using (var encryptor = des.CreateEncryptor())
            {
                // PKCS7 always adds padding, so the output is the next multiple of 8 above the
                // input length: 5 bytes give 8, and 8 bytes give 16.
                return encryptor.TransformFinalBlock(plain, 0, plain.Length);
            }
        }

        public byte[] Decrypt(byte[] cipher)
        {
            using (var des = Create())
            using (var decryptor = des.CreateDecryptor())
            {
                return decryptor.TransformFinalBlock(cipher, 0, cipher.Length);
            }
        }

        public string Encrypt(string plainText)
        {
            return Convert.ToBase64String(Encrypt(Encoding.UTF8.GetBytes(plainText)));
        }

        public string Decrypt(string cipherText)
        {
            return Encoding.UTF8.GetString(Decrypt(Convert.FromBase64String(cipherText)));
        }

        private TripleDES Create()
        {
            TripleDES des = TripleDES.Create();
            des.Mode = CipherMode.CBC;
            des.Padding = PaddingMode.PKCS7;
            // Key and IV sizes are first checked here, so a wrong-sized array given to the
            // constructor fails on the first Encrypt or Decrypt, not when the object is built.
            des.Key = _key;
            des.IV = _iv;
            return des;
        }
    }
}

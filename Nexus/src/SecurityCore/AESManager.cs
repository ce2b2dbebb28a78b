using System.Security.Cryptography;

namespace SecurityCore
{
    /// <summary>
    /// AES-CBC with PKCS7 padding under one key pair.
    /// </summary>
    public class AESManager
    {
        /// <summary>
        /// Makes a fresh random 256-bit key and 128-bit IV.
        /// </summary>
        public AESManager()
        {
            using (Aes aes = Create())
            {
                aes.GenerateKey();
                aes.GenerateIV();
                AESKeyPair = new AESKeyPair(aes.IV, aes.Key);
            }
        }

        public AESManager(AESKeyPair keyPair)
        {
            AESKeyPair = keyPair;
        }

        public AESKeyPair AESKeyPair { get; set; }

        /// <summary>
        /// PKCS7 always adds padding: 20 bytes become 32, 16 become 32, and empty input becomes 16.
        /// </summary>
        public byte[] Encrypt(byte[] data)
        {
            using (Aes aes = Create())
            using (ICryptoTransform transform = aes.CreateEncryptor(AESKeyPair.Key, AESKeyPair.IV))
                return transform.TransformFinalBlock(data, 0, data.Length);
        }

        /// <summary>
        /// Input must be whole 16-byte blocks. A wrong key or damaged data usually fails the
        /// padding check with a CryptographicException.
        /// </summary>
        public byte[] Decrypt(byte[] data)
        {
            using (Aes aes = Create())
            using (ICryptoTransform transform = aes.CreateDecryptor(AESKeyPair.Key, AESKeyPair.IV))
                return transform.TransformFinalBlock(data, 0, data.Length);
        }

        private static Aes Create()
        {
            Aes aes = Aes.Create();
            // Must be set before GenerateKey in the constructor, so the generated key is 32 bytes.
            aes.KeySize = 256;
            aes.Mode = CipherMode.CBC;
            aes.Padding = PaddingMode.PKCS7;
            return aes;
        }
    }
}

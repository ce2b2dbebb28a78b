using System.IO;
using System.Security.Cryptography;

namespace SecurityCore
{
    /// <summary>
    /// Seals an Envelope with the relay service's RSA public key.
    /// </summary>
    /// <remarks>
    /// The plaintext is, with BinaryWriter (little-endian Int32 lengths): IV length, IV, key length,
    /// key, secret length, secret; 4 + 16 + 4 + 32 + 4 + 16 = 76 bytes for a 16-byte secret. It is
    /// encrypted in one block with OAEP (SHA-1) padding, which takes up to 86 bytes with a 1024-bit
    /// key and 214 with a 2048-bit one.
    /// </remarks>
    public class RSAClient
    {
        public RSAKey RSAKey { get; set; }

        public byte[] EncryptEnvelope(Envelope envelope)
        {
            byte[] plain;
            using (MemoryStream ms = new MemoryStream())
            {
                using (BinaryWriter bw = new BinaryWriter(ms))
                {
                    Write(bw, envelope.AESKeyPair.IV);
                    Write(bw, envelope.AESKeyPair.Key);
                    Write(bw, envelope.Secret);
                }
                plain = ms.ToArray();
            }

            using (RSACryptoServiceProvider rsa = new RSACryptoServiceProvider())
            {
                rsa.ImportCspBlob(RSAKey.Memento);
                return rsa.Encrypt(plain, true);
            }
        }

        /// <summary>
        /// The receiving side of EncryptEnvelope.
        /// </summary>
        public static Envelope DecryptEnvelope(byte[] data, RSACryptoServiceProvider privateKey)
        {
            using (BinaryReader br = new BinaryReader(new MemoryStream(privateKey.Decrypt(data, true))))
            {
                byte[] iv = br.ReadBytes(br.ReadInt32());
                byte[] key = br.ReadBytes(br.ReadInt32());
                return new Envelope { AESKeyPair = new AESKeyPair(iv, key), Secret = br.ReadBytes(br.ReadInt32()) };
            }
        }

        private static void Write(BinaryWriter bw, byte[] bytes)
        {
            bw.Write(bytes.Length);
            bw.Write(bytes);
        }
    }
}

/*
 * Checks two parts of SecurityCore. First, an Envelope holding an AES key pair and a secret,
 * sealed by an RSAClient that has only the public RSA key, must open with the matching private key
 * to the same bytes. Second, an AESManager's generated key pair (16-byte IV, 32-byte key) must let
 * a second AESManager built from that pair decrypt what the first encrypted.
 */
using System.Security.Cryptography;
using System.Text;
using NUnit.Framework;
using SecurityCore;

namespace Nexus.Tests
{
    [TestFixture]
    public class TestSecurityCore
    {
        [Test]
        public void EnvelopeDecryptsWithPrivateKey()
        {
            using (RSACryptoServiceProvider server = new RSACryptoServiceProvider(1024))
            {
                AESKeyPair pair = new AESManager().AESKeyPair;
                byte[] secret = { 1, 2, 3, 4, 5, 6, 7, 8, 9, 10, 11, 12, 13, 14, 15, 16 };

                // ExportCspBlob(false) exports only the public part of the key, so the client can
                // seal the envelope, and opening it needs the provider that holds the private key.
                RSAClient client = new RSAClient { RSAKey = new RSAKey { Memento = server.ExportCspBlob(false) } };
                byte[] sealedData = client.EncryptEnvelope(new Envelope { AESKeyPair = pair, Secret = secret });

                Envelope opened = RSAClient.DecryptEnvelope(sealedData, server);
                Assert.AreEqual(pair.IV, opened.AESKeyPair.IV);
                Assert.AreEqual(pair.Key, opened.AESKeyPair.Key);
                Assert.AreEqual(secret, opened.Secret);
            }
        }

        [Test]
        public void AESRoundTrip()
        {
            AESManager sender = new AESManager();
            Assert.AreEqual(16, sender.AESKeyPair.IV.Length);
            Assert.AreEqual(32, sender.AESKeyPair.Key.Length);

            byte[] plain = Encoding.UTF8.GetBytes("Diagnostic frame set");
            byte[] cipher = sender.Encrypt(plain);
            // NUnit compares arrays element by element, so this asserts only that the cipher bytes
            // differ from the plain bytes.
            Assert.AreNotEqual(plain, cipher);

            // The receiver is built from nothing but the sender's IV and key, so a successful
            // round trip shows that the pair carries all the state decryption needs.
            AESManager receiver = new AESManager(new AESKeyPair(sender.AESKeyPair.IV, sender.AESKeyPair.Key));
            Assert.AreEqual(plain, receiver.Decrypt(cipher));
        }
    }
}

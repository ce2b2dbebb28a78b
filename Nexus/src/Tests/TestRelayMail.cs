/*
 * Sends one table through MessageManager with mail relaying enabled and a pickup folder as the
 * delivery path. It then asks RelayMailServer to process its queues and waits for an .eml file.
 * The mail is opened as a receiver would: the DecryptionKey.log attachment is RSA-decrypted with
 * MailPrivateKey.xml to get an AES key pair. That key pair decrypts MessageRelay.log into a zip
 * whose entries deserialize to frames that include the table. Afterwards the relay singleton is
 * disposed and its _instance field cleared, so later tests build a new one.
 */
using System;
using System.Data;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Security.Cryptography;
using System.Text;
using System.Text.RegularExpressions;
using ICSharpCode.SharpZipLib.Zip;
using MessageCore;
using NUnit.Framework;
using SecurityCore;

namespace Nexus.Tests
{
    /// <summary>
    /// A table MessageManager queues for the mail relay reaches the pickup folder in a mail
    /// whose attachments only the private half of MailPublicKey.bin (MailPrivateKey.xml) opens.
    /// </summary>
    [TestFixture]
    public class TestRelayMail
    {
        [Test]
        public void PickupMailDecryptsToQueuedFrames()
        {
            string pickup = Path.Combine(Path.GetTempPath(), "relay-mail-" + Guid.NewGuid().ToString("N"));
            Directory.CreateDirectory(pickup);
            SettingsModel saved = SharedSettings.Instance.ActiveSettingsModel;
            SharedSettings.Instance.ActiveSettingsModel = new SettingsModel
            {
                InstanceNumber = 35,
                MailDataSentEnabled = true,
                MailFrequency = 0,
                MailSaveEmails = true,
                MailDeliveryPath = pickup,
                MailReceiptAddress = "relay@127.0.0.1",
                MailFurnaceEmailAddress = "furnace@127.0.0.1",
            };
            string eml;
            try
            {
                DataTable dt = new DataTable("MailRelayed");
                dt.Columns.Add("HeatNumber", typeof(int));
                dt.Rows.Add(3535);
                // The HeatNumber 3535 is the value the decrypted table must hold at the end.
                MessageManager.Send(dt);

                // What ExecuteCalc asks at the end of a heat when MailFrequency is 0.
                RelayMailServer.Instance.RequestProcessQueues();
                RelayMailServer.Instance.Start();
                try
                {
                    eml = File.ReadAllText(TestRelay.WaitForFile(pickup, "*.eml"));
                }
                finally
                {
                    RelayMailServer.Instance.Stop();
                    // The program starts the mail relay once: later tests get a new one, as a new start would.
                    RelayMailServer.Instance.Dispose();
                    // Reflection clears the private static _instance, so Instance creates a fresh
                    // server next time.
                    typeof(RelayMailServer).GetField("_instance", BindingFlags.NonPublic | BindingFlags.Static).SetValue(null, null);
                }
            }
            finally
            {
                SharedSettings.Instance.ActiveSettingsModel = saved;
                Directory.Delete(pickup, true);
            }

            // Each attachment is a filename line, a blank line, then base64; the dictionary maps
            // each name to its decoded text, which is itself base64.
            var attachments = Regex.Matches(eml, @"filename=(\S+)\r?\n\r?\n([A-Za-z0-9+/=\r\n]+)").Cast<Match>()
                .ToDictionary(m => m.Groups[1].Value, m => Encoding.ASCII.GetString(Convert.FromBase64String(m.Groups[2].Value)));
            AESKeyPair key;
            using (RSACryptoServiceProvider rsa = new RSACryptoServiceProvider())
            {
                rsa.FromXmlString(File.ReadAllText(Path.Combine(TestContext.CurrentContext.TestDirectory, "MailPrivateKey.xml")));
                // With OAEP padding (true), the plaintext holds two Int32 length-prefixed byte
                // arrays: first the key, then the value passed first to AESKeyPair.
                using (BinaryReader r = new BinaryReader(new MemoryStream(rsa.Decrypt(Convert.FromBase64String(attachments["DecryptionKey.log"]), true))))
                {
                    byte[] aesKey = r.ReadBytes(r.ReadInt32());
                    key = new AESKeyPair(r.ReadBytes(r.ReadInt32()), aesKey);
                }
            }
            byte[] zip = new AESManager(key).Decrypt(Convert.FromBase64String(attachments["MessageRelay.log"]));
            using (ZipFile archive = new ZipFile(new MemoryStream(zip)))
            {
                // Frames from every zip entry are pooled, and exactly one Table named MailRelayed
                // must be among them.
                Table table = archive.Cast<ZipEntry>()
                    .SelectMany(entry => MessageHandler.Unserialize(Read(archive, entry)).Cast<FrameBase>())
                    .OfType<Table>().Single(t => t.Name == "MailRelayed");
                Assert.AreEqual(3535, table[0]["HeatNumber"]);
            }
        }

        /// <summary>
        /// Copies one entry's decompressed stream into a byte array for MessageHandler.
        /// </summary>
        private static byte[] Read(ZipFile archive, ZipEntry entry)
        {
            using (MemoryStream bytes = new MemoryStream())
            {
                archive.GetInputStream(entry).CopyTo(bytes);
                return bytes.ToArray();
            }
        }
    }
}

/*
 * Runs the relay clients against a local RelayService on a free port. The clients are
 * PublicDiagnostic, RelayServerFileUpload fed from a queue and from a camera folder, and a
 * KeyVault key exchange that gets refused. Each test gets a fresh relay folder, instance number 33
 * as the active settings, and a cleared KeyVault.IsValid. Relay() then builds a RelayModel with a
 * random secret and registers it with KeyVault before any client uses it. FreePort and WaitForFile
 * are also used by the other fixtures.
 */
using System;
using System.Drawing;
using System.Drawing.Imaging;
using System.IO;
using System.Linq;
using System.Messaging;
using System.Net;
using System.Net.Sockets;
using System.Threading;
using ICSharpCode.SharpZipLib.Zip;
using MessageCore;
using MessageRelayService;
using NUnit.Framework;
using SecurityCore;

namespace Nexus.Tests
{
    /// <summary>
    /// Behind the licence check: the test builds the RelayModel that
    /// RelayServerHelper.BuildRelayModel reads from the HASP key (an id and a secret of its own) and
    /// hands it to KeyVault, PublicDiagnostic and RelayServerFileUpload as
    /// MainForm.StartRelayServices does. The relay is the stand-in stubs/MessageRelay on a free port
    /// of 127.0.0.1; the MSMQ queues are Mono's, on the local RabbitMQ.
    /// </summary>
    [TestFixture]
    public class TestRelay
    {
        private string _folder;
        private RelayService _relay;
        private SettingsModel _saved;

        [SetUp]
        public void SetUp()
        {
            _folder = Path.Combine(Path.GetTempPath(), "relay-" + Guid.NewGuid().ToString("N"));
            _relay = new RelayService(FreePort(), Path.Combine(_folder, "relay"));
            _relay.Start();
            _saved = SharedSettings.Instance.ActiveSettingsModel;
            // Instance 33 supplies the suffix of the upload queue used below.
            SharedSettings.Instance.ActiveSettingsModel = new SettingsModel { InstanceNumber = 33 };
            // Reset here because the refusal test asserts that it stays false.
            KeyVault.IsValid = false;
        }

        [TearDown]
        public void TearDown()
        {
            SharedSettings.Instance.ActiveSettingsModel = _saved;
            _relay.Dispose();
            Directory.Delete(_folder, true);
        }

        internal static int FreePort()
        {
            // Binding port 0 and stopping at once yields a port the operating system reported
            // free, which the caller binds afterwards.
            TcpListener listener = new TcpListener(IPAddress.Loopback, 0);
            listener.Start();
            int port = ((IPEndPoint)listener.LocalEndpoint).Port;
            listener.Stop();
            return port;
        }

        internal static string WaitForFile(string folder, string pattern)
        {
            // Up to 300 tries 100 ms apart, about 30 seconds, and a file counts only once Closed
            // can open it exclusively.
            for (int i = 0; i < 300; i++)
            {
                string file = Directory.Exists(folder) ? Directory.GetFiles(folder, pattern).FirstOrDefault() : null;
                if (file != null && Closed(file))
                {
                    return file;
                }
                Thread.Sleep(100);
            }
            Assert.Fail("nothing like " + pattern + " reached " + folder);
            // Assert.Fail throws, so this return is never reached.
            return null;
        }

        // A writer still holding the file (the pickup folder's mail is written in parts) refuses a reader that shares nothing.
        private static bool Closed(string file)
        {
            try
            {
                using (File.Open(file, FileMode.Open, FileAccess.Read, FileShare.None))
                {
                    return true;
                }
            }
            catch (IOException)
            {
                return false;
            }
        }

        private RelayModel Relay(IWebProxy proxy)
        {
            RelayModel relay = new RelayModel { Id = 4711, Server = _relay.Url, Proxy = proxy };
            // Each test gets a fresh random 16-byte secret taken from a GUID.
            relay.SetSecret(Guid.NewGuid().ToByteArray());
            // Registered with KeyVault before the model is returned to any client.
            KeyVault.SetModel(relay);
            return relay;
        }

        private RelayModel Relay() => Relay(ProxyHelper.GetWebProxy(true, "", true, "", "", ""));

        [Test]
        public void DiagnosticReachesRelayDecryptedWithItsCount()
        {
            PublicDiagnostic.Instance.SetModel(Relay());
            string text = "Relayed diagnostic " + Guid.NewGuid();
            // The same message is sent twice, so the relay must receive one row with Count 2.
            PublicDiagnostic.Send(new DiagnosticMsg(MsgType.Warning, text, null));
            PublicDiagnostic.Send(new DiagnosticMsg(MsgType.Warning, text, null));

            // The waitable timer fires at once, then every five minutes.
            PublicDiagnostic.Instance.Start();
            string file;
            try
            {
                // The relay writes received diagnostics as *_Diagnostic-Message.bin files in its
                // folder, and Stop runs even if none arrives.
                file = WaitForFile(Path.Combine(_folder, "relay"), "*_Diagnostic-Message.bin");
            }
            finally
            {
                PublicDiagnostic.Instance.Stop();
            }

            // The stored file is already decrypted, so FrameHandler can read the Table directly.
            Table table = (Table)FrameHandler.Unserialize(File.ReadAllBytes(file));
            DataLine line = table.Cast<DataLine>().Single(l => (string)l["Message"] == text);
            Assert.AreEqual(2, line["Count"]);
            Assert.AreEqual("Warning", line["Level"]);
            AESKeyPair key = KeyVault.AESKeyPair;
            Assert.AreSame(key, KeyVault.AESKeyPair, "the key is negotiated once and reused");
        }

        [Test]
        public void QueuedFileArrivesWhole()
        {
            byte[] data = new byte[20000];
            // Seed 33 makes the 20000 bytes the same on every run.
            new Random(33).NextBytes(data);
            RelayServerFileUpload upload = new RelayServerFileUpload();
            upload.SetModel(Relay(), SharedSettings.Instance.ActiveSettingsModel);

            // The body CamaraUploadProcessor.SendToQueue writes: header, size, CRC32, bytes.
            using (MessageQueue queue = new MessageQueue(@".\Private$\FmsPrivateQueueUploadFiles33"))
            using (BinaryWriter body = new BinaryWriter(new MemoryStream()))
            {
                // BinaryWriter prefixes the header string with its length; the name, the time and
                // the last field are separated by a vertical bar.
                body.Write("camera.bin|" + DateTime.Now + "|5");
                body.Write(data.Length);
                body.Write((uint)new CRC32().GetCrc32(data));
                body.Write(data);
                // Sent before Start, so the upload finds the message already waiting.
                queue.Send(new System.Messaging.Message { BodyStream = body.BaseStream, Label = "File Upload" });
            }

            upload.Start();
            try
            {
                // The relay stores the file under files by its header name, and the bytes must
                // match exactly.
                Assert.AreEqual(data, File.ReadAllBytes(WaitForFile(Path.Combine(_folder, "relay", "files"), "camera.bin")));
            }
            finally
            {
                upload.Stop();
                upload.Dispose();
            }
        }

        [Test]
        public void CameraImageArrives()
        {
            string camera = Path.Combine(_folder, "camera1");
            Directory.CreateDirectory(camera);
            // Two 8x8 PNGs that differ in one red pixel, so image1's bytes identify its entry in
            // the zip.
            for (int i = 0; i < 2; i++)
            {
                using (Bitmap image = new Bitmap(8, 8))
                {
                    image.SetPixel(i, i, Color.Red);
                    image.Save(Path.Combine(camera, "image" + i + ".png"), ImageFormat.Png);
                }
            }
            byte[] image1 = File.ReadAllBytes(Path.Combine(camera, "image1.png"));
            SharedSettings.Instance.ActiveSettingsModel.CamaraUploadEnabled = true;
            SharedSettings.Instance.ActiveSettingsModel.CamaraPath1 = camera;
            bool loaded = SharedSettings.Instance.ModelLoaded;
            // ModelLoaded is forced true for the processor and restored in finally.
            SharedSettings.Instance.ModelLoaded = true;
            RelayServerFileUpload upload = new RelayServerFileUpload();
            upload.SetModel(Relay(), SharedSettings.Instance.ActiveSettingsModel);
            upload.Start();
            CamaraUploadProcessor.Instance.Start();
            string zip;
            try
            {
                // The processor zips the folder's images as Camera1_*.zip, and the upload carries
                // that zip to the relay.
                zip = WaitForFile(Path.Combine(_folder, "relay", "files"), "Camera1_*.zip");
            }
            finally
            {
                CamaraUploadProcessor.Instance.Stop();
                upload.Stop();
                upload.Dispose();
                SharedSettings.Instance.ModelLoaded = loaded;
            }

            using (ZipFile archive = new ZipFile(zip))
            using (MemoryStream read = new MemoryStream())
            {
                archive.GetInputStream(archive.GetEntry("image1.png")).CopyTo(read);
                Assert.AreEqual(image1, read.ToArray());
            }
            Assert.IsEmpty(Directory.GetFiles(camera), "the zipped images are deleted");
        }

        /// <summary>
        /// The relay is restarted with a new key pair between GetPublicKey and SetKey: the test's
        /// proxy sends the second request to the restarted one, which cannot open the envelope.
        /// </summary>
        [Test]
        public void EnvelopeRelayCannotOpenIsRefused()
        {
            // A second relay with its own folder, which receives the second request through the
            // proxy that Relay installs.
            using (RelayService restarted = new RelayService(FreePort(), Path.Combine(_folder, "restarted")))
            {
                restarted.Start();
                Relay(new SecondRequestTo(new Uri(restarted.Url)));

                // Reading the property is enough to start the exchange, and the refusal surfaces
                // as RelayErrorException.
                RelayErrorException refused = Assert.Throws<RelayErrorException>(() => { AESKeyPair key = KeyVault.AESKeyPair; });
                StringAssert.Contains("refused", refused.Message);
                // After a refusal, KeyVault stays invalid.
                Assert.IsFalse(KeyVault.IsValid);
            }
        }

        /// <summary>
        /// A proxy that routes only the second request to the other relay; every other request
        /// keeps its own destination.
        /// </summary>
        private sealed class SecondRequestTo : IWebProxy
        {
            private readonly Uri _other;
            private int _requests;

            public SecondRequestTo(Uri other)
            {
                // Only the scheme, host and port are kept, since a proxy address needs no path.
                _other = new Uri(other.GetLeftPart(UriPartial.Authority));
            }

            public ICredentials Credentials { get; set; }

            /// <summary>
            /// Interlocked keeps the count correct if requests run on several threads, and only
            /// request number 2 is redirected.
            /// </summary>
            public Uri GetProxy(Uri destination) => Interlocked.Increment(ref _requests) == 2 ? _other : destination;

            public bool IsBypassed(Uri host) => false;
        }
    }
}

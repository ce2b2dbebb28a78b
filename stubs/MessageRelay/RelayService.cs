// Stand-in for the relay web service MessageRelay/Message.asmx, written for this project: an
// HttpListener on 127.0.0.1 that answers the SOAP 1.1 requests of Nexus.MessageRelay.Message
// (document/literal wrapped, namespace http://tempuri.org/) and does a relay's work.
// GetPublicKey hands out the public half of an RSA key pair made at start. SetKey opens the
// client's envelope with the private half and keeps the client's AES key pair; as a stand-in for
// the sign-in it accepts any id and secret, but an envelope it cannot open is a ClientError.
// PushMessage decrypts with that client's key, inflates the MessageCore message and stores each
// frame (FrameHandler bytes) as FOLDER/<n>_<client>_<frame>.bin. PushFile checks the CRC32 and
// stores the file as FOLDER/files/<name>.

using System;
using System.Collections.Generic;
using System.IO;
using System.Net;
using System.Security.Cryptography;
using System.Text;
using System.Threading;
using System.Xml;
using MessageCore;
using Nexus;
using SecurityCore;

namespace MessageRelayService
{
    /// <summary>
    /// Answers every request to any path on the port, choosing the operation by the name of the
    /// first element in the SOAP body and ignoring the SOAPAction header, whereas an ASP.NET .asmx
    /// service serves only its own path and by default routes each call by its SOAPAction header.
    /// </summary>
    public sealed class RelayService : IDisposable
    {
        private const string Soap = "http://schemas.xmlsoap.org/soap/envelope/";
        private const string Tns = "http://tempuri.org/";

        private readonly HttpListener _listener = new HttpListener();
        private readonly RSACryptoServiceProvider _rsa = new RSACryptoServiceProvider(2048);
        private readonly Dictionary<int, AESKeyPair> _keys = new Dictionary<int, AESKeyPair>();
        private readonly string _folder;
        private int _messages;

        public RelayService(int port, string folder)
        {
            _folder = folder;
            Directory.CreateDirectory(Path.Combine(folder, "files"));
            _listener.Prefixes.Add("http://127.0.0.1:" + port + "/");
            Url = "http://127.0.0.1:" + port + "/MessageRelay/Message.asmx";
        }

        public string Url { get; }

        public void Start()
        {
            _listener.Start();
            new Thread(Serve) { IsBackground = true, Name = "MessageRelay stand-in" }.Start();
        }

        public void Dispose()
        {
            _listener.Close();
            _rsa.Dispose();
        }

        private void Serve()
        {
            while (true)
            {
                HttpListenerContext context;
                try
                {
                    context = _listener.GetContext();
                }
                catch (Exception)
                {
                    return; // closed
                }
                try
                {
                    Answer(context);
                }
                catch (Exception ex)
                {
                    Console.Error.WriteLine("MessageRelay stand-in: " + ex);
                    // An unknown operation, an unreadable request or a failing handler gets status
                    // 500 with an empty body here, whereas an ASP.NET .asmx service answers such a
                    // call with status 500 and a SOAP Fault envelope.
                    context.Response.StatusCode = 500;
                    context.Response.Close();
                }
            }
        }

        private void Answer(HttpListenerContext context)
        {
            XmlDocument request = new XmlDocument();
            request.Load(context.Request.InputStream);
            XmlNamespaceManager ns = new XmlNamespaceManager(request.NameTable);
            ns.AddNamespace("s", Soap);
            ns.AddNamespace("t", Tns);
            XmlElement call = (XmlElement)request.SelectSingleNode("/s:Envelope/s:Body/t:*", ns);
            Func<string, string> arg = name => call.SelectSingleNode("t:" + name, ns)?.InnerText;

            var outputs = new Dictionary<string, string>();
            ErrorReason result;
            switch (call.LocalName)
            {
                case "GetPublicKey":
                    outputs["data"] = Convert.ToBase64String(_rsa.ExportCspBlob(false));
                    result = ErrorReason.Success;
                    break;
                case "SetKey":
                    result = SetKey(int.Parse(arg("id")), Convert.FromBase64String(arg("data")));
                    break;
                case "PushMessage":
                    result = PushMessage(int.Parse(arg("id")), Convert.FromBase64String(arg("message")));
                    break;
                case "PushFile":
                    result = PushFile(int.Parse(arg("id")), arg("fileName"), uint.Parse(arg("crc32")), Convert.FromBase64String(arg("data")));
                    break;
                default:
                    throw new NotSupportedException(call.LocalName);
            }
            Console.WriteLine("MessageRelay stand-in: " + call.LocalName + " -> " + result);

            context.Response.ContentType = "text/xml; charset=utf-8";
            using (XmlWriter w = XmlWriter.Create(context.Response.OutputStream, new XmlWriterSettings { Encoding = new UTF8Encoding(false) }))
            {
                w.WriteStartElement("soap", "Envelope", Soap);
                w.WriteStartElement("Body", Soap);
                w.WriteStartElement(call.LocalName + "Response", Tns);
                w.WriteElementString(call.LocalName + "Result", Tns, ((int)result).ToString());
                foreach (var output in outputs)
                {
                    w.WriteElementString(output.Key, Tns, output.Value);
                }
                w.WriteEndDocument();
            }
            context.Response.Close();
        }

        private ErrorReason SetKey(int id, byte[] data)
        {
            try
            {
                _keys[id] = RSAClient.DecryptEnvelope(data, _rsa).AESKeyPair;
                return ErrorReason.Success;
            }
            catch (CryptographicException)
            {
                return ErrorReason.ClientError;
            }
        }

        private ErrorReason PushMessage(int id, byte[] message)
        {
            if (!_keys.TryGetValue(id, out AESKeyPair pair))
            {
                return ErrorReason.ClientError;
            }
            FrameSet frames;
            try
            {
                frames = MessageHandler.Unserialize(new AESManager(pair).Decrypt(message));
            }
            catch (CryptographicException)
            {
                return ErrorReason.ClientError;
            }
            int n = Interlocked.Increment(ref _messages);
            int k = 0;
            foreach (FrameBase frame in frames)
            {
                string name = frame is Table table ? table.Class + "-" + table.Name : frame is Composite composite ? composite.Class + "-" + composite.Name : frame.GetType().Name;
                File.WriteAllBytes(Path.Combine(_folder, n + "_" + id + "_" + k++ + "_" + name + ".bin"), FrameHandler.Serialize(frame));
            }
            return ErrorReason.Success;
        }

        private ErrorReason PushFile(int id, string fileName, uint crc32, byte[] data)
        {
            if (!_keys.ContainsKey(id))
            {
                return ErrorReason.ClientError;
            }
            if ((uint)new CRC32().GetCrc32(data) != crc32)
            {
                return ErrorReason.TransferError;
            }
            // fileName is "name|date|category".
            File.WriteAllBytes(Path.Combine(_folder, "files", Path.GetFileName(fileName.Split('|')[0])), data);
            return ErrorReason.Success;
        }
    }
}

// Stand-in for the heat-log web service HeatMsgs/Log.asmx that RemoteWriter (AddLog: heat summaries,
// events and stages) and RemoteWriterRaw (AddRawSample: batches of raw samples) upload to, written
// for this project. It undoes what the writers do to a message (base64, TripleDES with the writer's
// key, deflate), checks the furnace prefix and the length, and stores the XML it got in a folder,
// answering "Saved OK", or an error text when a message cannot be read.

using System;
using System.Data;
using System.IO;
using System.Security.Cryptography;
using System.Text;
using System.Xml;
using ICSharpCode.SharpZipLib.Checksum;
using ICSharpCode.SharpZipLib.Zip.Compression;
using ICSharpCode.SharpZipLib.Zip.Compression.Streams;

namespace Stubs
{
    public class HeatLogService : SoapListener
    {
        // RemoteWriter.Key/IV and RemoteWriterRaw.Key/IV.
        private static readonly byte[] LogKey = { 1, 2, 3, 4, 5, 6, 7, 8, 9, 10, 11, 12, 13, 14, 15, 16, 17, 18, 19, 20, 21, 22, 23, 24 };
        private static readonly byte[] LogIV = { 1, 2, 3, 4, 5, 6, 7, 8 };
        private static readonly byte[] RawKey = Encoding.ASCII.GetBytes("KEY_PLACEHOLDER_24_BYTES");
        private static readonly byte[] RawIV = Encoding.ASCII.GetBytes("IV_PLACE");

        private readonly string _folder;
        private int _count;

        public HeatLogService(string folder)
        {
            _folder = folder;
            Directory.CreateDirectory(folder);
            _count = Directory.GetFiles(folder).Length;
        }

        protected override string Answer(string method, XmlElement call)
        {
            if (method != "AddLog" && method != "AddRawSample")
            {
                throw new ArgumentException("Unknown method " + method);
            }
            try
            {
                string prefix = FurnacePrefix(new Guid(Arg(call, "furnaceId")));
                if (method == "AddLog")
                {
                    // [<crc32 of the furnace id>]<xml>, one byte a character, raw deflate.
                    byte[] plain = Inflate(Decrypt(Arg(call, "data"), LogKey, LogIV), true);
                    string text = Encoding.GetEncoding(28591).GetString(plain);
                    int length = int.Parse(Arg(call, "messageLength"));
                    if (text.Length != length)
                    {
                        return "Error: message length " + length + ", received " + text.Length;
                    }
                    if (!text.StartsWith(prefix))
                    {
                        return "Error: message of another furnace";
                    }
                    XmlDocument doc = new XmlDocument();
                    doc.LoadXml(text.Substring(prefix.Length));
                    return Store(doc.DocumentElement.Name, doc);
                }
                // A DataSet "FMS" whose table "Data" holds one sample a row in column "s", zlib deflate.
                XmlDocument raw = new XmlDocument();
                raw.LoadXml(Encoding.UTF8.GetString(Inflate(Decrypt(Arg(call, "rawData"), RawKey, RawIV), false)));
                DataSet set = new DataSet();
                set.ReadXml(new XmlNodeReader(raw));
                foreach (DataRow row in set.Tables["Data"].Rows)
                {
                    if (!row["s"].ToString().StartsWith(prefix))
                    {
                        return "Error: sample of another furnace";
                    }
                }
                return Store("Raw" + set.Tables["Data"].Rows.Count, raw);
            }
            catch (Exception e)
            {
                return "Error: " + e.Message;
            }
        }

        private static string FurnacePrefix(Guid furnaceId)
        {
            Crc32 crc = new Crc32();
            crc.Update(Encoding.UTF8.GetBytes(furnaceId.ToString()));
            return "<" + crc.Value + ">";
        }

        private static byte[] Decrypt(string base64, byte[] key, byte[] iv)
        {
            byte[] cipher = Convert.FromBase64String(base64);
            using (TripleDES des = TripleDES.Create())
            using (ICryptoTransform decryptor = des.CreateDecryptor(key, iv))
            {
                return decryptor.TransformFinalBlock(cipher, 0, cipher.Length);
            }
        }

        private static byte[] Inflate(byte[] data, bool noHeader)
        {
            using (InflaterInputStream inflater = new InflaterInputStream(new MemoryStream(data), new Inflater(noHeader)))
            using (MemoryStream plain = new MemoryStream())
            {
                inflater.CopyTo(plain);
                return plain.ToArray();
            }
        }

        private string Store(string kind, XmlDocument xml)
        {
            _count++;
            xml.Save(Path.Combine(_folder, _count.ToString("D5") + "-" + kind + ".xml"));
            return "Saved OK";
        }
    }
}

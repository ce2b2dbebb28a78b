/*
 * Turns heat frames into compressed, encrypted packets, parks them in a per-instance private MSMQ
 * queue, and uploads them from a background thread to a SOAP logging service. Save serializes a
 * frame to XML, puts a CRC of the furnace GUID in front of it, deflates and Triple-DES-encrypts
 * the result, writes a small binary header, enqueues the message and signals an AutoResetEvent.
 * The worker started by Start waits on that event, drains the queue in queue order, checks each
 * packet's marker, and passes the Base64 payload to the log client built by Initialize. The queue
 * handle is shared by both sides, and ActivateMessageQueue reopens it after failures. The expected
 * order is: set Url, credentials and proxy, call Initialize, then Start, and finally Stop.
 */
using System;
using System.Collections.Generic;
using System.Messaging;
using System.IO;
using ICSharpCode.SharpZipLib.Zip.Compression.Streams;
using ICSharpCode.SharpZipLib.Zip.Compression;
using ICSharpCode.SharpZipLib.Checksum;
using System.Xml;
using System.Threading;
using System.Net;
using System.Text;
using System.Globalization;

namespace Nexus
{
    /// <summary>
    /// Processes frames but immediately sends them to a remote database via a web service.
    /// </summary>
    public class RemoteWriter : IDisposable, IFrameSaver
    {
        #region [ Members ]
        // Fields
        MessageQueue _messageQueue;
        /// <summary>
        /// Web service client created by Initialize. The worker uses it for every upload, so
        /// Initialize must run before the first queued message is drained.
        /// </summary>
        HeatMsgs.Log _log;
        /// <summary>
        /// The endpoint is copied into the client only when Initialize runs, so changing Url
        /// afterwards does not affect an existing client.
        /// </summary>
        Uri _url;
        /// <summary>
        /// Each Save signals this event and the worker waits on it. Several Sets before one wait
        /// collapse into a single wake-up, which is enough because the worker drains every message
        /// in the queue.
        /// </summary>
        AutoResetEvent _event;
        Thread _thread;
        Guid _FurnaceIdGUID;  // GUID for this instance of assessment tool
        string _userName, _password, _domain;      // user credentials to authenticate to the SOAP service
        /// <summary>
        /// Takes effect only if it is true at the moment Initialize runs.
        /// </summary>
        bool _bUseSecureProxy;
        IWebProxy _SecureProxy;
        #endregion

        #region [ Properties ]

        public bool UseSecureProxy
        {
            get
            {
                return _bUseSecureProxy;
            }

            // The proxy must be assigned before this is enabled. Enabling with no proxy throws,
            // while disabling is always allowed.
            set
            {
                if (value && _SecureProxy == null)
                {
                    throw new NexusException("You must specify a valid SecureProxy before enabling it.");
                }
                _bUseSecureProxy = value;
            }
        }

        public IWebProxy SecureProxy
        {
            get
            {
                return _SecureProxy;
            }
            set
            {
                _SecureProxy = value;
            }
        }

        #endregion
        #region [ Methods ]
        /// <summary>
        /// Opens this instance's private queue, creating it first if needed, and replaces any
        /// handle already held. The worker calls it again after failures to recover. On any error
        /// other than an interrupt it logs and leaves _messageQueue null, which Save and the worker
        /// then report as a NexusException.
        /// </summary>
        void ActivateMessageQueue()
        {
            // The instance number keeps several instances on one machine from sharing a queue; for
            // example, instance 2 uses FMSPrivateQueue2.
            string MessageQueuePath = string.Format(@".\Private$\FMSPrivateQueue{0}",
                SharedSettings.Instance.ActiveSettingsModel.InstanceNumber
                );
            if (_messageQueue != null)
            {
                try
                {
                    _messageQueue.Close();
                }
                catch (ThreadInterruptedException)
                {
                    // Rethrown so that an interrupt from Stop reaches the worker loop and ends it,
                    // instead of being logged as a queue failure.
                    throw;
                }
                catch(Exception ex)
                {
                    Diagnostic.Send(new DiagnosticMsg(MsgType.Critical, "RemoteWriter: ActivateMessageQueue recycling failed: " + ex.Message, ex));
                }
                finally
                {
                    // Runs even when Close fails, so the old handle is always released and cleared
                    // before the queue is reopened.
                    _messageQueue.Dispose();
                    _messageQueue = null;
                }
            }

            try
            {
                if (MessageQueue.Exists(MessageQueuePath))
                    _messageQueue = new MessageQueue(MessageQueuePath);
                else
                {
                    _messageQueue = MessageQueue.Create(MessageQueuePath);
                    // A newly created queue grants the local Users group full control, so
                    // processes under other accounts in that group can also use it.
                    MessageQueueAccessControlEntry permissions = new MessageQueueAccessControlEntry(
                        new Trustee("Users", null, TrusteeType.Group),
                        MessageQueueAccessRights.FullControl);
                    _messageQueue.SetPermissions(permissions);
                }
            }
            catch (ThreadInterruptedException)
            {
                throw;
            }
            catch (Exception ex)
            {
                Diagnostic.Send(new DiagnosticMsg(MsgType.Critical, "RemoteWriter: FMSPrivateQueue Queue failed: " + ex.Message, ex));
                // Null marks the queue as unavailable; both Save and the worker check for this.
                _messageQueue = null;
            }
            if (_messageQueue != null)
            {
                Diagnostic.Send(new DiagnosticMsg(MsgType.Informative, "RemoteWriter: FMSPrivateQueue Queue opened.", null));
            }
        }

        /// <summary>
        /// Only the event and the queue are set up here. The configuration properties and
        /// Initialize still have to follow before Start.
        /// </summary>
        public RemoteWriter()
        {
            _event = new AutoResetEvent(false);
            ActivateMessageQueue();
        }

        /// <summary>
        /// Builds the web service client from Url, credentials and proxy as they stand at this
        /// moment. Url must be set first, because a null Url fails on ToString. Credentials are
        /// attached only when a user name is given.
        /// </summary>
        public void Initialize()
        {
            _log = new HeatMsgs.Log();
            _log.Url = _url.ToString();

            // User Authentication 
            if (!string.IsNullOrEmpty(_userName))
            {
                _log.Credentials = new NetworkCredential(_userName, _password, _domain);
            }
            if (UseSecureProxy)
            {
                _log.Proxy = SecureProxy;
            }
        }

        /// <summary>
        /// Packs one frame into a queue message and wakes the worker; the upload itself happens
        /// later on the worker thread. The body layout is a ushort marker, an int messageLength, an
        /// int encrypted length and then the encrypted bytes, which is exactly what ExecuteThread
        /// reads back.
        /// </summary>
        public void Save(FrameContainer frameContainer)
        {
            if (frameContainer == null)
            {
                throw new ArgumentNullException("frameContainer");
            }

            // Sample frames are rejected outright; only summary, event and stage frames are
            // stored.
            if (frameContainer.FrameType == FrameType.Sample)
            {
                throw new NexusException("RemoteWriter: Sample shouldn't have been received");
            }

            using (Message msg = new Message())
            {
                using (BinaryWriter writer = new BinaryWriter(new MemoryStream()))
                {
                    // get XML from frame
                    string strXML = ConvertToXML(frameContainer);

                    // Fixed marker that the worker checks before it reads the rest of the body.
                    writer.Write((ushort)1973);
                    long lCrc32 = GetCRC32(FurnaceIdGUID.ToString());
                    // The furnace id travels as its CRC in angle brackets ahead of the XML. For
                    // example, a CRC of 123456 gives the prefix "<123456>", which is 8 characters.
                    string strFurnaceID = "<" + lCrc32.ToString(CultureInfo.InvariantCulture) + ">";
                    int iStringStartIndex = strFurnaceID.Length;

                    // Character count of the prefixed XML before compression. For example, 8
                    // prefix characters plus 500 XML characters gives 508; this count is later
                    // passed to the service together with the payload.
                    int messageLength = strXML.Length + iStringStartIndex;
                    writer.Write(messageLength);

                    // zip the data
                    byte[] compressedText = GZIPString(strFurnaceID + strXML);

                    // encrypt the data
                    StringTripleDES des = new StringTripleDES(Key, IV);
                    // Encryption applies to the already compressed bytes. The 24-byte key and
                    // 8-byte IV come from the private properties below.
                    byte[] encryptedText = des.Encrypt(compressedText);

                    // This length prefix lets the reader take exactly the encrypted bytes with
                    // ReadBytes.
                    writer.Write(encryptedText.Length);
                    writer.Write(encryptedText);

                    // The message body is the whole memory stream written above; the reader
                    // rewinds it before parsing.
                    msg.BodyStream = writer.BaseStream;

                    // ConvertToXML has already thrown for any type outside these three. This
                    // switch's own throw sits outside the try and would propagate to the caller.
                    switch (frameContainer.FrameType)
                    {
                    case FrameType.HeatSummary:
                        msg.Label = "Heat Summary Message";
                        break;
                    case FrameType.HeatEvent:
                        msg.Label = "Heat Event Message";
                        break;
                    case FrameType.HeatStage:
                        msg.Label = "Heat Stage Message";
                        break;
                    default:
                        throw new NexusException(string.Format(CultureInfo.InvariantCulture, "RemoteWriter: Unknown frametype ({0}).", frameContainer.FrameType.ToString()));
                    }

                    // Only queue and Nexus errors are caught here, and they are just logged,
                    // leaving the frame unqueued. Other exceptions, for example from the CSV path,
                    // propagate out of Save.
                    try
                    {
                        // Sending to Local CSV Files
                        if (SharedSettings.Instance.ActiveSettingsModel.EnableEventOutput && (frameContainer.FrameType == FrameType.HeatEvent))
                        {
                            // The CSV copy is written only for event frames with event output
                            // enabled. It comes before the queue check, so it is written even when
                            // the queue is unavailable.
                            CSVStorageFile csvFile = new CSVStorageFile();
                            csvFile.PathToStore = SharedSettings.Instance.ActiveSettingsModel.CSVOutputFolder;
                            // The CSV writer receives the result of Frame.Clone() rather than the
                            // container's frame.
                            csvFile.SummaryFrame = (Frame)frameContainer.Frame.Clone();
                            csvFile.CSVStorageFileType = CSVStorageFileTypeEnum.Event;

                            // Send to CSV
                            LocalStorageCSV.Instance.SendToCSV(csvFile);
                        }

                        // A null queue means ActivateMessageQueue failed; the throw is caught just
                        // below and only logged.
                        if (_messageQueue == null)
                            throw new NexusException("Message Queue was not created, Unable to store logging data");
                        _messageQueue.Send(msg);
                    }
                    catch(MessageQueueException ex)
                    {
                        Diagnostic.Send(new DiagnosticMsg(MsgType.Fatal, "RemoteWriter.Save: Message Queue failure: " + ex.Message, ex));
                    }
                    catch (NexusException ex)
                    {
                        Diagnostic.Send(new DiagnosticMsg(MsgType.Fatal, ex.Message, ex));
                    }
                }
            }

            // Set even when the send failed. The worker then wakes, finds the null queue if that
            // was the cause, and tries to reopen it.
            _event.Set();
        }

        /// <summary>
        /// Worker loop that runs on the FrameSaver thread until it is interrupted. Each pass sends
        /// pending session messages, blocks until Save signals, then uploads and removes every
        /// queued message. Most failures are reported through msgHandler and the loop continues;
        /// queue, Nexus and unexpected errors also reopen the queue.
        /// </summary>
        void ExecuteThread()
        {
            MsgHandler msgHandler = new MsgHandler();
            bool Alive = true;
            while (Alive)
            {
                try
                {
                    // While mailing of logging data is enabled, nothing is uploaded: frames keep
                    // piling up in the queue and the setting is rechecked every second. An
                    // interrupt during the sleep ends the loop through the outer catch.
                    if (SharedSettings.Instance.ActiveSettingsModel.MailDataSentEnabled == true)
                    {
                        //if (logging data) mail logging data sent is selected then do not send data to proce server
                        Thread.Sleep(1000);
                        continue;
                    }

                    try
                    {
                        //send session log status, events and messages
                        msgHandler.SendMessages();

                        // wait forever for a message.
                        _event.WaitOne();

                        // Thrown so the NexusException handler below reports it and calls
                        // ActivateMessageQueue to retry.
                        if (_messageQueue == null)
                        {
                            // can't send var data, flag error
                            throw new NexusException("Message Queue was not created, Unable to send logging data");
                        }

                        using (MessageEnumerator me = _messageQueue.GetMessageEnumerator())
                        {
                            while (me.MoveNext())
                            {
                                System.Messaging.Message msg = me.Current;
                                // An empty status counts as a failure below, so an invalid packet
                                // is also reported as an upload error.
                                string status = "";
                                // Mono's System.Messaging hands a received body back positioned at its end.
                                msg.BodyStream.Position = 0;

                                using (BinaryReader r = new BinaryReader(msg.BodyStream))
                                {
                                    // We need to make sure that we actually have data built by this application because there are
                                    // some variables that will be the same in other messages. 
                                    // message format is [Packet ID (2 bytes)][message length][encrypted data length][encrypted data...]

                                    UInt16 PacketID = r.ReadUInt16();
                                    // Bodies without the marker are not uploaded, but they are
                                    // still removed below, so they cannot block the queue.
                                    if (PacketID != 1973)
                                    {
                                        msgHandler.Send(new DiagnosticMsg(MsgType.Critical, "Invalid Message Queue Packet, frame dropped.", null));
                                    }
                                    else
                                    {
                                        // Fields are read in the order Save wrote them: first the
                                        // character count, then the encrypted length that bounds
                                        // ReadBytes.
                                        int messageLength = r.ReadInt32();
                                        // The encrypted bytes are sent to the service as Base64
                                        // text, together with the character count and the furnace
                                        // GUID.
                                        string data = Convert.ToBase64String(r.ReadBytes(r.ReadInt32()));
                                        //Furnace ID as a parameter from the GUID
                                        status = _log.AddLog(data, messageLength, FurnaceIdGUID);
                                    }

                                    // Any reply other than the exact string "Saved OK" is
                                    // reported. The message is removed either way, so a failed
                                    // upload is not sent again.
                                    if (status != "Saved OK")
                                    {
                                        msgHandler.Send(new DiagnosticMsg(MsgType.Critical, "RemoteWriter " + msg.Label + ": Error uploading data to the web server. " + "Result: " + status, null));
                                    }

                                    // RemoveCurrent deletes the message just handled, and Reset
                                    // moves the cursor back to the queue head so the next MoveNext
                                    // sees the new first message. If AddLog throws, both lines are
                                    // skipped and the message stays queued until the next wake-up.
                                    me.RemoveCurrent();
                                    me.Reset();
                                }
                            }//end while(me.MoveNext())
                        }//end using (MessageEnumerator me = _messageQueue.GetMessageEnumerator())
                    }
                    catch (ThreadInterruptedException)
                    {
                        // Rethrown so the outer handler ends the loop; otherwise the generic
                        // Exception handler below would swallow the interrupt.
                        throw;
                    }
                    catch (MessageQueueException ex)
                    {
                        msgHandler.Send(new DiagnosticMsg(MsgType.Critical, "RemoteWriter: Message Queue: " + ex.Message, ex));
                        ActivateMessageQueue();
                    }
                    catch (NexusException ex)
                    {
                        msgHandler.Send(new DiagnosticMsg(MsgType.Critical, "RemoteWriter: " + ex.Message, ex));
                        ActivateMessageQueue();
                    }
                    catch (System.Data.SqlClient.SqlException ex)
                    {
                        // An interrupt wrapped inside the client's exception ends the loop just
                        // like a direct interrupt. Any other SQL error is reported and the loop
                        // continues; the SOAP and web handlers below follow the same rule.
                        if (ex.InnerException is ThreadInterruptedException)
                        {
                            Alive = false;
                        }
                        else
                        {
                            msgHandler.Send(new DiagnosticMsg(MsgType.Critical, "RemoteWriter: SqlException: " + ex.Message, ex));
                        }
                    }
                    catch (System.Web.Services.Protocols.SoapException ex)
                    {
                        if (ex.InnerException is ThreadInterruptedException)
                        {
                            Alive = false;
                        }
                        else
                        {
                            msgHandler.Send(new DiagnosticMsg(MsgType.Critical, "RemoteWriter: SoapException: " + ex.Message, ex));
                        }
                    }
                    catch (WebException ex)
                    {
                        if (ex.InnerException is ThreadInterruptedException)
                        {
                            Alive = false;
                        }
                        else
                        {
                            msgHandler.Send(new DiagnosticMsg(MsgType.Critical, "RemoteWriter: WebException: " + ex.Status.ToString() +
                             " " + ex.Message, ex));
                        }
                    }
                    catch (OverflowException ex)
                    {
                        msgHandler.Send(new DiagnosticMsg(MsgType.Warning, "RemoteWriter: Overflow: " + ex.Message, ex));
                    }
                    catch (InvalidOperationException ex)
                    {
                        msgHandler.Send(new DiagnosticMsg(MsgType.Warning, "RemoteWriter: Invalid Operation: " + ex.Message, ex));
                    }
                    catch (Exception ex)
                    {
                        msgHandler.Send(new DiagnosticMsg(MsgType.Critical, "RemoteWriter: Internal error (" + ex.Message + "). Please contact Technical Support.", ex));
                        // An unexpected error may come from a broken queue handle, so the queue is
                        // reopened as well.
                        ActivateMessageQueue();
                    }
                }
                catch (ThreadInterruptedException)
                {
                    // An interrupt from Stop ends the worker, whether it comes from the sleep, the
                    // event wait or the rethrow above.
                    Alive = false;
                }
                catch (Exception ex)
                {
                    // Anything else that escapes is logged and the loop keeps running.
                    Diagnostic.Send(new DiagnosticMsg(MsgType.Fatal, "UNHANDLED EXCEPTION in RemoteWriter: " + ex.Source + "(" + ex.Message + ")", ex));
                }
            }
        }

        /// <summary>
        /// Call after configuration and Initialize. Throws if a worker already exists; Stop clears
        /// the thread field, so the writer can be started again.
        /// </summary>
        public void Start()
        {
            if (_thread != null)
            {
                throw new NexusException("Thread already started.");
            }
            else
            {
                _thread = new Thread(ExecuteThread);
                _thread.Name = "FrameSaver";
                _thread.Start();
            }
        }

        /// <summary>
        /// An interrupt takes effect only when the worker blocks or sleeps, and a client call may
        /// wrap it. So the interrupt is repeated every second until the thread ends, and Stop
        /// blocks until then, including through any upload in progress.
        /// </summary>
        public void Stop()
        {
            if (_thread != null)
            {
                Diagnostic.Send(new DiagnosticMsg(MsgType.Informative, "Stopping Remote Writer Engine.", null));
                _thread.Interrupt();
                while (!_thread.Join(1000))
                {
                    _thread.Interrupt();
                }
                Diagnostic.Send(new DiagnosticMsg(MsgType.Informative, "Remote Writer Engine Stopped.", null));
                _thread = null;
            }
        }

        /// <summary>
        /// Serializes a frame as a root element named after the frame type, holding a Frame element
        /// with one child per tag. Each child has a Type attribute and the value as text. Unknown
        /// frame types and frames without values throw NexusException. All text uses invariant
        /// culture, so 3.5 is written as "3.5" in any locale.
        /// </summary>
        public string ConvertToXML(FrameContainer frame)
        {
            if (frame == null)
            {
                throw new ArgumentNullException("frame");
            }
            StringBuilder sb = new StringBuilder();
            using (StringWriter sw = new StringWriter(sb, CultureInfo.InvariantCulture))
            {
                // Closed in the finally block, so the writer is released even when a throw comes
                // after elements were opened.
                XmlTextWriter w = new XmlTextWriter(sw);
                try
                {
                    w.Formatting = Formatting.Indented;
                    w.WriteStartDocument();
                    switch (frame.FrameType)
                    {
                    case FrameType.HeatSummary:
                        w.WriteStartElement("HeatSummary");
                        w.WriteStartElement("Frame");
                        break;
                    case FrameType.HeatEvent:
                        w.WriteStartElement("HeatEvent");
                        w.WriteStartElement("Frame");
                        // Only event frames carry the frame time, in the same seven-digit
                        // fractional format used for DateTime values below.
                        w.WriteElementString("TimeLogged", frame.Frame.DateTime.ToString("yyyy-MM-dd HH:mm:ss.fffffff", CultureInfo.InvariantCulture));
                        break;
                    case FrameType.HeatStage:
                        w.WriteStartElement("HeatStage");
                        w.WriteStartElement("Frame");
                        break;
                    default:
                        throw new NexusException("RemoteWriter: Unknown FrameType received");
                    }

                    if (frame.Frame.ValueArray.Count <= 0)
                    {
                        throw new NexusException("SaveToDB: Empty frame received");
                    }

                    foreach (TagMetaData tag in frame.Frame)
                    {
                        string valueName = tag.Name;
                        string valueType = tag.OutType;
                        // Type names lose their System. prefix, so "System.Double" becomes
                        // "Double"; the DateTime check below compares against this shortened form.
                        if (valueType.StartsWith("System."))
                            valueType = valueType.Remove(0, 7);  //System. is 7 chars
                        w.WriteStartElement(valueName);
                        w.WriteAttributeString("Type", valueType);

                        object value = frame.Frame[tag.Name];
                        // A null value leaves an empty element that still carries its Type
                        // attribute.
                        if (value != null)
                        {
                            if (valueType == "DateTime")
                            {
                                // we've got to force SQL's prefered type of datetimes here so SQL
                                // will properly handle it as a UTC value.  If we don't they will
                                // be rejected if the timezone has a negitive offset from GMT like CST
                                DateTime dt = (DateTime)value;
                                w.WriteString(dt.ToString("yyyy-MM-dd HH:mm:ss.fffffff", CultureInfo.InvariantCulture));
                            }
                            else
                            {
                                w.WriteString(System.Convert.ToString(value, CultureInfo.InvariantCulture));
                            }
                        }
                        w.WriteEndElement();
                    }
                    // Closes Frame and then the root element opened in the switch.
                    w.WriteEndElement();
                    w.WriteEndElement();
                    w.WriteEndDocument();
                }
                finally
                {
                    w.Close();
                }
            }
            return sb.ToString();
        }

        /// <summary>
        /// Computes the CRC-32 of the string's UTF-8 bytes. The value lies between 0 and
        /// 4294967295, so its decimal form in Save never has a sign.
        /// </summary>
        long GetCRC32(string s)
        {
            Crc32 ValueDataCrc32 = new Crc32();
            ValueDataCrc32.Update(System.Text.Encoding.UTF8.GetBytes(s));

            return ValueDataCrc32.Value;
        }

        /// <summary>
        /// Raw deflate at best compression. The true argument makes the Deflater leave out the zlib
        /// header and trailer, so the output is neither a gzip nor a zlib stream.
        /// </summary>
        byte[] GZIPString(string s)
        {
            using (MemoryStream memStream = new MemoryStream())
            {
                using (DeflaterOutputStream gzStream = new DeflaterOutputStream(memStream, new Deflater(Deflater.BEST_COMPRESSION, true)))
                {
                    // convert the string to bytes without messing up any characters (this is faster than it appears)
                    byte[] ss = new byte[s.Length];
                    // Each char is narrowed to its low 8 bits, one byte per char, so 'A' (65)
                    // becomes 65. The byte count therefore equals s.Length, which is the character
                    // count Save sends as messageLength.
                    for (int i = 0; i < s.Length; i++)
                        ss[i] = (byte)s[i];

                    // write the data to the GZ file
                    gzStream.Write(ss, 0, ss.Length);
                    gzStream.Flush();
                    // Finish writes the final deflate block; without it the array would be missing
                    // the end of the compressed data.
                    gzStream.Finish();
                    memStream.Seek(0, SeekOrigin.Begin);

                    return memStream.ToArray();
                }
            }
        }
        #endregion


        #region [ Properties ]
        //the host url can be changed
        public Uri Url
        {
            get
            {
                return _url;
            }
            set
            {
                _url = value;
            }
        }

        /// <summary>
        /// Each read returns a new array. The 24 bytes form a Triple DES key, and the 8-byte IV
        /// below matches its block size.
        /// </summary>
        private byte[] Key
        {
            get { return new byte[] { 1, 2, 3, 4, 5, 6, 7, 8, 9, 10, 11, 12, 13, 14, 15, 16, 17, 18, 19, 20, 21, 22, 23, 24 }; }
        }

        private byte[] IV
        {
            get { return new byte[] { 1, 2, 3, 4, 5, 6, 7, 8 }; }
        }
        // Get and Set for the Furnace GUID
        public Guid FurnaceIdGUID
        {
            get  { return _FurnaceIdGUID; }
            set { _FurnaceIdGUID = value;}
        }
        // Get and Set for user Name
        public string UserName
        {
            get { return _userName; }
            set { _userName = value; }
        }
        // Get and Set for password
        public string Password
        {
            get { return _password; }
            set { _password = value; }
        }
        // Get and Set for Domain
        public string Domain
        {
            get { return _domain; }
            set { _domain = value; }
        }
        #endregion

        #region [ IDisposable Implementation]

        /// <summary>
        /// Releases the event, the queue and the web client, nulling each field so a second Dispose
        /// does nothing. The worker thread is stopped only by Stop, not here.
        /// </summary>
        public void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
        }

        protected virtual void Dispose(bool disposing)
        {
            if (disposing)
            {
                // Dispose managed resources.
                if (_event != null)
                {
                    _event.Close();
                    _event = null;
                }
                if (_messageQueue != null)
                {
                    _messageQueue.Dispose();
                    _messageQueue = null;
                }
                if (_log != null)
                {
                    _log.Dispose();
                    _log = null;
                }
            }
        }

        #endregion
    }
}

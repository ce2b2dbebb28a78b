/*
 * Moves files from a local private message queue to a remote relay web service on a background
 * thread. SetModel stores the relay and settings models under a lock, opens the queue if none
 * exists and flags the reader thread to reapply the server URL and proxy. Start launches the
 * thread and Stop interrupts it. The thread blocks until a message arrives, reads each message's
 * name, length, CRC and data, and pushes them through the web-service proxy; it removes a message
 * once it is uploaded or discarded, and waits a minute after errors. RelayServerHelper builds the
 * relay model from the settings: the service URL, a client id and secret taken from a config file
 * or a HASP key, and the web proxy.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Messaging;
using System.Net;
using System.Threading;
using System.Web.Services.Protocols;
using System.Xml;
using ICSharpCode.SharpZipLib.Zip;
using Nexus.MessageRelay;
using SecurityCore;


namespace Nexus
{
    /// <summary>
    /// Relays File To the MessageRelay Web Service.
    /// </summary>
    public class RelayServerFileUpload : IDisposable
    {
        /// <summary>
        /// Opened by ActivateMessageQueue and set to null when opening fails. While it is null the
        /// reader thread reports a queue failure and tries to reopen it once a minute.
        /// </summary>
        MessageQueue _messageQueue;
        /// <summary>
        /// Receives the current KeyVault key pair before each queued message is handled.
        /// </summary>
        readonly AESManager _aesManager = new AESManager();
        /// <summary>
        /// Web-service proxy whose PushFile call uploads each file. Its Url and Proxy are set from
        /// the relay model on the first message after each SetModel call, and Dispose releases it.
        /// </summary>
        private MessageRelay.Message _message = new MessageRelay.Message();

        Thread _thread;
        RelayModel _relayModel;
        SettingsModel _settingsModel;
        /// <summary>
        /// Guards _relayModel, _settingsModel and _bInitRelay, which SetModel writes on the
        /// caller's thread and the reader thread reads.
        /// </summary>
        private readonly object _sync = new object();
        /// <summary>
        /// Set by SetModel and cleared by the reader thread when it applies the new relay model, so
        /// each SetModel call reconfigures the web-service proxy once.
        /// </summary>
        bool _bInitRelay;
        readonly CRC32 _c = new CRC32();

        /// <summary>
        /// Sets the model.
        /// </summary>
        public void SetModel(RelayModel relayModel, SettingsModel settingsModel)
        {
            lock (_sync)
            {
                _relayModel = relayModel;
                _settingsModel = settingsModel;

                // The queue is opened here only when none exists yet; after a failed open, the
                // reader thread keeps retrying on its own.
                if (_messageQueue == null)
                    ActivateMessageQueue();

                _bInitRelay = true;
            }
        }

        /// <summary>
        /// Thread body started by Start. It loops until a wait is interrupted, which Stop causes
        /// through Thread.Interrupt. The relay model is captured once here and read again only when
        /// _bInitRelay is set.
        /// </summary>
        void ReaderThreadMkII()
        {
            bool keepLooping = true;
            MsgHandler msgHandler = new MsgHandler();
            RelayModel relay;
            lock (_sync)
                relay = _relayModel;
            while (keepLooping)
            {
                try
                {
                    // While mail data sending is enabled, uploads pause: the thread sleeps a
                    // second and checks the setting again.
                    if (SharedSettings.Instance.ActiveSettingsModel.MailDataSentEnabled)
                    {
                        Thread.Sleep(1000);
                        continue;
                    }
                    // In alert mode every queued message is deleted rather than uploaded. Reset
                    // after each RemoveCurrent restarts the enumerator at the head, so the loop
                    // runs until the queue is empty.
                    if (SharedSettings.Instance.ActiveSettingsModel.SystemIsAlert)
                    {
                        if (_messageQueue != null)
                        {
                            using (MessageEnumerator en = _messageQueue.GetMessageEnumerator())
                            {
                                while (en.MoveNext())
                                {
                                    en.RemoveCurrent();
                                    en.Reset();
                                }
                            }
                        }
                        Thread.Sleep(1000);
                        continue;
                    }

                    try
                    {
                        // Flushes diagnostics gathered by earlier iterations before touching the
                        // queue.
                        msgHandler.SendMessages();
                        // With no queue, report the failure, wait a minute and try to open it
                        // again; an interrupted wait ends the loop instead of reopening.
                        if (_messageQueue == null)
                        {
                            keepLooping = Wait(60 * 1000); // 1 minute
                            msgHandler.Send(new DiagnosticMsg(MsgType.Critical, "RelayServerFileUpload.ReaderThread: Message Queue failure", null));
                            if (keepLooping)
                            {
                                ActivateMessageQueue();
                                if (_messageQueue != null)
                                    msgHandler.Send(new DiagnosticMsg("RelayServerFileUpload.ReaderThread: MessageRelay Queue opened."));
                            }
                            continue;
                        }

                        // Blocks with no timeout until at least one message is present. Peek
                        // leaves the message in the queue. Stop's interrupt breaks this wait, and
                        // the outer handler then ends the thread.
                        IAsyncResult result = _messageQueue.BeginPeek();
                        result.AsyncWaitHandle.WaitOne();
                        _messageQueue.EndPeek(result);

                        // A message is removed only after it is uploaded or deliberately
                        // discarded; a message left in place is tried again on a later pass.
                        using (MessageEnumerator msgEnumerator = _messageQueue.GetMessageEnumerator())
                        {
                            string fileName = string.Empty;
                            int fileCount = 0;
                            while (msgEnumerator.MoveNext())
                            {

                                int numBytesToRead;
                                string fileNameParam;
                                uint messageCrc32;
                                byte[] fileData;
                                // Mono's System.Messaging hands a received body back positioned at its end.
                                Stream body = msgEnumerator.Current.BodyStream;
                                body.Position = 0;
                                using (BinaryReader bw = new BinaryReader(body))
                                {
                                    // Body layout: a length-prefixed string with the name, an
                                    // Int32 data length, a UInt32 CRC and then that many bytes of
                                    // data. ReadBytes returns fewer bytes if the body is shorter.
                                    fileNameParam = bw.ReadString();
                                    numBytesToRead = bw.ReadInt32();
                                    // The file itself follows, as CamaraUploadProcessor.SendToQueue writes it.
                                    messageCrc32 = bw.ReadUInt32();
                                    fileData = bw.ReadBytes(numBytesToRead);
                                    msgHandler.Send(new DiagnosticMsg(MsgType.Informative, string.Format("RelayServerFileUpload - fileName: {0} - numBytesToRead: {1}", fileNameParam, numBytesToRead), null));
                                }

                                // The flag is tested and cleared in one locked step so that a
                                // SetModel call racing with this check is not lost; the model
                                // itself is then read again under the lock.
                                bool isInit = false;
                                lock (_sync)
                                {
                                    if (_bInitRelay)
                                    {
                                        _bInitRelay = false;
                                        isInit = true;
                                    }
                                }
                                if (isInit)
                                {
                                    lock (_sync)
                                        relay = _relayModel;
                                    _message.Proxy = relay.Proxy;
                                    _message.Url = relay.Server;
                                }
                                // The key pair and its validity come from KeyVault on every
                                // message, and the error handlers below clear IsValid. While it is
                                // false the message stays in the queue and enumeration moves on to
                                // the next one.
                                _aesManager.AESKeyPair = KeyVault.AESKeyPair;
                                if (KeyVault.IsValid)
                                {
                                    Helper.SendDebugMessage("RelayServerFileUpload", string.Format("KeyVault.IsValid: {0} - numBytesToRead: {1} - fileName: {2}", KeyVault.IsValid, numBytesToRead, fileNameParam), MsgType.Informative);
                                    ErrorReason localResult = ErrorReason.InvalidError;
                                    // A zero length skips the upload and leaves localResult at
                                    // InvalidError, so the message is logged as invalid and
                                    // removed.
                                    if (numBytesToRead != 0)
                                    {
                                        // File names containing extraneous the pipe "|" char caused the server to crash
                                        // sanitizing all incoming file names to be prior to being sent to the server
                                        List<string> strList = new List<string>(fileNameParam.Split('|')); // 0=>fileName, 1=>fileDate
                                        // For a name such as C:\in\report.bin|stamp, the split
                                        // yields the path and the stamp, GetFileName cuts the path
                                        // to report.bin, and the join sends report.bin|stamp,
                                        // keeping every later field.
                                        string sourceFileName = fileNameParam.Split('|')[0];
                                        fileName = Path.GetFileName(sourceFileName); // sanitized here
                                        if (fileData != null)
                                        {
                                            strList[0] = fileName;
                                            string sanitizedFileName = string.Join("|", strList);
                                            // The numeric reply of PushFile is cast to
                                            // ErrorReason, and the switch below decides from it
                                            // whether the message is removed, discarded or kept
                                            // for a retry.
                                            localResult = (ErrorReason)_message.PushFile(relay.Id, sanitizedFileName, messageCrc32, fileData);
                                        }
                                        else
                                        {
                                            localResult = ErrorReason.NoLongerAvailableError;
                                        }
                                    }
                                    Helper.SendDebugMessage("RelayServerFileUpload", string.Format("localResult: {0} - fileName: {1}", localResult, fileNameParam), MsgType.Informative);
                                    switch (localResult)
                                    {
                                        // Success: log it, remove the message, restart the
                                        // enumerator at the head and pause 200 ms before the next
                                        // upload.
                                        case ErrorReason.Success:
                                            msgHandler.Send(new DiagnosticMsg(MsgType.Informative, string.Format("FileUploaded: {0} {1}  ", fileName, ++fileCount), null));
                                            msgHandler.SendMessages();
                                            msgEnumerator.RemoveCurrent();
                                            msgEnumerator.Reset();
                                            keepLooping = Wait(200);
                                            break;
                                        // Client and server errors throw, so the handler below
                                        // marks the key invalid and waits a minute; the message
                                        // stays queued and is tried again later.
                                        case ErrorReason.ClientError:
                                            throw new RelayErrorException("Client id or AES key not found or invalid. The server refused it.");
                                        case ErrorReason.ServerError:
                                            throw new RelayErrorException("Internal Server error in PushFile.");
                                        // Missing and invalid files are removed without a retry so
                                        // they do not hold up the queue.
                                        case ErrorReason.NoLongerAvailableError:
                                            msgHandler.Send(new DiagnosticMsg(MsgType.Warning, string.Format("File is no longer available: {0} {1}  ", fileName, ++fileCount), null));
                                            msgHandler.SendMessages();
                                            msgEnumerator.RemoveCurrent();
                                            msgEnumerator.Reset();
                                            break;
                                        case ErrorReason.InvalidError:
                                            msgHandler.Send(new DiagnosticMsg(MsgType.Warning, string.Format("File is invalid, discarded. - fileName: {0} - numBytesToRead: {1}", fileNameParam, numBytesToRead), null));
                                            msgHandler.SendMessages();
                                            msgEnumerator.RemoveCurrent();
                                            msgEnumerator.Reset();
                                            break;
                                        // Any other reply code is treated like a server failure.
                                        default:
                                            throw new RelayErrorException("Unknown server error in PushFile.");
                                    }
                                }
                            }
                        }
                    }
                    catch (ThreadInterruptedException)
                    {
                        // Interrupts pass to the outer handler, which ends the loop.
                        throw;
                    }
                    catch (RelayErrorException rex)
                    {
                        // The relay refused or failed the upload: clear KeyVault.IsValid and back
                        // off a minute before trying again.
                        msgHandler.Send(new DiagnosticMsg(MsgType.Warning, "RelayServerFileUpload: " + rex.Message, rex));
                        KeyVault.IsValid = false;
                        keepLooping = Wait(60 * 1000); // 1 minute
                    }
                    catch (WebException webex)
                    {
                        // An interrupt surfacing inside a web request means Stop was called, so
                        // the loop ends without logging.
                        if (webex.InnerException is ThreadInterruptedException)
                        {
                            keepLooping = false;
                        }
                        else
                        {
                            msgHandler.Send(new DiagnosticMsg(MsgType.Warning, "RelayServerFileUpload: WebException: " + webex.Status.ToString() + " " + webex.Message, webex));
                            KeyVault.IsValid = false;
                            keepLooping = Wait(60 * 1000); // 1 minute
                        }
                    }
                    catch (SoapException soapex)
                    {
                        // SOAP faults are handled like web exceptions: an interrupt ends the loop,
                        // anything else invalidates the key and waits a minute.
                        if (soapex.InnerException is ThreadInterruptedException)
                        {
                            keepLooping = false;
                        }
                        else
                        {
                            msgHandler.Send(new DiagnosticMsg(MsgType.Warning, "RelayServerFileUpload: SoapException: " + soapex.Message, soapex));
                            KeyVault.IsValid = false;
                            keepLooping = Wait(60 * 1000); // 1 minute
                        }
                    }
                    catch (MessageQueueException ex)
                    {
                        // A queue failure reopens the queue after a minute unless the wait was
                        // interrupted; ActivateMessageQueue disposes the broken instance first.
                        msgHandler.Send(new DiagnosticMsg(MsgType.Critical, "RelayServerFileUpload.ReaderThread: Message Queue failure: (" + ex.MessageQueueErrorCode + ") " + ex.Message, ex));
                        keepLooping = Wait(60 * 1000); // 1 minute
                        if (keepLooping)
                        {
                            ActivateMessageQueue();
                            if (_messageQueue != null)
                                msgHandler.Send(new DiagnosticMsg("RelayServerFileUpload.ReaderThread: MessageRelay Queue opened."));
                        }
                    }
                    catch (Exception ex)
                    {
                        if (ex.InnerException is ThreadInterruptedException)
                            keepLooping = false;
                        msgHandler.Send(new DiagnosticMsg(MsgType.Critical, "RelayServerFileUpload: Critical error (" + ex.Message + ")", ex));
                        keepLooping = Wait(60 * 1000); // 1 minute
                    }
                }
                catch (ThreadInterruptedException)
                {
                    // Reached when Stop interrupts outside an inner Wait, for example during the
                    // blocking peek or while the queue is being reopened.
                    keepLooping = false;
                }
                catch (Exception ex)
                {
                    // Last-resort handler, which also catches a failure thrown from one of the
                    // inner catch blocks. It logs the error and waits a minute so the thread keeps
                    // running.
                    Diagnostic.Send(new DiagnosticMsg(MsgType.Fatal, "UNHANDLED EXCEPTION in RelayServerFileUpload.ReaderThread: " + ex.Source + "(" + ex.Message + ")", ex));
                    keepLooping = Wait(60 * 1000); // 1 minute
                }
            }
        }

        /// <summary>
        /// Starts the thread.
        /// </summary>
        public void Start()
        {
            // Only one running reader thread is allowed; a thread that has finished may be
            // replaced by a new one.
            if (_thread != null && _thread.IsAlive)
                throw new NexusException("Thread already started.");
            _thread = new Thread(ReaderThreadMkII);

            _thread.Name = @"Relay Server";
            _thread.Start();
        }

        /// <summary>
        /// Stops the thread.
        /// </summary>
        public void Stop()
        {
            // Interrupt wakes the thread from Sleep or the blocking peek. Join waits at most 10
            // seconds, so Stop can return while the thread is still finishing an upload.
            if (_thread != null)
            {
                _thread.Interrupt();
                _thread.Join(10000);
            }
        }
        /// <summary>
        /// Sleeps and returns false when interrupted; callers store the result in keepLooping, so
        /// an interrupt ends the reader loop and true means carry on.
        /// </summary>
        private static bool Wait(int milliseconds)
        {
            try
            {
                Thread.Sleep(milliseconds);
            }
            catch (ThreadInterruptedException)
            {
                return false;
            }

            return true;
        }

        private void ActivateMessageQueue()
        {
            // The queue name includes the instance number, so each instance on a machine reads its
            // own private queue.
            string queueName = string.Format(@".\Private$\FmsPrivateQueueUploadFiles{0}", SharedSettings.Instance.ActiveSettingsModel.InstanceNumber);

            // An existing queue is closed and disposed before it is reopened. Close errors are
            // only logged, and the finally block always nulls the field.
            if (_messageQueue != null)
            {
                try
                {
                    _messageQueue.Close();
                }
                catch (ThreadInterruptedException)
                {
                    throw;
                }
                catch (Exception ex)
                {
                    Diagnostic.Send(new DiagnosticMsg(MsgType.Critical, "RemoteWriter: ActivateMessageQueue recycling failed: " + ex.Message, ex));
                }
                finally
                {
                    _messageQueue.Dispose();
                    _messageQueue = null;
                }
            }

            try
            {
                // A missing queue is created, and the Users group is given full control over it.
                if (MessageQueue.Exists(queueName))
                {
                    _messageQueue = new MessageQueue(queueName);
                }
                else
                {
                    _messageQueue = MessageQueue.Create(queueName);
                    MessageQueueAccessControlEntry everyone = new MessageQueueAccessControlEntry(new Trustee("Users", null, TrusteeType.Group), MessageQueueAccessRights.FullControl);
                    try { _messageQueue.SetPermissions(everyone); } catch (NotImplementedException) { } // Mono's System.Messaging has no queue permissions
                }
            }
            catch (ThreadInterruptedException)
            {
                // Interrupts are rethrown so that Stop can still end the reader thread during a
                // reopen.
                throw;
            }
            catch (Exception ex)
            {
                // Any other failure leaves _messageQueue null, which the reader thread treats as a
                // queue failure and retries.
                Diagnostic.Send(new DiagnosticMsg(MsgType.Warning, "RelayServerFileUpload.ActivateMessageQueue: " + ex.Message, ex));
                _messageQueue = null;
            }
        }

        private byte[] GetFileData(string fileNameParam, ref uint messageCrc32)
        {
            byte[] buffer = null;
            string sourceFileName = fileNameParam.Split('|')[0]; // 0=>fileName, 1=>fileDate
            if (File.Exists(sourceFileName))
            {
                FileInfo fi = new FileInfo(sourceFileName);
                const int THRESHOLD_SIZE = 5120;
                bool isGreaterThanThreshold = fi.Length >= THRESHOLD_SIZE;
                if (fi.Length > int.MaxValue)
                {
                    throw new ArgumentOutOfRangeException("FileSize", "Size for " + sourceFileName + " exceeds 2Gb");
                }
                if (isGreaterThanThreshold)
                {
                    using (MemoryStream msZipFile = new MemoryStream())
                    using (BinaryWriter bw = new BinaryWriter(msZipFile))
                    using (ZipOutputStream zipOut = new ZipOutputStream(bw.BaseStream))
                    {
                        zipOut.SetLevel(9);
                        var zipEntry = new ZipEntry(fi.Name)
                        {
                            ZipFileIndex = 1,
                            Size = fi.Length
                        };
                        zipOut.PutNextEntry(zipEntry);
                        zipOut.Write(File.ReadAllBytes(sourceFileName), 0, (int)fi.Length);

                        zipOut.Finish();
                        zipOut.Flush();

                        bw.Flush();

                        buffer = msZipFile.ToArray();
                    }
                }
                else // upload uncompressed
                {
                    buffer = File.ReadAllBytes(sourceFileName);
                }
                messageCrc32 = (uint)_c.GetCrc32(buffer);
            }
            return buffer;
        }

        #region IDisposable Members

        /// <summary>
        /// Performs application-defined tasks associated with freeing, releasing, or resetting unmanaged resources.
        /// </summary>
        public void Dispose()
        {
            // Standard dispose pattern: release managed resources, then skip finalization.
            Dispose(true);
            GC.SuppressFinalize(this);
        }

        /// <summary>
        /// Releases the web-service proxy and the queue and nulls both fields; it does not touch
        /// the reader thread.
        /// </summary>
        protected virtual void Dispose(bool disposing)
        {
            if (disposing)
            {
                if (_message != null)
                {
                    _message.Dispose();
                    _message = null;
                }
                if (_messageQueue != null)
                {
                    _messageQueue.Dispose();
                    _messageQueue = null;
                }
            }
        }

        #endregion IDisposable Members
    }

    /// <summary>
    /// Helper class for RelayServer.
    /// </summary>
    public sealed class RelayServerHelper
    {
        /// <summary>
        /// Configuration file in the parent of the application base directory, resolved once when
        /// the class is first used.
        /// </summary>
        static readonly string _configFile = new DirectoryInfo(AppDomain.CurrentDomain.BaseDirectory).Parent.FullName + "\\SpecialConfiguration.xml";

        /// <summary>
        /// Private, so the class is used only through its static method.
        /// </summary>
        RelayServerHelper()
        {
        }

        /// <summary>
        /// Builds the relay model.
        /// </summary>
        public static RelayModel BuildRelayModel(SettingsModel settings)
        {
            if (settings == null)
            {
                throw new ArgumentNullException("settings");
            }

            RelayModel relay = new RelayModel();

            // Only the scheme and host of WebServicesServerName are kept.
            // GetLeftPart(UriPartial.Scheme) yields the scheme with its :// separator, so any port
            // or path is dropped, and the relay endpoint path is appended after the host.
            Uri uri = new Uri(settings.WebServicesServerName);
            string rootUrl = uri.GetLeftPart(UriPartial.Scheme) + uri.Host;
            relay.Server = rootUrl + @"/MessageRelay/Message.asmx";
            // Alert systems post to a separate relay endpoint on the same host.
            if (settings.SystemIsAlert)
            {
                relay.Server = rootUrl + @"/Alert_MessageRelay/Message.asmx";
            }

            Exception exception = null;
            // Credentials come from the XML config when this is a DigitArc system or no key is
            // required, and otherwise from the HASP key.
            if (DigitArcValidator.Instance.IsDigitArc || !RMDSValidator.Instance.RequireKey)
            {
                XmlDocument doc = new XmlDocument();
                doc.Load(_configFile);
                var nav = doc.CreateNavigator().SelectSingleNode("//object[@name='furnace']");
                var node = nav.Select("//key[@name='RelayModelId']");
                // The id and secret are set only when exactly one matching key element is found;
                // otherwise they keep whatever RelayModel starts with.
                if (node.Count == 1)
                {
                    node.MoveNext();
                    relay.Id = Convert.ToInt32(node.Current.GetAttribute("value", String.Empty));
                }
                node = nav.Select("//key[@name='RelayModelSecret']");
                if (node.Count == 1)
                {
                    node.MoveNext();
                    // The secret is stored as a GUID string and converted to its 16-byte form.
                    Guid guid = new Guid(node.Current.GetAttribute("value", String.Empty));
                    relay.SetSecret(guid.ToByteArray());
                }
            }
            else if (HaspSecurity.WaitUntilHaspIsPresent(out exception))
            {
                // The HASP block holds the id as a UInt16 followed by a 16-byte secret.
                BinaryReader reader = new BinaryReader(new MemoryStream(HaspSecurity.ReadBlock(1, 9)));

                relay.Id = reader.ReadUInt16();
                relay.SetSecret(reader.ReadBytes(16));
            }
            else
            {
                // No key: log the exception from the wait if there is one, then throw, so no relay
                // model is returned without credentials.
                if (exception != null)
                {
                    Diagnostic.Send(new DiagnosticMsg(MsgType.Critical, "RelayServerHelper: " + exception.Message, exception));
                }
                else
                {
                    Diagnostic.Send(new DiagnosticMsg(MsgType.Critical, "RelayServerHelper: HASP key is not present", null));
                }

                throw new NexusException("HASP key is not present, missing or damaged.", exception);
            }

            // The proxy is built from the settings' proxy options and credentials, and the reader
            // thread later applies it to the web-service proxy.
            relay.Proxy = ProxyHelper.GetWebProxy(settings.UseExplorerSettings, settings.ProxyURI, true, settings.UserName, settings.Password, settings.Domain);
            return relay;
        }
    }
}

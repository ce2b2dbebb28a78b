/*
 * Moves data from several local private message queues out by e-mail. A background loop runs on a
 * timer or on request, drains five source queues (and a diagnostics queue) into zip archives
 * through ProcessQueues and GetMailAttachment, and posts each archive onto a staging e-mail queue
 * labelled "<source>_<guid>". SendMails then takes staged archives that share one guid and
 * encrypts each with a fresh AES key. The AES key is itself encrypted with an RSA public key read
 * from a config file, and the mail goes out through SMTP or a pickup directory. The queue handles
 * are fields shared by the loop and the public methods; ActivateQueues opens them at construction
 * and again after queue failures.
 */
using MessageCore;
using NexusClient;
using SecurityCore;
using System;
using System.Collections.Generic;
using System.Data;
using System.IO;
using System.Messaging;
using System.Net;
using System.Net.Mail;
using System.Security.Cryptography;
using System.Text;
using System.Threading;
using System.Web.Services.Protocols;
using ICSharpCode.SharpZipLib.Zip;
namespace Nexus
{
    /// <summary>
    /// Single shared instance reached through Instance. Start must be called for anything to be
    /// sent. The rest of the public surface is RequestProcessQueues, which only raises a flag, and
    /// SendMessageToRelayDiagnosticsQueue, which feeds the diagnostics queue.
    /// </summary>
    public class RelayMailServer : IDisposable
    {
        /// <summary>
        /// Backing field for Instance; created on the first read of Instance and kept for the
        /// process lifetime.
        /// </summary>
        static RelayMailServer _instance;

        /// <summary>
        /// Handles opened by ActivateQueue. Any of them may be null when opening failed, and every
        /// method that uses one checks it for null first.
        /// </summary>
        MessageQueue _queueMessageRelay;
        /// <summary>
        /// Read only by GetMailAttachment when includeDiagnosticsQueue is true, which ProcessQueues
        /// passes only for the MessageRelay archive. Written by SendMessageToRelayDiagnosticsQueue.
        /// </summary>
        MessageQueue _queueMessageRelayDiagnostics;
        MessageQueue _queueEAFRMDSL2;
        MessageQueue _queueFMSPrivateQueueUploadFiles;
        MessageQueue _queueFMSPrivateQueue;
        MessageQueue _queueFMSPrivateQueueUploadRaw;
        /// <summary>
        /// Staging queue between the two stages. ProcessQueues writes one zip archive per source
        /// into it, and SendMails removes an archive only after a mail carrying it was sent.
        /// </summary>
        MessageQueue _queueEMail;
        /// <summary>
        /// Set by RequestProcessQueues and by the schedule check in ReaderThread. ReaderThread
        /// clears it just before calling ProcessQueues.
        /// </summary>
        bool _requestedProcess;
        /// <summary>
        /// Set by ProcessQueues when a size limit cut a source short, so the next loop pass, about
        /// 10 seconds later, processes the queues again and drains what was left.
        /// </summary>
        bool _internalRequestProcess;
        /// <summary>
        /// Resolved once in the constructor, but the file's presence is checked on every loop pass,
        /// and SendMails reads it on every call.
        /// </summary>
        readonly string _rsaPublicKeyLocation; //Used when performing Email Attachment Encryption

        /// <summary>
        /// Worker thread created by Start and interrupted by Stop.
        /// </summary>
        Thread _thread;
        /// <summary>
        /// Starting at DateTime.MinValue makes the elapsed time huge on the first pass, so a
        /// positive MailFrequency triggers processing on the very first loop iteration.
        /// </summary>
        DateTime _lastMailGeneration = DateTime.MinValue;

        /// <summary>
        /// Lazily creates the single instance on first access; the constructor opens every queue,
        /// so the first read of this property performs queue I/O.
        /// </summary>
        public static RelayMailServer Instance
        {
            get
            {
                if (_instance == null)
                    _instance = new RelayMailServer();

                return _instance;
            }
        }

        /// <summary>
        /// Private so that only Instance constructs it. Queues are opened first; a missing key file
        /// only produces a diagnostic, and construction still succeeds.
        /// </summary>
        RelayMailServer()
        {
            
            ActivateQueues();
            NexusConfigFile file = new NexusConfigFile("MailPublicKey.bin");
            _rsaPublicKeyLocation = file.EffectivePath;
            if (!File.Exists(_rsaPublicKeyLocation))
            {
                Diagnostic.Send(new DiagnosticMsg("Encryption key for email was not found, please contact SYNOLIO. EMail messages will not be sent without it."));
            }

        }

        //Start the RequestProcess thread
        public void Start()
        {
            // Throws while a previous thread is still alive. A new Thread object is always
            // created, but it is started only when MailDataSentEnabled is set; otherwise Stop
            // later finds it not alive and does nothing.
            if (_thread != null && _thread.IsAlive == true)
                throw new NexusException("Thread already started.");
            _thread = new Thread(ReaderThread);
            _thread.Name = "Relay Mail Server";
            if (SharedSettings.Instance.ActiveSettingsModel.MailDataSentEnabled)
                _thread.Start();
        }

        //Stop the RequestProcess thread
        public void Stop()
        {
            if (_thread != null && _thread.IsAlive)
            {
                // Interrupt raises ThreadInterruptedException at the thread's next blocking call,
                // normally Thread.Sleep inside Wait, which returns false and ends the loop. Join
                // gives up after 15 seconds and returns even if the thread is still running.
                _thread.Interrupt();
                _thread.Join(15000);
            }
        }

        /// <summary>
        /// Only raises the flag; the work happens on the reader thread at its next pass, which can
        /// be up to 10 seconds away, or 60 seconds after an error. Always returns true.
        /// </summary>
        public bool RequestProcessQueues()
        {
            _requestedProcess = true;
            return true;
        }

        /// <summary>
        /// Special sleep function that is interruptable.
        /// </summary>
        /// <param name="milliseconds">Number of milliseconds to wait</param>
        /// <returns>Th thread was not interrupter</returns>
        bool Wait(int milliseconds)
        {
            // Callers assign the result to the loop's running flag, so an interrupt during any
            // wait ends ReaderThread without an exception escaping.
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

        /// <summary>
        /// Returns a zip archive containing all of the files in the queue.
        /// </summary>
        private byte[] GetMailAttachment(string itemsPrefix, long currentSizeUsed, ref MessageQueue queue, ref bool maxSizeReached, bool addToNewFrameBase, bool includeDiagnosticsQueue)
        {
            // Megabytes to bytes; for example, MailMaxSize 5 gives 5 * 1024 * 1024 = 5,242,880
            // bytes.
            long maxSizeInBytes = Convert.ToInt64(SharedSettings.Instance.ActiveSettingsModel.MailMaxSize * 1024 * 1024);
            int counter = 0;
            // Stays null when the queue handle is null or no entry was written; callers treat null
            // as nothing to stage.
            byte[] relayMailFileCompressedBytes = null;
            if (queue != null)
            {
                MemoryStream compressedMemoryStream = new System.IO.MemoryStream();
                // Entries are built into an in-memory archive at level 9, the highest compression
                // SharpZipLib offers.
                ZipOutputStream Zipfile = new ZipOutputStream(compressedMemoryStream);
                Zipfile.SetLevel(9);
                try
                {
                    // Each message is read whole, optionally rewrapped, checked against the limit,
                    // written as one entry and removed from the queue before the next one is read.
                    using (MessageEnumerator messageEnumerator = queue.GetMessageEnumerator())
                    {
                        while (messageEnumerator.MoveNext())
                        {

                            Stream stream = messageEnumerator.Current.BodyStream;
                            // Mono's System.Messaging hands a received body back positioned at its end.
                            stream.Position = 0;
                            // The buffer is sized from the stream length, and the whole body is
                            // read in one call.
                            byte[] messageRelayCurrentBytes = new byte[stream.Length];
                            using (BinaryReader br = new BinaryReader(stream))
                                br.Read(messageRelayCurrentBytes, 0, messageRelayCurrentBytes.Length);

                            // Only the MessageRelay call passes true. Each body is deserialized as
                            // a single frame and reserialized inside a one-item FrameSet, so the
                            // archived bytes differ from the queued ones.
                            if (addToNewFrameBase)
                            {
                                FrameBase fr = FrameHandler.Unserialize(messageRelayCurrentBytes);
                                FrameSet fs = new FrameSet();
                                fs.Add(fr);
                                messageRelayCurrentBytes = MessageHandler.Serialize(fs);
                            }

                            // A message at or above the limit on its own could never fit in any
                            // mail, so it is logged and removed instead of blocking the queue
                            // forever.
                            if (messageRelayCurrentBytes.Length >= maxSizeInBytes)
                            {
                                Diagnostic.Send(new DiagnosticMsg(MsgType.Critical, string.Format("The message size exceeds the mail limit. {0} vs. {1}", messageRelayCurrentBytes.Length, maxSizeInBytes), null));
                                messageEnumerator.RemoveCurrent();
                                // After RemoveCurrent, Reset restarts enumeration from the head of
                                // the queue. Because handled messages are gone, the next MoveNext
                                // lands on the first message still waiting.
                                messageEnumerator.Reset();
                                continue;
                            }
                            // The message that would reach the limit stays in the queue, and the
                            // flag tells ProcessQueues to start a new group. For example, with a
                            // limit of 5,242,880, a used size of 5,000,000 and a message of
                            // 300,000 bytes, the sum is 5,300,000, so the loop stops here.
                            if (currentSizeUsed + messageRelayCurrentBytes.Length >= maxSizeInBytes)
                            {
                                maxSizeReached = true;
                                break;
                            }
                            if (messageRelayCurrentBytes.Length > int.MaxValue)
                            {
                                messageEnumerator.RemoveCurrent();
                                messageEnumerator.Reset();
                                continue;
                            }
                            // The format puts the counter before the prefix, so entries are named
                            // like "0MessageRelay.bin", "1MessageRelay.bin". The counter carries
                            // on into the diagnostics loop, which keeps entry names unique within
                            // one archive.
                            ZipEntry ZipEntry = new ZipEntry(string.Format("{1}{0}.bin", itemsPrefix, counter))
                            {
                                DateTime = DateTime.Now,
                                Size = messageRelayCurrentBytes.Length
                            };
                            Zipfile.PutNextEntry(ZipEntry);
                            Zipfile.Write(messageRelayCurrentBytes, 0, messageRelayCurrentBytes.Length);
                            Zipfile.CloseEntry();
                            // currentSizeUsed is a by-value parameter, so this running total only
                            // steers the checks inside this call; ProcessQueues adds the
                            // compressed archive length itself.
                            currentSizeUsed += messageRelayCurrentBytes.Length;
                            // The message leaves the source queue as soon as it is in the
                            // in-memory archive, before the archive reaches the e-mail queue.
                            messageEnumerator.RemoveCurrent();
                            messageEnumerator.Reset();
                            counter++;

                        }

                    }
                    // Diagnostics messages go into the same archive after the main queue. This
                    // also runs when the first loop stopped on the limit, in which case its own
                    // size check usually stops it at once. Oversized diagnostics are dropped
                    // without a diagnostic.
                    if (includeDiagnosticsQueue && _queueMessageRelayDiagnostics != null)
                    {
                        using (MessageEnumerator messageEnumerator = _queueMessageRelayDiagnostics.GetMessageEnumerator())
                        {
                            while (messageEnumerator.MoveNext())
                            {
                                Stream stream = messageEnumerator.Current.BodyStream;
                                // Mono's System.Messaging hands a received body back positioned at its end.
                                stream.Position = 0;
                                byte[] messageRelayCurrentBytes = new byte[stream.Length];
                                using (BinaryReader br = new BinaryReader(stream))
                                    br.Read(messageRelayCurrentBytes, 0, messageRelayCurrentBytes.Length);

                                if (messageRelayCurrentBytes.Length >= maxSizeInBytes)
                                {
                                    messageEnumerator.RemoveCurrent();
                                    messageEnumerator.Reset();
                                    continue;
                                }
                                if (currentSizeUsed + messageRelayCurrentBytes.Length >= maxSizeInBytes)
                                {
                                    maxSizeReached = true;
                                    break;
                                }
                                if (messageRelayCurrentBytes.Length > int.MaxValue)
                                {
                                    messageEnumerator.RemoveCurrent();
                                    messageEnumerator.Reset();
                                    continue;
                                }
                                ZipEntry ZipEntry = new ZipEntry(string.Format("{1}{0}.bin", itemsPrefix, counter))
                                {
                                    DateTime = DateTime.Now,
                                    Size = messageRelayCurrentBytes.Length
                                };
                                Zipfile.PutNextEntry(ZipEntry);
                                Zipfile.Write(messageRelayCurrentBytes, 0, messageRelayCurrentBytes.Length);
                                Zipfile.CloseEntry();
                                currentSizeUsed += messageRelayCurrentBytes.Length;
                                messageEnumerator.RemoveCurrent();
                                messageEnumerator.Reset();
                                counter++;

                            }
                        }
                    }
                    // The zip stream must be closed before ToArray so the archive's central
                    // directory is written. MemoryStream.ToArray still works after Close.
                    Zipfile.Flush();
                    Zipfile.Close();
                    compressedMemoryStream.Flush();
                    compressedMemoryStream.Close();

                    // With no entries written the empty archive is discarded, and null signals
                    // that nothing was collected.
                    if (counter > 0)
                    {
                        relayMailFileCompressedBytes = compressedMemoryStream.ToArray();
                    }
                    // Both are disposed and nulled here so the finally block, which covers
                    // exceptions, does not handle them a second time.
                    Zipfile.Dispose();
                    Zipfile = null;
                    compressedMemoryStream.Dispose();
                    compressedMemoryStream = null;
                }
                finally
                {
                    // Reached with non-null streams only when an exception left the try block
                    // early.
                    if (compressedMemoryStream != null)
                    {
                        compressedMemoryStream.Close();
                        compressedMemoryStream.Dispose();
                    }
                    if (Zipfile != null)
                    {
                        Zipfile.Close();
                        Zipfile.Dispose();
                    }
                }
            }
            return relayMailFileCompressedBytes;
        }


        /// <summary>
        /// One pass per iteration: check the schedule, process queues if requested, check the key
        /// file, send staged mails, then sleep 10 seconds. Errors lead to 60-second waits, and an
        /// interrupt ends the loop.
        /// </summary>
        void ReaderThread()
        {
            bool running = true;

            while (running == true)
            {
                try
                {
                    try
                    {
                        // Zero or negative disables timed processing; queues are then processed
                        // only through RequestProcessQueues or a follow-up request from
                        // ProcessQueues.
                        if (SharedSettings.Instance.ActiveSettingsModel.MailFrequency > 0)
                        {
                            TimeSpan diff = DateTime.UtcNow - _lastMailGeneration;
                            double hours = 0.5;
                            // Maps 1 to 0.5, 2 to 1, 3 to 2, 4 to 4 and 5 to 6 hours; any other
                            // positive value keeps the 0.5-hour default. For example, frequency 3
                            // with the last run 90 minutes ago gives 1.5 < 2, so no processing
                            // happens.
                            switch (SharedSettings.Instance.ActiveSettingsModel.MailFrequency)
                            {
                                case 1:
                                    hours = 0.5;
                                    break;
                                case 2:
                                    hours = 1;
                                    break;
                                case 3:
                                    hours = 2;
                                    break;
                                case 4:
                                    hours = 4;
                                    break;
                                case 5:
                                    hours = 6;
                                    break;
                            }
                            if (diff.TotalHours >= hours)
                            {
                                _requestedProcess = true;
                            }
                        }

                        // Both flags are cleared before ProcessQueues runs, because ProcessQueues
                        // may set _internalRequestProcess again for a follow-up pass; clearing
                        // them afterwards would lose that request. The timestamp is updated after
                        // every run, including explicit requests.
                        if (_requestedProcess || _internalRequestProcess)
                        {
                            _internalRequestProcess = false;
                            _requestedProcess = false;
                            ProcessQueues();
                            _lastMailGeneration = DateTime.UtcNow;
                        }
                        // Queue processing above still ran, so archives build up in the e-mail
                        // queue until the key file appears.
                        if (!File.Exists(_rsaPublicKeyLocation))
                        {
                            Diagnostic.Send(new DiagnosticMsg("Encryption key for mail not found, contact SYNOLIO, mail messages will not be sent without it"));
                            running = Wait(60000);
                            continue;
                        }
                        // Sends staged mail on every pass, not only after processing, so archives
                        // left by an earlier failed or partial send are retried every 10 seconds.
                        SendMails();
                        running = Wait(10000);
                    }
                    catch (ThreadInterruptedException)
                    {
                        // Rethrown so the outer handler can end the loop instead of the generic
                        // handler below logging it.
                        throw;
                    }
                    catch (WebException ex)
                    {
                        // A wrapped interrupt ends the loop. Any other web failure is logged,
                        // KeyVault.IsValid is cleared, and the loop waits 60 seconds.
                        if (ex.InnerException is ThreadInterruptedException)
                        {
                            running = false;
                        }
                        else
                        {
                            Diagnostic.Send(new DiagnosticMsg(MsgType.Warning, string.Format("RelayMailServer: WebException: {0} {1}", ex.Status, ex.Message), ex));
                            KeyVault.IsValid = false;
                            running = Wait(60000);
                        }
                    }
                    catch (SoapException ex)
                    {
                        if (ex.InnerException is ThreadInterruptedException)
                        {
                            running = false;
                        }
                        else
                        {
                            Diagnostic.Send(new DiagnosticMsg(MsgType.Warning, "RelayMailServer: SoapException: " + ex.Message, ex));
                            KeyVault.IsValid = false;
                            running = Wait(60000);
                        }
                    }
                    catch (MessageQueueException ex)
                    {
                        // After 60 seconds all queue handles are closed and reopened, unless the
                        // wait was interrupted.
                        Diagnostic.Send(new DiagnosticMsg(MsgType.Critical, string.Format("RelayMailServer.ReaderThread: Message Queue failure: ({0}) {1}", ex.MessageQueueErrorCode, ex.Message), ex));
                        running = Wait(60000);
                        if (running)
                            ActivateQueues();
                    }
                    catch (Exception ex)
                    {
                        if (ex.InnerException is ThreadInterruptedException)
                        {
                            running = false;
                        }
                        // Every other failure is logged as critical and the pass is retried after
                        // 60 seconds.
                        Diagnostic.Send(new DiagnosticMsg(MsgType.Critical, "RelayMailServer: Critical error (" + ex.Message + ")", ex));
                        running = Wait(60000);
                    }
                }
                catch (ThreadInterruptedException)
                {
                    //Clean exit
                    running = false;
                }
                catch (Exception ex)
                {
                    // Exceptions raised inside the inner handlers, for example by Diagnostic.Send,
                    // land here; the loop then continues at once without any wait.
                    Diagnostic.Send(new DiagnosticMsg(MsgType.Fatal, "UNHANDLED EXCEPTION in RelayMailServer.ReaderThread: " + ex.Source + "(" + ex.Message + ")", ex));
                }
            }
        }

        /// <summary>
        /// Builds at most one mail per call from the e-mail queue. The mail carries a key
        /// attachment plus up to five encrypted attachments whose labels share one group suffix.
        /// After a successful send, only the attached messages are removed from the queue.
        /// </summary>
        private void SendMails()
        {
            if (_queueEMail != null)
            {
                // The five buffers are slots filled in order by containsNoOfAttachments, not by
                // source. The mail's first attachment always goes into ms1, whatever its label.
                MemoryStream ms1 = new MemoryStream(); //MessageRelay
                MemoryStream ms2 = new MemoryStream(); //FMS
                MemoryStream ms3 = new MemoryStream(); //FMSRaw
                MemoryStream ms4 = new MemoryStream(); //EAFRMDSL2
                MemoryStream ms5 = new MemoryStream(); //FileUploads
                MemoryStream aesPasswordMs = new MemoryStream(); // RSA CypherText with KeyPair

                // Used for encrypt then send.
                byte[] aesKey; //Used for the Message Processor
                byte[] aesIV;
                // A new 256-bit key and IV are generated on every call, so each mail is encrypted
                // under its own key.
                using (RijndaelManaged aesGenerator = new RijndaelManaged())
                {
                    aesGenerator.KeySize = 256;
                    aesGenerator.GenerateIV();//Generate a new IV
                    aesGenerator.GenerateKey();//Generate a new Key
                    aesKey = aesGenerator.Key;
                    aesIV = aesGenerator.IV;
                }
                SecurityCore.AESManager aes = new SecurityCore.AESManager(new SecurityCore.AESKeyPair(aesIV, aesKey));

                //RSA Public Key import
                using (RSACryptoServiceProvider rsa = new RSACryptoServiceProvider())
                {
                    //Load the RSA Public Key, it's asymmetric
                    byte[] myKeyEncoded64 = Convert.FromBase64String(File.ReadAllText(_rsaPublicKeyLocation));
                    // The key file holds Base64 text of a UTF-8 XML RSA key, which is decoded
                    // twice before FromXmlString can load it.
                    string myKeyXml = System.Text.Encoding.UTF8.GetString(myKeyEncoded64);
                    rsa.FromXmlString(myKeyXml);
              
                    //Pack AES Key/IV pair
                    byte[] aesCompositeKey;
                    // Layout: Int32 key length, key bytes, Int32 IV length, IV bytes, written by
                    // BinaryWriter in little-endian order. With a 32-byte key and 16-byte IV this
                    // is 4 + 32 + 4 + 16 = 56 bytes.
                    using (MemoryStream aesKeyPairMs = new MemoryStream())
                    {
                        using (BinaryWriter bw = new BinaryWriter(aesKeyPairMs))//Memory Stream to Store Key
                        {
                            bw.Write(aesKey.Length);
                            bw.Write(aesKey);
                            bw.Write(aesIV.Length);
                            bw.Write(aesIV);
                        }
                        // ToArray is taken after the writer has closed the stream, which
                        // MemoryStream allows.
                        aesCompositeKey = aesKeyPairMs.ToArray();
                    }

                    // Encrypt AES Composite Key using Receiving VM2Retriver RSA public key
                    byte[] encryptedAesKey = rsa.Encrypt(aesCompositeKey, true);
                    // Convert RSA Ciphertext into ASCII bytes
                    encryptedAesKey = Encoding.ASCII.GetBytes(Convert.ToBase64String(encryptedAesKey));
                    // The Base64 text of the RSA ciphertext becomes the body of the key
                    // attachment. The true argument above selects OAEP padding.
                    aesPasswordMs.Write(encryptedAesKey, 0, encryptedAesKey.Length);
                }
                using (SmtpClient smtpServer = new SmtpClient())
                {
                    using (MailMessage mail = new MailMessage())
                    {
                        aesPasswordMs.Flush();
                        aesPasswordMs.Seek(0, SeekOrigin.Begin);
                        // The key attachment is added first, so it sits ahead of the data
                        // attachments in every mail. Recovering the AES key from it needs the
                        // matching RSA private key.
                        mail.Attachments.Add(new Attachment(aesPasswordMs, "DecryptionKey.log"));
                        bool otherGroupFound = false;
                        // Holds the label from its first underscore onwards, underscore included.
                        // A label "FMS_<guid>" gives "_<guid>" here and the attachment name
                        // "FMS.log".
                        string deviceId = string.Empty;
                        bool atLeastOneMessageSent = false;
                        // Only messages whose Id is recorded here are removed after sending, so
                        // skipped messages stay queued for a later call.
                        List<string> sentMessageIds = new List<string>();
                        try
                        {
                            smtpServer.UseDefaultCredentials = SharedSettings.Instance.ActiveSettingsModel.MailRequireAuthentication;
                            if (SharedSettings.Instance.ActiveSettingsModel.MailRequireAuthentication)
                            {
                                smtpServer.Credentials = new NetworkCredential(SharedSettings.Instance.ActiveSettingsModel.MailUsername, SharedSettings.Instance.ActiveSettingsModel.MailPassword);
                            }
                            // In save mode, SmtpClient writes .eml files to the configured
                            // directory instead of connecting to a server. SSL is then always off,
                            // and otherwise it is on only when MailEncryptationType is above zero.
                            if (SharedSettings.Instance.ActiveSettingsModel.MailSaveEmails)
                            {
                                smtpServer.DeliveryMethod = SmtpDeliveryMethod.SpecifiedPickupDirectory;
                                smtpServer.PickupDirectoryLocation = SharedSettings.Instance.ActiveSettingsModel.MailDeliveryPath;
                            }
                            else
                            {
                                smtpServer.Port = SharedSettings.Instance.ActiveSettingsModel.MailServerPort;
                                smtpServer.Host = SharedSettings.Instance.ActiveSettingsModel.MailServerAddress;
                                smtpServer.DeliveryMethod = SmtpDeliveryMethod.Network;
                            }

                            smtpServer.EnableSsl = !SharedSettings.Instance.ActiveSettingsModel.MailSaveEmails && SharedSettings.Instance.ActiveSettingsModel.MailEncryptationType > 0;
                            mail.To.Add(new MailAddress(SharedSettings.Instance.ActiveSettingsModel.MailReceiptAddress));
                            mail.From = new MailAddress(SharedSettings.Instance.ActiveSettingsModel.MailFurnaceEmailAddress, SharedSettings.Instance.ActiveSettingsModel.MailSenderName);
                            // Subject is the furnace id followed by the UTC time in
                            // yyyy-MM-ddTHH:mm:ss form.
                            mail.Subject = string.Format("{0} {1:yyyy-MM-ddTHH:mm:ss}", SharedSettings.Instance.ActiveSettingsModel.FurnaceIdGUID, DateTime.UtcNow);
                            mail.Body = "VM2 Logger Data";
                            mail.IsBodyHtml = true;
                            int containsNoOfAttachments = 0;
                            // The same megabyte limit as GetMailAttachment, here applied to the
                            // staged archive lengths.
                            long maxSizeInBytes = Convert.ToInt64(SharedSettings.Instance.ActiveSettingsModel.MailMaxSize * 1024 * 1024);
                            long addedAttachmentSizes = 0;
                            // Messages are read in place and not removed during this walk; removal
                            // happens only after a successful send.
                            using (MessageEnumerator messageEnumerator = _queueEMail.GetMessageEnumerator())
                            {
                                while (messageEnumerator.MoveNext())
                                {
                                    Stream addAttachment = messageEnumerator.Current.BodyStream;
                                    // Mono's System.Messaging hands a received body back positioned at its end.
                                    addAttachment.Position = 0;
                                    byte[] bytearray = new byte[32768];
                                    // The label text before the first underscore names the
                                    // attachment, for example "FMS_<guid>" becomes "FMS.log".
                                    string attachmentname = messageEnumerator.Current.Label.Substring(0, messageEnumerator.Current.Label.IndexOf('_')) + ".log";
                                    // The first message met fixes the group for the whole call.
                                    if (string.IsNullOrEmpty(deviceId))
                                        deviceId = messageEnumerator.Current.Label.Substring(messageEnumerator.Current.Label.IndexOf('_'));
                                    // This flag is set by the first message
                                    // whose group differs from the first one seen. It sends what
                                    // has been gathered so far and leaves the other group for a
                                    // later call.
                                    if (deviceId != messageEnumerator.Current.Label.Substring(messageEnumerator.Current.Label.IndexOf('_')))
                                    {
                                        otherGroupFound = true;
                                    }
                                    // A message is attached only if it belongs to the first group
                                    // and still fits; otherwise it is skipped but left in the
                                    // queue. With a limit of 5,242,880, 5,000,000 already added
                                    // and a 300,000-byte body, this message is skipped, but a
                                    // later smaller one may still fit.
                                    if (!otherGroupFound && (addedAttachmentSizes + addAttachment.Length) <= maxSizeInBytes)
                                    {
                                        int amountRead;

                                        // Copies the body into the current slot's buffer in 32 KB
                                        // chunks.
                                        while ((amountRead = addAttachment.Read(bytearray, 0, bytearray.Length)) > 0)
                                        {
                                            switch (containsNoOfAttachments)
                                            {
                                                case 0:
                                                    ms1.Write(bytearray, 0, amountRead);
                                                    break;
                                                case 1:
                                                    ms2.Write(bytearray, 0, amountRead);
                                                    break;
                                                case 2:
                                                    ms3.Write(bytearray, 0, amountRead);
                                                    break;
                                                case 3:
                                                    ms4.Write(bytearray, 0, amountRead);
                                                    break;
                                                case 4:
                                                    ms5.Write(bytearray, 0, amountRead);
                                                    break;
                                            }
                                        }
                                        // The limit is counted on the archive length before
                                        // encryption and Base64, and Base64 makes each attachment
                                        // about a third larger.
                                        if (!otherGroupFound && (addedAttachmentSizes + addAttachment.Length) <= maxSizeInBytes)
                                        {
                                            addedAttachmentSizes += addAttachment.Length;
                                            // ManageMessageAttachment returns the stream the new
                                            // Attachment reads from. Storing it back in the slot
                                            // lets the finally block dispose it, and only after
                                            // sending.
                                            switch (containsNoOfAttachments)
                                            {
                                                case 0:
                                                    ms1 = ManageMessageAttachment(ms1, aes, mail, attachmentname);
                                                    break;
                                                case 1:
                                                    ms2 = ManageMessageAttachment(ms2, aes, mail, attachmentname);
                                                    break;
                                                case 2:
                                                    ms3 = ManageMessageAttachment(ms3, aes, mail, attachmentname);
                                                    break;
                                                case 3:
                                                    ms4 = ManageMessageAttachment(ms4, aes, mail, attachmentname);
                                                    break;
                                                case 4:
                                                    ms5 = ManageMessageAttachment(ms5, aes, mail, attachmentname);
                                                    break;
                                            }
                                            containsNoOfAttachments++;
                                            // Recorded for the removal pass after a successful
                                            // send.
                                            sentMessageIds.Add(messageEnumerator.Current.Id);
                                        }
                                    }
                                    // On a successful send the walk stops; on failure the warning
                                    // is logged and the walk continues over the remaining
                                    // messages.
                                    if (containsNoOfAttachments == 5 || otherGroupFound)
                                    {
                                        try
                                        {
                                            smtpServer.Send(mail);
                                            atLeastOneMessageSent = true;
                                            SendMessageDeliveredDiagnosticDetails(mail);
                                            break;
                                        }
                                        catch (Exception ex)
                                        {
                                            Diagnostic.Send(new DiagnosticMsg(MsgType.Warning, "Mail Message Could not be delivered: " + ex.Message, ex));
                                        }
                                    }
                                }
                                if (containsNoOfAttachments > 0 && !otherGroupFound)
                                {
                                    try
                                    {
                                        smtpServer.Send(mail);
                                        atLeastOneMessageSent = true;
                                        SendMessageDeliveredDiagnosticDetails(mail);
                                    }
                                    catch (Exception ex)
                                    {
                                        Diagnostic.Send(new DiagnosticMsg(MsgType.Warning, "Mail Message Could not be delivered: " + ex.Message, ex));
                                    }
                                }

                            }
                        }
                        finally
                        {
                            // The attachments read from these streams, so they are disposed only
                            // after every send attempt.
                            if (ms1 != null)
                            {
                                ms1.Close();
                                ms1.Dispose();
                            }
                            if (ms2 != null)
                            {
                                ms2.Close();
                                ms2.Dispose();
                            }
                            if (ms3 != null)
                            {
                                ms3.Close();
                                ms3.Dispose();
                            }
                            if (ms4 != null)
                            {
                                ms4.Close();
                                ms4.Dispose();
                            }

                            if (ms5 != null)
                            {
                                ms5.Close();
                                ms5.Dispose();
                            }
                            if (aesPasswordMs != null)
                            {
                                aesPasswordMs.Close();
                                aesPasswordMs.Dispose();
                            }
                        }
                        // Nothing is removed unless some send succeeded, so a failed delivery
                        // leaves all archives for the next pass. A message must match both the
                        // group suffix and a recorded Id. Reset after each removal restarts the
                        // walk, as in GetMailAttachment.
                        if (atLeastOneMessageSent)
                        {
                            //Clean e-mail queue of messages matching "deviceId"
                            using (MessageEnumerator messageEnumerator = _queueEMail.GetMessageEnumerator())
                            {
                                while (messageEnumerator.MoveNext())
                                {
                                    if (messageEnumerator.Current.Label.Substring(messageEnumerator.Current.Label.IndexOf('_')) == deviceId && sentMessageIds.Contains(messageEnumerator.Current.Id))
                                    {
                                        messageEnumerator.RemoveCurrent();
                                        messageEnumerator.Reset();
                                    }
                                }
                            }
                        }
                    }
                }
            }


        }
        /// <summary>
        /// Logs the subject, the attachment count including the key attachment, and each
        /// attachment's name and stream length. For data attachments that length is the
        /// Base64-encoded size.
        /// </summary>
        private static void SendMessageDeliveredDiagnosticDetails(MailMessage msg)
        {
            StringBuilder builder = new StringBuilder();
            builder.AppendLine("Mail Message delivered: " + msg.Subject);

            builder.AppendLine(string.Format("Total Attachments: {0}", msg.Attachments.Count));
            builder.AppendLine("Attachments:");   
            foreach(Attachment attachment in msg.Attachments)
            {
                builder.AppendLine(string.Format("\tAttachment Name: {0}\tAttachment size:{1}", attachment.Name, attachment.ContentStream.Length));
            }
            Diagnostic.Send(new DiagnosticMsg(MsgType.Informative, builder.ToString(), null));
        }
        /// <summary>
        /// Encrypts the whole buffer, Base64-encodes the ciphertext as ASCII, attaches the result
        /// under the given name and returns the stream backing that attachment. The stream passed
        /// in is disposed, so callers must replace their reference with the return value. For
        /// example, 3,000 encrypted bytes become 4,000 Base64 characters.
        /// </summary>
        private static MemoryStream ManageMessageAttachment(MemoryStream ms, SecurityCore.AESManager aes, MailMessage msg, string attachementName)
        {

            //get all bytes from the attachment message memory stream
            ms.Flush();
            ms.Seek(0, SeekOrigin.Begin);
            // ToArray copies the whole buffer whatever the stream position, so the data written by
            // SendMails is all included.
            byte[] toEncrypt = ms.ToArray();
            //encrypt the information
            byte[] encryptedBytes = aes.Encrypt(toEncrypt);
            //close and recreate message data memory bank
            ms.Close();
            ms.Dispose();
            ms = new System.IO.MemoryStream();
            ms.Write(encryptedBytes, 0, encryptedBytes.Length);
            ms.Flush();
            //Reset the stream cursor to beginning so the next reader doesn't try to read at end
            ms.Seek(0, SeekOrigin.Begin);
            //convert created file to base64 encoded (used to retain password integrity when exiting email client)
            ms = new System.IO.MemoryStream(System.Text.Encoding.ASCII.GetBytes(Convert.ToBase64String(ms.ToArray())));
            ms.Seek(0, SeekOrigin.Begin);
            //write newly encrypted base64 encoded attachment to email
            msg.Attachments.Add(new Attachment(ms, attachementName));
            return ms;
        }

        /// <summary>
        /// Drains the five source queues in a fixed order into one group that shares a GUID suffix
        /// in its labels; SendMails later mails each group separately. When a source hits the
        /// limit, the following sources start a new group with a fresh GUID, and a follow-up pass
        /// is requested for what was left behind.
        /// </summary>
        private void ProcessQueues()
        {
            bool maximumMailSizeReached = false;
            long currentSizeUsed = 0;
            // This GUID, not the itemsPrefix argument given to GetMailAttachment, is the group key
            // that SendMails compares. The argument there only names the zip entries.
            string itemsPrefix = Guid.NewGuid().ToString();
            // currentSizeUsed is the running total already committed to the current e-mail,
            // not a limit. It adds compressed archive sizes, and GetMailAttachment then adds
            // uncompressed message sizes on top. With a 5 MB limit, a 1,000,000-byte MessageRelay
            // archive leaves 4,242,880 bytes for FMS messages.
            byte[] outputBytes = GetMailAttachment("MessageRelay", currentSizeUsed, ref _queueMessageRelay, ref maximumMailSizeReached, true, true);
            if (outputBytes != null)//If there is something in it
            {
                currentSizeUsed += outputBytes.Length;
                SendToMailQueue(outputBytes, "MessageRelay_" + itemsPrefix);
            }
            // After a split the size resets and later sources go to the new group. The source that
            // hit the limit still holds messages, and the raised flag makes ReaderThread collect
            // them on its next pass.
            if (maximumMailSizeReached)
            {
                itemsPrefix = Guid.NewGuid().ToString();
                currentSizeUsed = 0;
                maximumMailSizeReached = false;
                _internalRequestProcess = true;
            }
            // This and the later sources pass false twice: bodies are archived unchanged and the
            // diagnostics queue is not included.
            outputBytes = GetMailAttachment("FMS", currentSizeUsed, ref _queueFMSPrivateQueue, ref maximumMailSizeReached, false, false);
            if (outputBytes != null)//If there is something in it
            {
                currentSizeUsed += outputBytes.Length;
                SendToMailQueue(outputBytes, "FMS_" + itemsPrefix);
            }
            if (maximumMailSizeReached)
            {
                itemsPrefix = Guid.NewGuid().ToString();
                currentSizeUsed = 0;
                maximumMailSizeReached = false;
                _internalRequestProcess = true;
            }
            outputBytes = GetMailAttachment("FMSRaw", currentSizeUsed, ref _queueFMSPrivateQueueUploadRaw, ref maximumMailSizeReached, false, false);
            if (outputBytes != null)//If there is something in it
            {
                currentSizeUsed += outputBytes.Length;
                SendToMailQueue(outputBytes, "FMSRaw_" + itemsPrefix);
            }
            if (maximumMailSizeReached)
            {
                itemsPrefix = Guid.NewGuid().ToString();
                currentSizeUsed = 0;
                maximumMailSizeReached = false;
                _internalRequestProcess = true;
            }
            outputBytes = GetMailAttachment("EAFRMDSL2", currentSizeUsed, ref _queueEAFRMDSL2, ref maximumMailSizeReached, false, false);
            if (outputBytes != null)//If there is something in it
            {
                currentSizeUsed += outputBytes.Length;
                SendToMailQueue(outputBytes, "EAFRMDSL2_" + itemsPrefix);
            }
            if (maximumMailSizeReached)
            {
                itemsPrefix = Guid.NewGuid().ToString();
                currentSizeUsed = 0;
                maximumMailSizeReached = false;
                _internalRequestProcess = true;
            }
            outputBytes = GetMailAttachment("FilesUpload", currentSizeUsed, ref _queueFMSPrivateQueueUploadFiles, ref maximumMailSizeReached, false, false);
            if (outputBytes != null)//If there is something in it
            {
                currentSizeUsed += outputBytes.Length;
                SendToMailQueue(outputBytes, "FilesUpload_" + itemsPrefix);
            }
            if (maximumMailSizeReached)
            {
                itemsPrefix = Guid.NewGuid().ToString();
                currentSizeUsed = 0;
                maximumMailSizeReached = false;
                _internalRequestProcess = true;
            }
            //Triggers to run again
        }

        /// <summary>
        /// Stages one archive on the e-mail queue. Send reads the body stream during the call, so
        /// the stream is closed right after.
        /// </summary>
        private void SendToMailQueue(byte[] messageRelayZip, string labelName)
        {
            if (_queueEMail != null)
            {
                MemoryStream msActualMailMessage = null;
                try
                {
                    msActualMailMessage = new System.IO.MemoryStream(messageRelayZip);
                    Message mqMessage = new Message() { BodyStream = msActualMailMessage, Label = labelName };

                    _queueEMail.Send(mqMessage);
                }
                finally
                {
                    if (msActualMailMessage != null)
                    {
                        msActualMailMessage.Close();
                        msActualMailMessage.Dispose();
                    }
                }
            }
        }

        /// <summary>
        /// Recycles one queue handle: any existing handle is closed and disposed, then the queue is
        /// opened, or created when it does not exist. On failure the handle is left null and a
        /// warning is logged. Interrupts are rethrown so Stop can still end the thread while queues
        /// are reopening.
        /// </summary>
        private void ActivateQueue(ref MessageQueue queue, string queuePath)
        {
            if (queue != null)
            {
                try
                {
                    queue.Close();
                }
                catch (ThreadInterruptedException)
                {
                    throw;
                }
                catch (Exception ex)
                {
                    Diagnostic.Send(new DiagnosticMsg(MsgType.Critical, "Remote Mail Server: Activate Message Queue recycling failed: " + ex.Message, ex));
                }
                finally
                {
                    // Runs even when Close failed, so the old handle is always released and nulled
                    // before a new one is opened.
                    queue.Dispose();
                    queue = null;
                }
            }
            try
            {
                if (MessageQueue.Exists(queuePath))
                {
                    queue = new MessageQueue(queuePath);
                }
                else
                {
                    // A newly created queue gets generic write access for the Users group, so
                    // other processes can post into it.
                    queue = MessageQueue.Create(queuePath);
                    MessageQueueAccessControlEntry usersWrite =
                        new MessageQueueAccessControlEntry(
                            new Trustee("Users", null, TrusteeType.Group),
                            MessageQueueAccessRights.GenericWrite);
                    try { queue.SetPermissions(usersWrite); } catch (System.NotImplementedException) { } // Mono's System.Messaging has no queue permissions
                }
            }
            catch (ThreadInterruptedException)
            {
                throw;
            }
            catch (Exception ex)
            {
                Diagnostic.Send(new DiagnosticMsg(MsgType.Warning, "Relay Mail Server .ActivateMessageQueue: " + ex.Message, ex));
                queue = null;
            }
        }

        /// <summary>
        /// Builds local private queue paths suffixed with InstanceNumber, so separate instances on
        /// one machine use separate queues; InstanceNumber 2 gives ".\Private$\MessageRelay2". All
        /// seven handles are recycled, which is what ReaderThread relies on after a queue failure.
        /// </summary>
        private void ActivateQueues()
        {
            //MessageRelay
            string messageQueue = string.Format(@".\Private$\MessageRelay{0}", SharedSettings.Instance.ActiveSettingsModel.InstanceNumber);
            //EAirForm
            string eAirEventsQueue = string.Format(@".\Private$\EAFRMDSL2{0}", SharedSettings.Instance.ActiveSettingsModel.InstanceNumber);
            //FMS - Upload Files
            string fmsFilesUploadQueue = string.Format(@".\Private$\FmsPrivateQueueUploadFiles{0}", SharedSettings.Instance.ActiveSettingsModel.InstanceNumber);
            //FMS
            string fmsQueue = string.Format(@".\Private$\FMSPrivateQueue{0}", SharedSettings.Instance.ActiveSettingsModel.InstanceNumber);
            //FMSRaw
            string fmsRawQueue = string.Format(@".\Private$\FMSPrivateQueueUploadRaw{0}", SharedSettings.Instance.ActiveSettingsModel.InstanceNumber);
            //Email
            string emailQueue = string.Format(@".\Private$\VM2MailQueue{0}", SharedSettings.Instance.ActiveSettingsModel.InstanceNumber);
            //Message Relay Diagnostics
            string messageRelayDiagnostics = string.Format(@".\Private$\MessageRelayDiagnostics{0}", SharedSettings.Instance.ActiveSettingsModel.InstanceNumber);

            //MessageRelay
            ActivateQueue(ref _queueMessageRelay, messageQueue);
            //EAirForm
            ActivateQueue(ref _queueEAFRMDSL2, eAirEventsQueue);
            //FMS - Upload Files
            ActivateQueue(ref _queueFMSPrivateQueueUploadFiles, fmsFilesUploadQueue);
            //FMS
            ActivateQueue(ref _queueFMSPrivateQueue, fmsQueue);
            //FMSRaw
            ActivateQueue(ref _queueFMSPrivateQueueUploadRaw, fmsRawQueue);
            //emailqueue
            ActivateQueue(ref _queueEMail, emailQueue);
            //MessageRelayDiagnostics
            ActivateQueue(ref _queueMessageRelayDiagnostics, messageRelayDiagnostics);
        }

        /// <summary>
        /// Posts raw bytes to the diagnostics queue for GetMailAttachment to pick up with the next
        /// MessageRelay archive. BinaryWriter.Write(byte[]) writes the bytes with no length prefix.
        /// Returns true only when the queue is open and Send did not throw.
        /// </summary>
        public bool SendMessageToRelayDiagnosticsQueue(byte[] compositeBytes, string label)
        {
            try
            {
                if (_queueMessageRelayDiagnostics != null)
                {
                    using (Message mqMessage = new Message())
                    {
                        using (var ms = new BinaryWriter(new MemoryStream()))
                        {
                            ms.Write(compositeBytes);
                            mqMessage.BodyStream = ms.BaseStream;
                            mqMessage.Label = label;
                            _queueMessageRelayDiagnostics.Send(mqMessage);
                        }
                    }

                    return true;
                }
            }
            catch (Exception ex)
            {
                Diagnostic.Send(new DiagnosticMsg(string.Format("Unable to send message to MessageRelayDiagnostics queue. {0}", ex), ex));
            }
            return false;
        }

        #region IDisposable Members

        /// <summary>
        /// Standard dispose pattern; the finalizer is suppressed because Dispose(true) has already
        /// run.
        /// </summary>
        public void Dispose()
        {
            this.Dispose(true);
            GC.SuppressFinalize(this);
        }

        /// <summary>
        /// Releases the source-queue handles below and nulls each one, so a second call finds
        /// nothing to dispose and the null checks elsewhere skip them.
        /// </summary>
        protected virtual void Dispose(bool disposing)
        {
            if (disposing)
            {
                if (_queueMessageRelay != null)
                {
                    _queueMessageRelay.Dispose();
                    _queueMessageRelay = null;
                }
                if (_queueEAFRMDSL2 != null)
                {
                    _queueEAFRMDSL2.Dispose();
                    _queueEAFRMDSL2 = null;
                }
                if (_queueFMSPrivateQueueUploadFiles != null)
                {
                    _queueFMSPrivateQueueUploadFiles.Dispose();
                    _queueFMSPrivateQueueUploadFiles = null;
                }
                if (_queueFMSPrivateQueue != null)
                {
                    _queueFMSPrivateQueue.Dispose();
                    _queueFMSPrivateQueue = null;
                }
                if (_queueFMSPrivateQueueUploadRaw != null)
                {
                    _queueFMSPrivateQueueUploadRaw.Dispose();
                    _queueFMSPrivateQueueUploadRaw = null;
                }
            }
        }
        #endregion
    }

    /// <summary>
    /// Serializable exception with the usual constructor set; it adds no members of its own.
    /// </summary>
    [Serializable]
    public class RelayErrorException : NexusException
    {
        public RelayErrorException()
        {
        }

        public RelayErrorException(string message) : base(message)
        {
        }

        public RelayErrorException(string message, Exception innerException) : base(message, innerException)
        {
        }

        /// <summary>
        /// Needed so the exception can be rebuilt when deserialized.
        /// </summary>
        protected RelayErrorException(System.Runtime.Serialization.SerializationInfo info, System.Runtime.Serialization.StreamingContext context) : base(info, context)
        {
        }
    }

    /// <summary>
    /// Value type holding an id, server, proxy and secret. Copies of the struct still share the
    /// same secret array, because arrays are reference types.
    /// </summary>
    public struct RelayModel
    {
        int _id;
        byte[] _secret;
        IWebProxy _proxy;
        string _server;

        public int Id { get { return _id; } set { _id = value; } }

        /// <summary>
        /// Stores the caller's array itself, with no copy, so later changes by the caller show
        /// through GetSecret.
        /// </summary>
        public void SetSecret(byte[] ba)
        {
            _secret = ba;
        }

        /// <summary>
        /// Returns the stored array itself; writes to it change the secret held by this struct and
        /// by every copy that shares the array.
        /// </summary>
        public byte[] GetSecret()
        {
            return _secret;
        }

        public string Server { get { return _server; } set { _server = value; } }

        public IWebProxy Proxy { get { return _proxy; } set { _proxy = value; } }
    }
}

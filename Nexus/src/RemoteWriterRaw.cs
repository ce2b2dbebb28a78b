/*
 * Buffers sample frames as UTF-8 XML strings in memory, then a background thread packs them into
 * compressed, TripleDES-encrypted packets on a private message queue and posts queued packets to a
 * web service. Save is the producer and ExecuteThread, run by Start and ended by Stop, is the
 * consumer. The two sides share only _memoryRawQueue, and later the message queue itself. Url,
 * credentials and proxy settings must be set and Initialize called before packets are posted,
 * because the service proxy _log is built there. Both ExecuteThread and
 * SendPendingPackagesManually read the same packet layout from the message queue.
 */
using System;
using System.IO;
using System.Xml;
using System.Text;
using System.Data;
using System.Threading;
using System.Collections;
using System.Messaging;
using System.Collections.Generic;
using Nexus.HeatMsgs;
using System.Collections.Concurrent;

using System.Net;
using System.Data.SqlClient;
using System.Globalization;
using System.Runtime.Remoting;
using System.Runtime.InteropServices;
using ICSharpCode.SharpZipLib.Zip;
using ICSharpCode.SharpZipLib.Zip.Compression.Streams;

namespace Nexus
{
	/// <summary>
	/// An instance owns the message queue, the wait event and the service proxy, and Dispose
	/// releases all three.
	/// </summary>
	public class RemoteWriterRaw: IFrameSaver, IDisposable
	{
		/// <summary>
		/// Stays null until Initialize runs, so any upload attempted earlier fails with an
		/// exception.
		/// </summary>
		private Nexus.HeatMsgs.Log _log;		
		private Uri _url;
		/// <summary>
		/// The worker waits on this event with a timeout between rounds. Nothing in this class
		/// signals it, so each wait lasts the full delay.
		/// </summary>
		private AutoResetEvent _event;
		private Thread _thread;
        private System.Guid _FurnaceIdGUID = new Guid();
        private String _userName;
        private String _password;
        private String _domain;
		/// <summary>
		/// Can only become true while a proxy is set, which the UseSecureProxy setter enforces.
		/// </summary>
		private bool _bUseSecureProxy = false;		
		private IWebProxy _SecureProxy = null;
		private bool saveRawFiles = false;
		private string saveRawFilesPath;
		/// <summary>
		/// Set at the end of each upload round and read by PacketsPerTransmission to pick the batch
		/// size.
		/// </summary>
		private bool _transmissionErrors = false;

        public bool UseSecureProxy 
		{ 
			get 
			{
				return _bUseSecureProxy;
			}
			set 
			{				
				// A proxy has to be assigned before the flag is enabled. Disabling is allowed at
				// any time.
				if (value == true && _SecureProxy == null) 
				{
                    throw new Nexus.NexusException("You must specify a valid SecureProxy before enabling it.");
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

		public bool SaveRawFiles
		{
			get
			{
				return saveRawFiles;
			}
			set
			{
				saveRawFiles = value;
			}
		}

		public string SaveRawFilesPath
		{
			get
			{
				return saveRawFilesPath;
			}
			set
			{
				saveRawFilesPath = value;
			}
		}

        /// <summary>
        /// Null when opening or creating the queue failed. The worker then throws NexusException
        /// and puts its rows back into memory.
        /// </summary>
        private MessageQueue _uploadQueue = null;
		/// <summary>
		/// Save enqueues on the caller's thread while the worker dequeues, so a concurrent queue
		/// lets both sides run without a lock.
		/// </summary>
		private ConcurrentQueue<byte[]> _memoryRawQueue = new ConcurrentQueue<byte[]>(); 

        /// <summary>
        /// Closes and disposes any open queue, then opens or creates the private queue named after
        /// the instance number. For example, instance 2 uses
        /// ".\Private$\FMSPrivateQueueUploadRaw2". On failure it logs the error and leaves
        /// _uploadQueue null.
        /// </summary>
        private void ActivateUploadQueue()
        {
            string path = String.Format(@".\Private$\FMSPrivateQueueUploadRaw{0}", SharedSettings.Instance.ActiveSettingsModel.InstanceNumber);
            if (_uploadQueue != null)
            {
                try { _uploadQueue.Close(); }
                catch (ThreadInterruptedException) { throw; }
                catch (Exception error) { Diagnostic.Send(new DiagnosticMsg(MsgType.Critical, "RemoteWriterRaw: ActivateUploadQueue recycling failed: " + error.Message, error)); }
                finally { _uploadQueue.Dispose(); _uploadQueue = null; }
            }

            //try to open Queue
            try
            {
                if (MessageQueue.Exists(path))
                {
                    _uploadQueue = new MessageQueue(path);
                }
                else
                {
                    _uploadQueue = MessageQueue.Create(path);
                    // A newly created queue grants full control to the local Users group, so
                    // accounts in that group can send to and read from it.
                    System.Messaging.MessageQueueAccessControlEntry accessControl = new MessageQueueAccessControlEntry(new Trustee("Users", null, TrusteeType.Group), MessageQueueAccessRights.FullControl);
                    _uploadQueue.SetPermissions(accessControl);
                }
            }
            catch (ThreadInterruptedException) { throw; }
            catch (Exception error) { Diagnostic.Send(new DiagnosticMsg(MsgType.Critical, "RemoteWriterRaw: FMSPrivateQueueUploadRaw Queue failed: " + error.Message, error)); _uploadQueue = null; }
            if (_uploadQueue != null) { Diagnostic.Send(new DiagnosticMsg(MsgType.Informative, "RemoteWriterRaw: FMSPrivateQueueUploadRaw Queue opened.")); }

        }

        /// <summary>
        /// The default of 300 is always replaced by the constructor argument.
        /// </summary>
        int _DelaySecondsBetweenTransmissions = 300;
        /// <summary>
        /// The queue is opened during construction, but nothing is sent until Start launches the
        /// worker.
        /// </summary>
        public RemoteWriterRaw(int delaySecondsBetweenTransmissions)
        {
            this._DelaySecondsBetweenTransmissions = delaySecondsBetweenTransmissions;
            _event = new AutoResetEvent(false);
            ActivateUploadQueue();
        }

		/// <summary>
		/// Url must already be set, because _url.ToString() is called on it.
		/// </summary>
		public void Initialize()
		{
			_log = new Nexus.HeatMsgs.Log();
			_log.Url = this._url.ToString();
			// Credentials are attached only for a non-empty user name. Otherwise the proxy keeps
			// its default credentials.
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
        /// Only Sample frames are kept; any other frame type returns silently. Each stored entry is
        /// the text "&lt;crc&gt;" followed by the frame's XML. For example, a CRC of 305419896
        /// gives the prefix "&lt;305419896&gt;". The string is then stored as UTF-8 bytes.
        /// </summary>
        public void Save(FrameContainer frameContainer)
        {
            if (frameContainer == null) { throw new ArgumentNullException("frameContainer"); }

            if (frameContainer.FrameType != FrameType.Sample)
            {
                return;
            }

            string xmlStr = ConvertToXML(frameContainer);
            // The CRC is taken over the GUID's default hyphenated string form, so the same furnace
            // always yields the same header.
            Int64 crc32 = GetCRC32(this.FurnaceIdGUID.ToString());
            string xmlHeader = String.Format(CultureInfo.InvariantCulture, "<{0}>", crc32);

			this._memoryRawQueue.Enqueue(System.Text.Encoding.UTF8.GetBytes(xmlHeader + xmlStr));
			Helper.SendDebugMessage("RemoteWriterRaw.Save", "_memoryRawQueue.Count: " + this._memoryRawQueue.Count.ToString() + " - timeLogged: " + frameContainer.Frame.DateTime.ToString("u"), MsgType.Informative);
        }

		private bool TransmissionErrors { get { return _transmissionErrors; } set { _transmissionErrors = value; } }
		private int MaxSampleCountPerPacket { get { return 900; } } 
        private int DelaySecondsBetweenTransmissions { get { return this._DelaySecondsBetweenTransmissions; } }
        /// <summary>
        /// Each round posts at most 24 packets, or 48 after a round that ended with a failed post
        /// and messages still queued.
        /// </summary>
        private int PacketsPerTransmission 
		{ 
			get 
			{
				return TransmissionErrors? 48: 24;
			}
		}

        /// <summary>
        /// Each pass flushes diagnostics and waits the configured delay. It then packs memory
        /// entries into 300-row packets on the message queue, posts up to PacketsPerTransmission
        /// packets and updates TransmissionErrors. A ThreadInterruptedException, including one
        /// wrapped in a SQL, SOAP or web exception, ends the loop.
        /// </summary>
        private void ExecuteThread()
        {
            MsgHandler msgHandler = new MsgHandler();
            bool bContinue = true;
            while (bContinue)
            {
                try
                {
                    try
                    {
                        msgHandler.SendMessages();
						if (DigitArcValidator.Instance.IsDigitArc)
						{
							// On DigitArc systems the wait is halved with integer division. For
							// example, 300 s becomes 150 s (150000 ms), and 301 s also gives 150
							// s.
							this._event.WaitOne(this.DelaySecondsBetweenTransmissions / 2 * 1000, false);
						}
						else
						{
							this._event.WaitOne(this.DelaySecondsBetweenTransmissions * 1000, false);
						}
						// Only full batches are packed. Fewer than 300 entries stay in memory
						// until later Save calls add more.
						while(this._memoryRawQueue.Count >= 300)
						{
						
							using (DataSet dataSet = new DataSet("FMS"))
							{
								using (DataTable dtData = new DataTable("Data"))
								{
									dataSet.Locale = CultureInfo.InvariantCulture;
									dtData.Locale = CultureInfo.InvariantCulture;

									// The single string column "s" holds one header-plus-XML entry
									// per row.
									dtData.Columns.Add(new DataColumn("s", System.Type.GetType("System.String")));
									int i = 0;
									// i counts only successful dequeues, so a failed TryDequeue
									// does not shorten the batch.
									while(i < 300 && this._memoryRawQueue.Count > 0)
									{
										byte[] xmlByteArrayTmp;
										if(this._memoryRawQueue.TryDequeue(out xmlByteArrayTmp))
										{
											dtData.Rows.Add(new object[]{System.Text.Encoding.UTF8.GetString(xmlByteArrayTmp)});
											i++;
										}
									}
									// Send if rows available
									if(dtData.Rows.Count > 0)
									{
										using (MemoryStream ms = new MemoryStream())
										{
											dataSet.Tables.Add(dtData);
											// WriteSchema embeds the table schema in the XML, so
											// the packet text describes its own column.
											dataSet.WriteXml(ms, System.Data.XmlWriteMode.WriteSchema);
											ms.Seek(0, SeekOrigin.Begin);

											using(StreamReader streamReader = new StreamReader(ms))
											{
												string xmlStrTmp = streamReader.ReadToEnd();
												// Compression runs before encryption because
												// encrypted bytes would not compress.
												byte[] xmlByteArrayTmp = this.GZIPString(xmlStrTmp);

												StringTripleDES stringTripleDES = new StringTripleDES(this.Key, this.IV);
												byte[] packetContent = stringTripleDES.Encrypt(xmlByteArrayTmp);

												using (Message mailMessage = new Message())
												{
													using (BinaryWriter bw = new BinaryWriter(new MemoryStream()))
													{
														// The packet layout is a UInt16 marker, an Int32
														// length, then the encrypted bytes. Both readers
														// check the marker and use the length, so a
														// 1000-byte payload makes a 1006-byte body.
														bw.Write((UInt16)1973);
														bw.Write(packetContent.Length);
														bw.Write(packetContent);
														mailMessage.BodyStream = bw.BaseStream;
														mailMessage.Label = "Raw Packet";
														try
														{
															if (SharedSettings.Instance.ActiveSettingsModel.EnableRawOutput)
															{
																CSVStorageFile tmpFile = new CSVStorageFile();
																tmpFile.PathToStore = SharedSettings.Instance.ActiveSettingsModel.CSVOutputFolder;
																tmpFile.Frames = dtData;
																tmpFile.CSVStorageFileType = CSVStorageFileTypeEnum.Raw;
																LocalStorageCSV.Instance.SendToCSV(tmpFile);
															}
															// The NexusException thrown here is caught just
															// below, so a missing queue gets the same
															// reopen-and-requeue handling as a send failure.
															if (this._uploadQueue == null)
                                                                throw new NexusException("RemoteWriterRaw: Upload Queue was not created, Unable to store logging data");    
															
															this._uploadQueue.Send(mailMessage);
														}
														catch (MessageQueueException error)
														{
															Diagnostic.Send(new DiagnosticMsg(MsgType.Critical, "RemoteWriterRaw: Upload Queue failure: " + error.Message, error));
															this.ActivateUploadQueue();
															// The rows go back at the tail of the memory queue,
															// behind entries saved in the meantime. The break
															// defers any retry to the next cycle.
															this.RequeueFrames(dtData);
															break;
														}
														catch (NexusException error)
														{
															Diagnostic.Send(new DiagnosticMsg(MsgType.Critical, "RemoteWriterRaw: (ExecuteThread - NexusException) " + error.Message, error));
															this.ActivateUploadQueue();
															this.RequeueFrames(dtData);
															break;
														}
													}
												}
											}
										}
									}
								}
							}
						}
                        // With this setting on, the posting step is skipped entirely and the loop
                        // starts a new cycle after one second.
                        if (SharedSettings.Instance.ActiveSettingsModel.MailDataSentEnabled) { Thread.Sleep(1000); continue; }
						
						
						// True while a post has started but has not been confirmed, so after the
						// loop it marks a failed or interrupted last attempt.
						bool bSendedAll = false;
						try
						{
							//now read each message and post to the web
							using (MessageEnumerator messageEnumerator = this._uploadQueue.GetMessageEnumerator())
							{
								int i = 0;
								while (messageEnumerator.MoveNext())
								{
									// Mono's System.Messaging hands a received body back positioned at its end.
									Stream body = messageEnumerator.Current.BodyStream;
									body.Position = 0;
									using (BinaryReader br = new BinaryReader(body))
									{
										// A message with the wrong marker is logged but not
										// removed, and enumeration moves on to the next message.
										if (br.ReadUInt16() != 1973) { msgHandler.Send(new DiagnosticMsg(MsgType.Critical, "RemoteWriterRaw: Invalid Upload Queue Packet, frame dropped.")); continue; }
										int len = br.ReadInt32();
										// The encrypted payload is posted as Base64 text along
										// with the furnace GUID.
										string rawData = Convert.ToBase64String(br.ReadBytes(len));
										bSendedAll = true;
										string retStr = _log.AddRawSample(rawData, this.FurnaceIdGUID);
										if(SaveRawFiles)
										{
											// The file goes to the current working directory,
											// named with the GUID and a local timestamp to the
											// millisecond.
											File.WriteAllText("RData_" + this.FurnaceIdGUID.ToString() + "_" + DateTime.Now.ToString("yyyyMMddHHmmssfff") + ".raw", rawData);
										}
										// Any reply other than "Saved OK" stops this round and
										// leaves the message queued for the next one.
										if (retStr != "Saved OK")
										{
											break;
										}
										else
										{
											bSendedAll = false;
											// RemoveCurrent deletes the confirmed message. Reset
											// then restarts enumeration, so the next MoveNext
											// reads the oldest remaining message.
											messageEnumerator.RemoveCurrent();
											messageEnumerator.Reset();
											
											// Only confirmed posts count toward the limit. With 24
											// as the limit, the 24th success ends the round.
											if (++i >= PacketsPerTransmission) { break; }
										}
									}
								}
							}
						}
						catch (MessageQueueException error)
						{
							Diagnostic.Send(new DiagnosticMsg(MsgType.Critical, "RemoteWriterRaw: Upload Queue reading failure: " + error.Message, error));
							this.ActivateUploadQueue();
						}
						catch (NexusException error)
						{
							Diagnostic.Send(new DiagnosticMsg(MsgType.Critical, "RemoteWriterRaw: Uploading: " + error.Message, error));
						}
						finally
						{							
							// Peeks for at least one remaining message without removing anything.
							bool thereAreMessages = false;
							using (MessageEnumerator messageEnumerator = this._uploadQueue.GetMessageEnumerator())
							{
								while (messageEnumerator.MoveNext())
								{
									thereAreMessages = true;
									break;
								}
							}
							// Errors are flagged only when messages remain and the last post
							// failed. For example, if 3 of 5 succeed and the 4th is refused, the
							// next round allows 48 posts. Emptying the queue clears the flag.
							if (thereAreMessages && bSendedAll) { this.TransmissionErrors = true ; }
							else { this.TransmissionErrors = false ; }
						}
                    }
                    catch (ThreadInterruptedException) { throw; }
                    catch (MessageQueueException error) { msgHandler.Send(new DiagnosticMsg(MsgType.Critical, "RemoteWriterRaw: Message Queue: " + error.Message, error)); }
                    catch (NexusException error) { msgHandler.Send(new DiagnosticMsg(MsgType.Critical, "RemoteWriterRaw: (NexusException) " + error.Message, error)); }
                    catch (SqlException error)
                    {
                        if (error.InnerException is ThreadInterruptedException) { bContinue = false; }
                        else { msgHandler.Send(new DiagnosticMsg(MsgType.Critical, "RemoteWriterRaw: SqlException: " + error.Message, error)); }
                    }
                    catch (System.Web.Services.Protocols.SoapException error)
                    {
                        if (error.InnerException is ThreadInterruptedException) { bContinue = false; }
                        else { msgHandler.Send(new DiagnosticMsg(MsgType.Critical, "RemoteWriterRaw: SoapException: " + error.Message, error)); }
                    }
                    catch (WebException error)
                    {
                        if (error.InnerException is ThreadInterruptedException) { bContinue = false; }
                        else { msgHandler.Send(new DiagnosticMsg(MsgType.Critical, "RemoteWriterRaw: WebException: " + error.Status.ToString() + " " + error.Message, error)); }
                    }
                    catch (OverflowException error) { msgHandler.Send(new DiagnosticMsg(MsgType.Warning, "RemoteWriterRaw: Overflow: " + error.Message, error)); }
                    catch (InvalidOperationException error) { msgHandler.Send(new DiagnosticMsg(MsgType.Warning, "RemoteWriterRaw: Invalid Operation: " + error.Message, error)); }
                    catch (Exception error) { msgHandler.Send(new DiagnosticMsg(MsgType.Critical, "RemoteWriterRaw: Internal error (" + error.Message + "). Please contact Technical Support.", error)); }
                }
                catch (ThreadInterruptedException) { bContinue = false; }
                catch (Exception error) { Diagnostic.Send(new DiagnosticMsg(MsgType.Fatal, "UNHANDLED EXCEPTION in RemoteWriterRaw: " + error.Source + "(" + error.Message + ")", error)); }
            }
        }
			
        /// <summary>
        /// Only one worker can exist per instance; a second call throws until Stop clears _thread.
        /// </summary>
        public void Start()
        {
            if (_thread != null)
            {
                throw new Nexus.NexusException("Thread already started.");
            }

            _thread = new Thread(new ThreadStart(this.ExecuteThread));
            _thread.Name = "RemoteWriterRaw";
            _thread.Start();
        }

        public void Stop()
        {
            if (_thread != null)
            {
                Diagnostic.Send(new DiagnosticMsg(MsgType.Informative, "Stopping Remote Writer Raw Engine."));
                // Interrupts again every second until the thread exits, in case one interrupt does
                // not end the loop.
                _thread.Interrupt(); while (!_thread.Join(1000)) _thread.Interrupt();
                Diagnostic.Send(new DiagnosticMsg(MsgType.Informative, "Remote Writer Raw Engine Stopped."));
                _thread = null;
            }
        }

 
        /// <summary>
        /// This function serializes the values of a data frame to an XML string.
        /// </summary>
        /// <param name="frame">The frame to serialize.</param>
        public string ConvertToXML(FrameContainer frame)
        {
            if (frame == null) { throw new ArgumentNullException("frame"); }

            StringBuilder sbXML = new StringBuilder();
            XmlTextWriter xmlData = new XmlTextWriter(new StringWriter(sbXML, CultureInfo.InvariantCulture));

            try
            {
                xmlData.Formatting = Formatting.Indented;
                xmlData.WriteStartDocument();
                xmlData.WriteStartElement("Sample");

                xmlData.WriteStartElement("Frame");
                xmlData.WriteElementString("TimeLogged", frame.Frame.DateTime.ToString("yyyy-MM-dd HH:mm:ss.fffffff", CultureInfo.InvariantCulture));
                if (frame.Frame.ValueArray.Count <= 0) { throw new NexusException("RemoteWriterRaw: Empty frame received"); }

                foreach (TagMetaData metaData in frame.Frame)
                {
					try
					{
						string strParamName = metaData.Name;
						string strType = metaData.OutType;

						// Strips the namespace prefix, so "System.Single" becomes "Single" and the
						// DateTime and Single branches below can match.
						if (strType.StartsWith("System."))
						{
							strType = strType.Remove(0, 7);
						}

						xmlData.WriteStartElement(strParamName);
						xmlData.WriteAttributeString("Type", strType);

						object tmpObj = frame.Frame[metaData.Name];
						if (tmpObj != null)
						{
							if (strType == "DateTime")
							{
								DateTime dtTime = (DateTime)tmpObj;
								xmlData.WriteString(dtTime.ToString("yyyy-MM-dd HH:mm:ss.fff", CultureInfo.InvariantCulture));
							}
							else if (strType == "Single")
							{
								string tmpTxt = Convert.ToString(tmpObj, CultureInfo.InvariantCulture);
								// Removes one opening and one closing brace, so "{1.5}" becomes
								// "1.5" before it is parsed.
								if (tmpTxt.IndexOf('{') != -1)
								{
									tmpTxt = tmpTxt.Remove(tmpTxt.IndexOf('{'), 1);
								}
								if (tmpTxt.IndexOf('}') != -1)
								{
									tmpTxt = tmpTxt.Remove(tmpTxt.IndexOf('}'), 1);
								}
								double dTemp = Convert.ToDouble(tmpTxt, CultureInfo.InvariantCulture);
								string format = "G";
								try
								{
									// If the transform fails, the error is logged and the parsed
									// value is written unchanged with the "G" format.
									dTemp = FormatSingle.Transform(dTemp);
								}
								catch (ThreadInterruptedException) { throw; }
								catch(Exception ex)
								{
									Diagnostic.Send(new DiagnosticMsg(MsgType.Critical, "RemoteWriterRaw.ConvertToXML: " + ex.Message, ex));
								}

								xmlData.WriteString(dTemp.ToString(format, CultureInfo.InvariantCulture));
							}
							else
							{
								xmlData.WriteString(Convert.ToString(tmpObj, CultureInfo.InvariantCulture));
							}
						}
						xmlData.WriteEndElement();
					}
					catch (Exception ex)
					{
						Diagnostic.Send(new DiagnosticMsg(MsgType.Critical, "RemoteWriterRaw.ConvertToXML: " + ex.Message, ex));
					}
                }

                xmlData.WriteEndElement();

                xmlData.WriteEndElement();
                xmlData.WriteEndDocument();

                // The text is taken from the builder before the finally block closes the writer.
                return sbXML.ToString();
            }
            finally
            {
                xmlData.Close();
            }
        }

        /// Minor utility function to put frames back into the memory queue
        private void RequeueFrames(DataTable dtData)
        {
            // Column 0 is the "s" column filled in ExecuteThread, so each row turns back into the
            // bytes Save originally enqueued.
            foreach (DataRow row in dtData.Rows)
            {
                this._memoryRawQueue.Enqueue(System.Text.Encoding.UTF8.GetBytes((string)row[0]));
            }
        }

        /// Minor utility function to return a CRC32 of the input string
        private Int64 GetCRC32(String s)
        {
            // The CRC32 value is unsigned 32-bit and returned as Int64, so it ranges from 0 to
            // 4294967295 and never prints a minus sign.
            var crc = new ICSharpCode.SharpZipLib.Checksum.Crc32();
            crc.Update(Encoding.UTF8.GetBytes(s));
            return crc.Value;
        }

        /// Minor utility function to Zip an input string
        private byte[] GZIPString(String s)
        {
            // Compresses the UTF-8 bytes at the Deflater's best level. Finish flushes the final
            // compressed block before the buffer is read, and ToArray returns the whole buffer
            // whatever its position.
            using (MemoryStream memStream = new MemoryStream())
            {
                using (DeflaterOutputStream compresser = new DeflaterOutputStream(memStream, new ICSharpCode.SharpZipLib.Zip.Compression.Deflater(ICSharpCode.SharpZipLib.Zip.Compression.Deflater.BEST_COMPRESSION)))
                {
                    byte[] fileData = Encoding.UTF8.GetBytes(s);
                    compresser.Write(fileData, 0, fileData.Length);
                    compresser.Finish();
                    memStream.Seek(0, SeekOrigin.Begin);
                    return memStream.ToArray();
                }
            }
        }
        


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
        /// Key and IV build a new array from a fixed ASCII string on every read. ExecuteThread
        /// passes them together to StringTripleDES for each packet.
        /// </summary>
        private byte[] Key
        {
            get
            {
                return Encoding.ASCII.GetBytes("KEY_PLACEHOLDER_24_BYTES");
            }
        }

        private byte[] IV
        {
            get
            {
                return Encoding.ASCII.GetBytes("IV_PLACE");
            }
        }

		#region IFrameSaver Members

        /// <summary>
        /// Hashed into each entry's header in Save and sent with every posted packet.
        /// </summary>
        public System.Guid FurnaceIdGUID
        {
            set { _FurnaceIdGUID = value; }
            get { return _FurnaceIdGUID; }
        }
        public String UserName
        {
            set { _userName = value; }
            get { return _userName; }
        }
        public String Password
        {
            set { _password = value; }
            get { return _password; }
        }
        public String Domain
        {
            set { _domain = value; }
            get { return _domain; }
        }

        /// <summary>
        /// This function sends all packages of the sender queue manually.
        /// </summary>
        public void SendPendingPackagesManually(bool removeIfError)
		{
			try 
            {
                // Failure budget for removeIfError mode. With 10 refusals in a row, the first nine
                // packets are removed and the tenth stops the walk before it is removed.
                int iErrors = 10;
                using(MessageEnumerator messageEnumerator = this._uploadQueue.GetMessageEnumerator())
				{
					while (messageEnumerator.MoveNext())
					{
						using (BinaryReader br = new BinaryReader(messageEnumerator.Current.BodyStream))
						{
							if (br.ReadUInt16() != 1973) 
                            {
                                Diagnostic.Send(new DiagnosticMsg(MsgType.Critical, "RemoteWriterRaw: Invalid Upload Queue Packet, frame dropped."));
                                continue; 
                            }
							int len = br.ReadInt32();
							string rawData = Convert.ToBase64String(br.ReadBytes(len));
							string retStr = _log.AddRawSample(rawData, this.FurnaceIdGUID);

							if (retStr != "Saved OK")
							{
                                if (removeIfError)
                                {
                                    Diagnostic.Send(new DiagnosticMsg("Remote Writer Raw - Invalid Frame Removed"));
                                    iErrors--;
                                    if (iErrors <= 0) { break; }
                                }
                                else
                                {
                                    Diagnostic.Send(new DiagnosticMsg("Remote Writer Raw - Unable to send package: " + retStr));
                                    break;
                                }
							}
                            messageEnumerator.RemoveCurrent();
							// Restarts enumeration from the head after each removal, as in
							// ExecuteThread.
							messageEnumerator.Reset();
						}
					}
				}
			}
			catch(Exception e) { Diagnostic.Send(new DiagnosticMsg(MsgType.Warning, "Remote Writer Raw - Manual Package Send Exception: " + e.Message, e)); }
		}
        #endregion

        #region IDisposable
        /// <summary>
        /// Implementation of <see cref="IDisposable"/>.
        /// </summary>
        public void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
        }

        /// <summary>
        /// Do real implementation of <see cref="Dispose"/> in this method.
        /// </summary>
        /// <param name="disposing">True if called from <see cref="Dispose()"/>; false
        /// if called from the destructor.</param>
        protected virtual void Dispose(bool disposing)
        {
            // Releases the queue, the proxy and the event whether or not disposing is true. It
            // does not stop the worker thread, so Stop is called first if the thread is running.
            if (_uploadQueue != null)
            {
                _uploadQueue.Dispose();
                _uploadQueue = null;
            }
            if (_log != null)
            {
                _log.Dispose();
                _log = null;
            }
            if (_event != null)
            {
                _event.Close();
                _event = null;
            }
        }
        #endregion
    }
}

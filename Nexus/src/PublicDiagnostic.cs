/*
 * Collects diagnostic messages from anywhere in the process into a shared hashtable that merges
 * repeats of the same text, and periodically relays them as one table. Send counts repeats of the
 * same message text and writes each first occurrence to the service event log. A background thread
 * started by Start waits on a timer and calls Flush. Flush moves pending entries into the table,
 * serializes it, and either queues it to the mail relay or encrypts it and pushes it to the relay
 * server given to SetModel. The table is cleared only after delivery succeeds or is deliberately
 * dropped, so unsent rows carry over to the next flush.
 */
using System;
using System.Diagnostics;
using System.Collections;
using System.Net;
using System.ServiceProcess;
using System.Text;
using System.Threading;
using System.Web.Services.Protocols;
using MessageCore;
using SecurityCore;
using Utility;

namespace Nexus
{
	/// <summary>
	/// Diagnostic is the main class for acquiring diagnostics from remote client's
	/// </summary>
	public sealed class PublicDiagnostic : IDisposable
	{
		#region ================ Singleton ================

		static public PublicDiagnostic Instance { get; } = new PublicDiagnostic();

		#endregion

		#region ================ Fields ================

		private Thread _thread;

		private RelayModel _relayModel;
		private bool       _bInitRelay;

		private readonly AESManager  _aesManager  = new AESManager();
		private          MessageRelay.Message _message = new MessageRelay.Message();
		private readonly object      _sync         = new object();
		private          WaitableTimerHandle _timer = new WaitableTimerHandle();

		/// <summary>
		/// Pending messages keyed by message text, each value a boxed DiagnosticPair; its SyncRoot
		/// guards both this set and its transfer into _table.
		/// </summary>
		private readonly Hashtable _hash  = new Hashtable();
		/// <summary>
		/// Rows awaiting delivery; they survive failed flushes and are cleared only after a send
		/// succeeds or is dropped.
		/// </summary>
		private readonly Table     _table = new Table();

		#endregion

		#region ================ Constructor ================

		private PublicDiagnostic()
		{
			// Create the active diagnostic Table
			_table.Class = "Diagnostic";
			_table.Type  = "Error";
			_table.Name  = "Message";

			ColumnSet columnSet = new ColumnSet();
			columnSet.Add(new Column("TimeStamp", typeof(DateTime)));
			columnSet.Add(new Column("TimeOffset", typeof(sbyte)));
			columnSet.Add(new Column("Message", typeof(string)));
			columnSet.Add(new Column("Exception", typeof(string)));
			columnSet.Add(new Column("StackTrace", typeof(string)));
			columnSet.Add(new Column("Level", typeof(string)));
			columnSet.Add(new Column("Count", typeof(int)));

			_table.Columns = columnSet;
		}

		#endregion

		#region ================ Public methods ================

		public void SetModel(RelayModel model)
		{
			lock(_sync)
			{
				_relayModel = model;
				// Until this flag is set, Flush leaves the proxy and URL of _message unchanged.
				_bInitRelay = true;
			}
		}

		public static void Send(DiagnosticMsg msg)
		{
			if (msg == null) throw new ArgumentNullException("msg");

			try
			{
				lock(Instance._hash.SyncRoot)
				{
					// First, check if we already have this message
                    if (Instance._hash.Contains(msg.Message))
					{
						// DiagnosticPair is a struct, so the cast yields a copy; the raised count
						// must be written back or it is lost.
						DiagnosticPair pair = (DiagnosticPair) Instance._hash[msg.Message];
						pair.Count++;
						Instance._hash[msg.Message] = pair;
					}
					else
					{
                        // Caps the pending set at 1000 distinct texts; past that, new texts are
                        // still logged but not relayed until the set is next cleared.
                        if (Instance._hash.Count < 1000)
						{
                            Instance._hash.Add(msg.Message, new DiagnosticPair(msg));
						}	
						// Only the first occurrence of a text reaches the event log; later repeats
						// just raise its count.
						WriteEntryLog(msg);
					}
				}
			}
			catch(ThreadInterruptedException)
			{
				// Interrupts are passed on so the relay thread can stop; any other failure inside
				// the try is swallowed so reporting does not throw to the caller.
				throw;
			}
			catch
			{}
		}

		private static void WriteEntryLog(DiagnosticMsg msg)
		{
			EventLogEntryType eventType;

			// Map the message type to an event log entry type
			switch (msg.Type)
			{
				case MsgType.Fatal:
				case MsgType.Critical:
					eventType = EventLogEntryType.Error;
					break;
				case MsgType.Informative:
					eventType = EventLogEntryType.Information;
					break;
				case MsgType.Warning:
					eventType = EventLogEntryType.Warning;
					break;
				default:
					eventType = EventLogEntryType.Information;
					break;
			}

			StringBuilder sb = new StringBuilder();
			sb.AppendFormat("{0}", msg.Message);

			if (!StringHelper.IsNullOrEmpty(msg.MessageException))
				sb.AppendFormat("\n{0}", msg.MessageException);

			// The text is cut by StringHelper.Split with a size of 16384, and each piece is
			// written as its own event entry.
			string[] chunks = System.Linq.Enumerable.ToArray(StringHelper.Split(sb.ToString(), 16384));

			foreach (string chunk in chunks)
				ServiceEventLogger.WriteEntry(chunk, eventType);
		}

		public void Flush()
		{
			RelayModel relayModel;

			lock (_sync)
			{
				relayModel = _relayModel;
			}

			if (_bInitRelay)
			{
				_message.Proxy = relayModel.Proxy;
				_message.Url   = relayModel.Server;
			}

			// Uses the same SyncRoot as Send, so no message is added while the set is copied and
			// cleared.
			lock (Instance._hash.SyncRoot)
			{
				// With nothing pending, rows left from an earlier failed send are not retried in
				// this call.
				if (Instance._hash.Count <= 0)
					return;

				// Once the table holds more than 5000 rows, pending entries are discarded instead
				// of appended, though the set is still cleared below.
				if (_table.Count <= 5000)
				{

					// Transfer all the Diagnostic messages to the Table
					foreach (DictionaryEntry entry in Instance._hash)
					{
						DiagnosticPair pair = (DiagnosticPair) entry.Value;

						DataLine dataLine = new DataLine
						{
							Columns = _table.Columns,
							["TimeStamp"] = pair.Message.DateTime,
							["TimeOffset"] = pair.Message.Offset,
							["Message"] = pair.Message.Message,
							["Exception"] = pair.Message.MessageException,
							["StackTrace"] = pair.Message.StackTrace,
							["Level"] = Enum.GetName(typeof(MsgType), pair.Message.Type),
							["Count"] = pair.Count
						};

						_table.Add(dataLine);
					}
				}

				// Clear out the Hash table.
				Instance._hash.Clear();
			}

			FrameSet setRelay = new FrameSet();

			// Add the Diagnostic Table to the set
			setRelay.Add(_table);

			// Serialize the message
			byte[] buffer = MessageHandler.Serialize(setRelay);

			// Send the Message to the Server
			if (SharedSettings.Instance.ActiveSettingsModel.MailDataSentEnabled)
			{
				// In mail mode the table is cleared only when queuing succeeds; otherwise its rows
				// are sent again next time.
				if (RelayMailServer.Instance.SendMessageToRelayDiagnosticsQueue(buffer, "Diagnostic"))
					_table.Clear();
			}
			else
			{
				// In alert state the pending rows are dropped without being sent.
				if (SharedSettings.Instance.ActiveSettingsModel.SystemIsAlert)
				{
					_table.Clear();
					return;
				}

				_aesManager.AESKeyPair = KeyVault.AESKeyPair;
				// Without a valid key the table is kept unsent; DiagnosticThread sets IsValid to
				// false after relay errors.
				if (KeyVault.IsValid)
				{
					byte[] encryptedMessage = _aesManager.Encrypt(buffer);

					// Only Success clears the table; each failure code becomes a
					// RelayErrorException that DiagnosticThread handles.
					switch ((ErrorReason)_message.PushMessage(relayModel.Id, encryptedMessage))
					{
						case ErrorReason.Success:
							_table.Clear();
							return;
						case ErrorReason.ClientError:
							throw new RelayErrorException("Client ID or AES key not found or invalid, the server refused the credentials.");
						case ErrorReason.ServerError:
							throw new RelayErrorException("Internal Server error in delivering message.");
						default:
							throw new RelayErrorException("Unknown server error in delivering message.");
					}
				}
			}
		}

		#endregion

		#region ================ Private methods ================

		private void DiagnosticThread()
		{
			// The loop ends only on an interrupt, either thrown directly or wrapped as an inner
			// exception.
			bool flag = true;

			while (flag)
			{
				try
				{
					try
					{
						_timer.WaitOne();

						Flush();
					}
					catch (RelayErrorException ex)
					{
						Diagnostic.Send(new DiagnosticMsg(MsgType.Warning, "Diagnostic: RelayErrorException: " + ex.Message, ex));
						// Marking the key invalid makes later flushes skip the encrypted push
						// until IsValid is true again.
						KeyVault.IsValid = false;
					}
					catch (WebException ex)
					{
						if (ex.InnerException is ThreadInterruptedException)
							flag = false;
						else
						{
							Diagnostic.Send(new DiagnosticMsg(MsgType.Warning, "Diagnostic: WebException: " + ex.Status + " " + ex.Message, ex));
							KeyVault.IsValid = false;
						}
					}
					catch (SoapException ex)
					{
						if (ex.InnerException is ThreadInterruptedException)
							flag = false;
						else
						{
							Diagnostic.Send(new DiagnosticMsg(MsgType.Warning, "Diagnostic: SoapException: " + ex.Message, ex));
							KeyVault.IsValid = false;
						}
					}
					catch (MessageCoreException ex)
					{
						// A message library failure discards all pending messages and rows, and is
						// logged straight to the event log rather than through Send.
						lock (_hash.SyncRoot)
						{
							try
							{
								_hash.Clear();
								_table.Clear();
							}
							catch(ThreadInterruptedException)
							{
								throw;
							}
							catch
							{}
						}
						WriteEntryLog(new DiagnosticMsg(MsgType.Critical, "Diagnostic: Internal error in message core library.", ex));
					}
				}
				catch(ThreadInterruptedException)
				{
					flag = false;
				}
				catch(Exception ex)
				{
					if (ex.InnerException is ThreadInterruptedException)
						flag = false;
					else
					{
						WriteEntryLog(new DiagnosticMsg(MsgType.Fatal, "Diagnostic: UNHANDLED EXCEPTION.", ex));
					}
				}
			}
		}

		public void Start()
		{
			// A finished thread cannot be restarted, so it is replaced; a running one is an error.
			if (_thread == null)
				_thread = new Thread(DiagnosticThread);
			else if (_thread.IsAlive)
				throw new NexusException("Thread already started.");
			else
				_thread = new Thread(DiagnosticThread);

			_thread.Name = "Diagnostics Relay";

			// Enable the timer.
			const int TIMMER_BASE = 1000 * 60;
			// 5 × 60 000 = 300000 ms, five minutes.
			_timer.StartTimmer(5 * TIMMER_BASE);
			_thread.Start();
		}

		public void Stop()
		{
			// The null check lets Stop run after Dispose has released the timer.
			_timer?.CancelTimer();

			if (_thread != null)
			{
				Diagnostic.Send(new DiagnosticMsg(MsgType.Informative, "Stopping Diagnostics Engine.", null));

				// Interrupt our thread.
				_thread.Interrupt();

				// Thread.Interrupt takes effect only when the thread blocks, so it is repeated
				// every 10 seconds until the thread exits.
				while (!_thread.Join(10000))
				{
					_thread.Interrupt();
				}

				Diagnostic.Send(new DiagnosticMsg(MsgType.Informative, "Diagnostics Engine Stopped.", null));

				_thread = null;
			}
		}
		#endregion
		
		#region IDisposable Members

		public void Dispose()
		{
			Dispose(true);
			GC.SuppressFinalize(this);
		}

		/// <summary>
		/// Fields are nulled after release so a second call does nothing.
		/// </summary>
		void Dispose(bool disposing)
		{
			if (disposing)
			{
				if (_timer != null)
				{
					_timer.Close();
					_timer = null;
				}

				if (_message != null)
				{
					_message.Dispose();
					_message = null;
				}
			}
		}

		#endregion

		/// <summary>
		/// Per distinct text: the first message seen and how many times that text was sent,
		/// starting at 1.
		/// </summary>
		private struct DiagnosticPair
		{
			public DiagnosticPair(DiagnosticMsg message)
			{
				Message = message;
				Count   = 1;
			}

			public DiagnosticMsg Message { get; }
			public int           Count   { get; set; }
		}
	}
}

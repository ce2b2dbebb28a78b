using System;
using System.Collections;
using System.Diagnostics;
using System.Globalization;
using System.IO;
using System.Net.Sockets;
using System.Threading;
using System.Timers;

namespace Nexus
{
	/// <summary>
	/// Scheduler for ADAM Modbus TCP based I/O modules with local internal ModBus Server.
	/// </summary>
	public class InternalModbusScheduler : IDisposable
	{
		readonly ArrayList _dataTypes;
		AutoResetEvent _event;
		EventHandler _handler;
		double _period = 1000.0;
		ModBusReader _reader;
		Thread _thread;
		System.Timers.Timer _timer;
		DateTime _readStartDate = DateTime.UtcNow; // Add as read start
		
		/// <summary>
		/// Initializes a new instance of the <see cref="InternalModbusScheduler"/> class.
		/// </summary>
		public InternalModbusScheduler()
		{
			_event = new AutoResetEvent(false);
			_dataTypes = new ArrayList();
		}
				
		/// <summary>
		/// Occurs when new data has been received.
		/// </summary>
		private event EventHandler _readerEvent;
		
		/// <summary>
		/// Gets or sets the poll period in milli seconds.
		/// </summary>
		public double Period
		{
			get
			{
				return _period;
			}
			set
			{
				_period = value;
			}
		}

		/// <summary>
		/// Initializes the scheduler with reader and a event handler. 
		/// </summary>
		/// <param name="reader">The <see cref="ModBusReader"/> implementation. </param>
		/// <param name="handler">The handler.</param>
		/// <param name="dataTypes">The <see cref="TagMetaData"/> ExtendedList object, which describes layout of data. </param>
		/// <exception cref="ArgumentNullException">dataTypes parameter is null.</exception>
		public void Initialize(ModBusReader reader, EventHandler handler, IEnumerable dataTypes)
		{
			if (dataTypes == null)
				throw new ArgumentNullException("dataTypes");
			foreach (TagMetaData tag in dataTypes)
			{
				_dataTypes.Add(tag.Clone());
			}
			_reader = reader;
			_handler = handler;
		}
		
		/// <summary>
		/// Starts the scheduler engine.
		/// </summary>
		/// <exception cref="NexusException">Scheduler has already been started succesfully.</exception>
		public void Start()
		{
			if (_thread != null)
			{
				throw new NexusException("Thread already started.");
			}
			
			// Start the scheduler thread.
			_thread = new Thread(ReaderThread) {Name = "InternalModbusScheduler"};

			// Create Timer to step read acquisitions at given reading period.
			_timer = new System.Timers.Timer();
			_timer.Elapsed += new ElapsedEventHandler(OnTimerEvent);
			_timer.Interval = _period;
			_timer.AutoReset = true;
			_timer.Enabled = true;
			
			// The handler is wrapped in a private event so that Stop can detach it; Start and Stop
			// must be called in pairs or the handler is invoked more than once per frame.
			_readerEvent +=  _handler.Invoke;
			
			// The thread is started after the timer, so the first read happens only when the first
			// period has elapsed, not immediately.
			_thread.Start();
		}
				
		/// <summary>
		/// Stops the scheduler engine.
		/// </summary>
		public void Stop()
		{
			if (_timer != null)
			{
				// Halt polling.
				_timer.Enabled = false;
				_timer = null;
				
				// Make sure no one is waiting on the event mutex.
				_event.Reset();
			}
			
			// Halt engine.
			if (_thread != null)
			{
				Diagnostic.Send(new DiagnosticMsg(MsgType.Informative, "Stopping InternalModbusScheduler Engine."));
				// Interrupt wakes the reader thread out of WaitOne; the loop exits only through
				// ThreadInterruptedException.
				_thread.Interrupt();
				
				// Keep trying to join the thread.
				while(_thread.Join(1000) == false)
				{
					// Cancel the thread.
					_thread.Interrupt();
				}

				Diagnostic.Send(new DiagnosticMsg(MsgType.Informative, "Scheduler InternalModbusScheduler Stopped."));
				_thread = null;
			}
			_readerEvent -= _handler.Invoke;
		}

		// Timer callback.
		void OnTimerEvent(object source, ElapsedEventArgs e)
		{
			// AutoResetEvent lets one waiting read through per tick; ticks that arrive while a
			// read is still running collapse into a single pending signal.
			_event.Set();
		}

		void ReaderThread()
		{
			// Works on the clones taken in Initialize, so later edits to the caller's tag list do
			// not change the layout of the frames.
			ModbusReadAdapter transform = new ModbusReadAdapter(_dataTypes);
			
			// The same Frame and value array are reused for every read, so handlers must copy
			// values they keep beyond the event call.
			Frame frame = new Frame();
			ArrayList valueArray = new ArrayList(_dataTypes.Count);
			
			// Initialize value array.
			for (int i = 0; i < _dataTypes.Count; i++)
				valueArray.Add(null);
			
			frame.ValueArray = valueArray;

			// Create buffer.
			byte[] buffer = new byte[_reader.Length];

			// Keep polling until the service stops this thread.
			bool keepRunning = true;

			// Used to send delayed messages.
			MsgHandler msgHandler = new MsgHandler();

			while (keepRunning)
			{
				try
				{
					try
					{
						// Set the read start timestamp.
						_readStartDate = DateTime.UtcNow;
						
						// Send delayed messages.
						msgHandler.SendMessages();

						// Is it time to poll ?
						_event.WaitOne();

						// Reconnect if needed.
						if (_reader.Connected == false)
							_reader.Connect();

						// Read the buffer.
						_reader.Read(buffer);


						// Process buffer.
						frame.DateTime = DateTime.UtcNow;

						// Send frame event.
						FrameEventArgs e = new FrameEventArgs(FrameState.Active);
						// Values are written into the reused array just before the event is
						// raised; the timestamp is taken after the read completes.
						transform.Transform(buffer, frame.ValueArray);
						_readerEvent(frame, e);
					}
					catch (SocketException ex)
					{
						msgHandler.Send(
							new DiagnosticMsg(MsgType.Critical,
								String.Format(CultureInfo.InvariantCulture,
									"The connection with internal modbus server is broken due to a socket exception ({0},{1}) {2})",
									ex.ErrorCode, ex.NativeErrorCode,
									ex.Message)));
						_reader.Disconnect();
					}
					catch (ModBusException ex)
					{
						msgHandler.Send(
							new DiagnosticMsg(MsgType.Fatal,
								String.Format(CultureInfo.InvariantCulture,
									"ModBus protocol error ({0}) {1}",
									ex.Error, ex.Message), ex));
						_reader.Disconnect();
					}
					catch (IOException ex)
					{
						msgHandler.Send(new DiagnosticMsg(MsgType.Critical, "The connection with internal modbus server is broken due to a IO Exception " + ex.Message, ex));
						_reader.Disconnect();
					}
					catch (ThreadInterruptedException)
					{
						// Disconnect failures are ignored here so that the interrupt is always
						// rethrown to the outer catch, which ends the loop.
						try
						{
							_reader.Disconnect();
						}
						catch
						{
						}
						throw;
					}
					catch (Exception ex)
					{
						// Any other error drops the connection, so the next tick reconnects before
						// reading.
						msgHandler.Send(new DiagnosticMsg(MsgType.Critical, "Internal Modbus Scheduler: Internal error (" + ex.Message + "). Please contact Technical Support.", ex));
						_reader.Disconnect();
					}
				}
				catch (ThreadInterruptedException)
				{
					// Exit
					keepRunning = false;
				}
				catch (Exception ex)
				{
					// Logged directly and the loop continues, so an unexpected error never ends
					// polling; only an interrupt does.
					Diagnostic.Send(new DiagnosticMsg(MsgType.Fatal, "UNHANDLED EXCEPTION in InternalModbusScheduler.ReaderThread: " + ex.Source + "(" + ex.Message + ")", ex));
				}
			}
		}

		/// <summary>
		/// Releases all resources used by this <see cref="InternalModbusScheduler"/>.
		/// </summary>
		public void Dispose()
		{
			Dispose(true);
		}

		/// <summary>
		/// Releases the resources used by this scheduler.
		/// </summary>
		/// <param name="disposing">true to release both managed and unmanaged resources; false to release only unmanaged resources. </param>
		/// <filterpriority>2</filterpriority>
		protected virtual void Dispose(bool disposing)
		{
			if (disposing)
			{
				if (_timer != null)
				{
					_timer.Dispose();
					_timer = null;
				}
				if (_thread != null)
				{
					Stop();
				}
				if (_event != null)
				{
					_event.Close();
					_event = null;
				}
			}
		}
	}
}

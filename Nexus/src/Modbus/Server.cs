namespace Nexus.Modbus
{
	using System;
	using System.Collections.Generic;
	using System.Net;
	using System.Net.Sockets;
	using System.Threading;
	using global::Modbus.Data;
	using global::Modbus.Device;

	[Serializable]
	public class Server : MarshalByRefObject, IDisposable
	{
		/// <summary>
		/// The slave answers as unit 1.
		/// </summary>
		private const byte UnitId = 1;
		private int _modbusPort;
		private ModbusSlave _modbusSlave;
		private TcpListener _tcpListener;
		/// <summary>
		/// Run replaces the store on the server thread, and volatile makes the new reference
		/// visible to threads calling Read and WriteRegisters.
		/// </summary>
		private volatile DataStore _data;
		private bool _isRunning;
		private ManualResetEvent _resetEvent;
		private Thread _thread;

		private bool _disposedValue = false; // To detect redundant calls
		/// <summary>
		/// Function codes outside this list are rewritten to 8 before the slave handles them.
		/// </summary>
		private readonly List<byte> _expectedOperations = new List<byte>
		{
				1, 2, 3, 4, 5, 6, 8, 15, 16, 23
		};

		[CLSCompliant(false)]
		public DataStore Data
		{
			get { return _data; }
			protected set { _data = value; }
		}

		public bool IsRunning => _isRunning;

		public int ModbusPort
		{
			get { return _modbusPort; }
			set { _modbusPort = value; }
		}

		/// <summary>
		/// Read the Modbus Holding Registers and return result as a list of
		/// Unsigned shorts.
		/// </summary>
		/// <param name="registerAddress">The address of the first holding register to read.</param>
		/// <param name="registerQuantity">The number of Holding Registers to read</param>
		/// <returns>List of unsigned shorts</returns>
		[CLSCompliant(false)]
		public List<ushort> ReadRegisters(ushort registerAddress, ushort registerQuantity)
		{
			var result = new List<ushort>();
			// Reading starts one above registerAddress, so address A with quantity 2 returns
			// registers A+1 and A+2: the store keeps protocol address A at element A+1, and
			// WriteRegisters writes there too.
			lock (_data.SyncRoot)
			{
				// The loop counter is a ushort compared with <=, so a quantity of 65535 wraps to 0
				// and never ends.
				for (ushort i = 1; i <= registerQuantity; i++)
				{
					result.Add(_data.HoldingRegisters[i + registerAddress]);
				}
			}

			return result;
		}

		/// <summary>
		/// Start the Modbus server logic (on a separate thread)
		/// </summary>
		public void Start()
		{
			_resetEvent = new ManualResetEvent(false);
			_thread = new Thread(Run)
			{
				Name = "Jalbevio.Modbus.Server",
			};
			_thread.Start();
		}

		/// <summary>
		/// Stop the Modbus Server logic
		/// </summary>
		public void Stop()
		{
			// Setting the event lets Run return, and StopSlave closes the sockets so Listen
			// unblocks; the loop below then waits for the thread to finish.
			_isRunning = false;
			_resetEvent.Set();

			StopSlave();

			while (_thread.IsAlive)
			{
				Thread.Sleep(500);
			}

			_isRunning = false;
		}

		/// <summary>
		/// Write data to Modbus Holding Registers
		/// </summary>
		/// <param name="registerAddress">The address of the first holding register to write</param>
		/// <param name="dataToWrite">A list of unsigned shorts to write as two byte values in the holding registers</param>
		[CLSCompliant(false)]
		public void WriteRegisters(ushort registerAddress, ushort[] dataToWrite)
		{
			lock (_data.SyncRoot)
			{
				for (int i = 0; i < dataToWrite.Length; i++)
				{
					// Element A+1 is protocol address A, where Modbus clients read it.
					_data.HoldingRegisters[registerAddress + 1 + i] = dataToWrite[i];
				}
			}
		}

		protected void Run()
		{
			try
			{
				_data = DataStoreFactory.CreateDefaultDataStore();
				InitializeData();

				_isRunning = true;
				StartSlave();

				// The thread parks here until Stop sets the event.
				_resetEvent.WaitOne();
			}
			catch (ThreadAbortException)
			{
				Diagnostic.Send(new DiagnosticMsg("A ThreadAbortException has occurred in Nexus.Modbus.Server"));
			}
		}

		private void InitializeData()
		{
			lock (_data.SyncRoot)
			{
				// Index 0 is skipped; the default store's register collection begins at 1.
				for (int i = 1; i < _data.HoldingRegisters.Count; i++)
				{
					_data.HoldingRegisters[i] = 0;
				}
			}
		}

		private void ModbusSlave_ModbusSlaveRequestReceived(object sender, ModbusSlaveRequestEventArgs e)
		{
			/*****************
			 * Filter incoming requests by operation type...
			 * If not in our testable list, then set NET function to 0x08,
			 * which states that the function is unsupported.
			 *****************/
			if (!_expectedOperations.Contains(e.Message.FunctionCode))
			{
				e.Message.FunctionCode = 8;
			}
		}

		private void StartSlave()
		{
			if (_modbusSlave != null)
			{
				_modbusSlave.ModbusSlaveRequestReceived -= ModbusSlave_ModbusSlaveRequestReceived;
			}

			_tcpListener?.Stop();

			// Binding is retried every 500 ms, for example while the port is still held, until it
			// succeeds or _isRunning turns false.
			while (_isRunning)
			{
				try
				{
					_tcpListener = new TcpListener(IPAddress.Any, ModbusPort);
					_tcpListener.Start();

					_modbusSlave = ModbusTcpSlave.CreateTcp(UnitId, _tcpListener);
					_modbusSlave.ModbusSlaveRequestReceived += ModbusSlave_ModbusSlaveRequestReceived;
					_modbusSlave.DataStore = Data;
					// Listen may return at once, which is why Run blocks on the reset event
					// afterwards.
					_modbusSlave.Listen();

					break;
				}
				catch (Exception ex)
				{
					Diagnostic.Send(new DiagnosticMsg("Starting ModbusSlave Exception. " + ex.Message + " - Stack Trace: " + ex.StackTrace));
					StopSlave(); // Attempt to stop just in case the slave isn't null and shutdown procedures are defined

					Thread.Sleep(500);
				}
			}
		}

		private void StopSlave()
		{
			if (_modbusSlave != null)
			{
				// The following is needed by the ModBus4 library.  Nothing is disposing masters correctly and won't allow the thread to sleep.
				foreach (var master in ((ModbusTcpSlave)_modbusSlave).Masters)
				{
					try
					{
						master.Client.Close();
						master.Close();
					}
					catch
					{ }
				}

				_modbusSlave.Dispose();
				_modbusSlave = null;
			}

			_tcpListener?.Stop();
			_tcpListener = null;
		}

		public void Dispose()
		{
			Dispose(disposing: true);
		}

		// This code added to correctly implement the disposable pattern.
		protected virtual void Dispose(bool disposing)
		{
			if (!_disposedValue)
			{
				if (disposing)
				{
					if (_thread != null && _thread.IsAlive)
					{
						Stop();
					}

					_modbusSlave?.Dispose();
					_resetEvent?.Dispose();
				}

				_disposedValue = true;
			}
		}
	}
}

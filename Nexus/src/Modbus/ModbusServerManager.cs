namespace Nexus.Modbus
{
	using System;
	using System.Collections.Generic;
	using System.Reflection;
	using System.Security.Policy;

	/// <summary>
	/// Manages loading of the NModbus4 assembly into a unique AppDomain and
	/// passing messages to the Nexus.Modbus.Server class.
	/// </summary>
	[Serializable]
	public class ModbusServerManager : IDisposable
	{
		// Dedicated Modbus server handler
		[NonSerialized]
		private static readonly ModbusServerManager _instance = new ModbusServerManager();

		// Nexus.Modbus AppDomain
		[NonSerialized]
		private AppDomain _modbusDomain = null;
		/// <summary>
		/// The server lives in the Modbus AppDomain, and calls through this proxy cross that domain
		/// boundary.
		/// </summary>
		private Server _modbusServer = null;

		// Modbus Port used by the Server
		private int _modbusPort;

		private ModbusServerManager()
		{
		}

		public static ModbusServerManager Instance => _instance;

		public void Dispose()
		{
			// This throws NullReferenceException if Start was never called.
			_modbusServer.Dispose();
		}

		/// <summary>
		/// Read the Modbus Holding Registers and return result as a binary map
		/// </summary>
		/// <param name="registerAddress">The address of the first holding register to read</param>
		/// <param name="registerQuantity">The number of Holding Registers to read</param>
		/// <returns>A list of unsigned short</returns>
		[CLSCompliant(false)]
		public List<ushort> ReadRegisters(ushort registerAddress, ushort registerQuantity)
		{
			return _modbusServer.ReadRegisters(registerAddress, registerQuantity);
		}

		/// <summary>
		/// Start the Modbus Server with the provided port
		/// </summary>
		/// <param name="internalModbusPort">Port the modbus server will use</param>
		/// <returns>True if started properly</returns>
		public bool Start(int internalModbusPort)
		{
			_modbusPort = internalModbusPort;
			InitializeAppDomain();

			return true;
		}

		/// <summary>
		/// Stop the Modbus Server.
		/// </summary>
		/// <returns>True if stopped properly</returns>
		public bool Stop()
		{
			try
			{
				Diagnostic.Send(new DiagnosticMsg(MsgType.Informative, "Stopping Modbus Server"));
				_modbusServer.Stop();

				// Unloading the domain releases the NModbus4 assembly loaded into it; failures
				// here and in Stop are swallowed, and the method still reports true.
				AppDomain.Unload(_modbusDomain);
				_modbusDomain = null;
			}
			catch
			{ }

			return true;
		}

		/// <summary>
		/// Write data to Modbus Holding Registers
		/// </summary>
		/// <param name="registerAddress">The address of the first holding register to write</param>
		/// <param name="buffer">An array of bytes containing data to write to the holding registers</param>
		[CLSCompliant(false)]
		public void WriteRegisters(ushort registerAddress, byte[] buffer)
		{
			if (buffer == null || buffer.Length == 0)
			{
				return;
			}

			// An odd trailing byte becomes the high byte of the last register, with its low byte
			// set to zero; for example {0x12, 0x34, 0x56} gives 0x1234 and 0x5600.
			bool isOddNumberOfBytes = buffer.Length % 2 == 1;

			var ushorts = new List<ushort>();
			for (int i = 0; i < buffer.Length;)
			{
				byte high = buffer[i++];
				byte low;
				if (isOddNumberOfBytes && i == buffer.Length)
				{
					low = 0;
				}
				else
				{
					low = buffer[i++];
				}

				// Bytes are packed big-endian, first byte high, which matches Modbus register byte
				// order.
				ushort data = (ushort)((high << 8) & 0xFF00);
				data |= (ushort)(low & 0x00FF);
				ushorts.Add(data);
			}

			_modbusServer.WriteRegisters(registerAddress, ushorts.ToArray());
		}

		/// <summary>
		/// Create a seperate AppDomain with the NModbus4 Assembly.
		/// </summary>
		private void CreateModbusAppDomain()
		{
			// The domain name carries a new GUID, so a restart after Unload never clashes with an
			// earlier domain name.
			_modbusDomain = AppDomain.CreateDomain(string.Format("ModbusServerDomain{0}", Guid.NewGuid()),
				new Evidence(),
				new AppDomainSetup { ApplicationBase = Environment.CurrentDirectory });

			_modbusDomain.Load("NModbus4");
		}

		private void InitializeAppDomain()
		{
			CreateModbusAppDomain();

			Diagnostic.Send(new DiagnosticMsg(MsgType.Informative, "Starting Modbus Server"));

			// The port must be set on the proxy before Start, because Run reads it on the server
			// thread.
			_modbusServer = (Server)_modbusDomain.CreateInstanceAndUnwrap("Nexus", typeof(Server).FullName);
			_modbusServer.ModbusPort = _modbusPort;
			_modbusServer.Start();
		}
	}
}

/*
 * Exercises ModBusReader against a Modbus TCP slave from the same library, listening on a loopback
 * port the operating system picks. SetUp fills the slave's holding registers with known values.
 * The listener and slave must be running before the reader is given the listener's port, and
 * TearDown disposes the reader, then the slave, then stops the listener. One test reads two blocks
 * into one buffer and checks byte order. The other two check that exception responses surface as
 * ModBusException carrying the protocol's error code.
 */
using System.Net;
using System.Net.Sockets;
using Modbus.Data;
using Modbus.Device;
using NUnit.Framework;

namespace Nexus.Tests
{
    /// <summary>
    /// Reads from the stand-in Modbus slave (stubs/Modbus) on a free loopback port.
    /// </summary>
    [TestFixture]
    public class TestModBusReader
    {
        private TcpListener _listener;
        private ModbusTcpSlave _slave;
        private ModBusReader _reader;

        [SetUp]
        public void SetUp()
        {
            DataStore store = DataStoreFactory.CreateDefaultDataStore();
            // Protocol address A is HoldingRegisters[A + 1].
            store.HoldingRegisters[101] = 0x1234;
            store.HoldingRegisters[102] = 0xABCD;
            for (int i = 0; i < 150; i++)
            {
                // Register 1001+i holds high byte 0x01 and low byte i, so each byte of the second
                // block can be checked against its index.
                store.HoldingRegisters[1001 + i] = (ushort)(0x0100 + i);
            }

            // Port 0 lets the operating system choose a free port, which is read back from
            // LocalEndpoint for the reader.
            _listener = new TcpListener(IPAddress.Loopback, 0);
            _listener.Start();
            _slave = ModbusTcpSlave.CreateTcp(1, _listener);
            _slave.DataStore = store;
            _slave.Listen();

            _reader = new ModBusReader();
            _reader.IPAddress = IPAddress.Loopback;
            _reader.Port = ((IPEndPoint)_listener.LocalEndpoint).Port;
            _reader.Unit = 1;
            _reader.Name = "Test";
        }

        [TearDown]
        public void TearDown()
        {
            _reader.Dispose();
            _slave.Dispose();
            _listener.Stop();
        }

        [Test]
        public void ReadsBlocksInOrderBigEndian()
        {
            // 4 bytes at address 100, then 150 registers at 1000, which takes two requests.
            ModBusBlock[] blocks = new ModBusBlock[2];
            blocks[0].Reference = 100;
            blocks[0].Length = 4;
            blocks[1].Reference = 1000;
            // Length counts bytes: 300 bytes are 150 registers, and the reader's total Length is 4
            // + 300 = 304.
            blocks[1].Length = 300;
            _reader.SetReadBlock(blocks);
            Assert.AreEqual(304, _reader.Length);

            _reader.Connect();
            Assert.IsTrue(_reader.Connected);
            byte[] buffer = new byte[_reader.Length];
            _reader.Read(buffer);

            Assert.AreEqual(new byte[] { 0x12, 0x34, 0xAB, 0xCD }, new[] { buffer[0], buffer[1], buffer[2], buffer[3] });
            for (int i = 0; i < 150; i++)
            {
                // Big-endian order: register 1001+i yields 0x01 and then i, at buffer offsets 4+2i
                // and 5+2i.
                Assert.AreEqual(0x01, buffer[4 + 2 * i]);
                Assert.AreEqual(i, buffer[5 + 2 * i]);
            }
        }

        [Test]
        public void BlockPastTheEndRaisesIllegalDataAddress()
        {
            ModBusBlock[] blocks = new ModBusBlock[1];
            // Two registers starting at 65535 run past the last address, so the slave answers with
            // exception code 2.
            blocks[0].Reference = 65535;
            blocks[0].Length = 4;
            _reader.SetReadBlock(blocks);
            _reader.Connect();

            ModBusException ex = Assert.Throws<ModBusException>(() => _reader.Read(new byte[_reader.Length]));
            Assert.AreEqual(2, ex.Error);
        }

        [Test]
        public void FunctionRewrittenTo8RaisesIllegalFunction()
        {
            // As Nexus.Modbus.Server does for function codes it does not expect.
            _slave.ModbusSlaveRequestReceived += (sender, e) => e.Message.FunctionCode = 8;
            ModBusBlock[] blocks = new ModBusBlock[1];
            blocks[0].Reference = 100;
            blocks[0].Length = 2;
            _reader.SetReadBlock(blocks);
            _reader.Connect();

            ModBusException ex = Assert.Throws<ModBusException>(() => _reader.Read(new byte[_reader.Length]));
            // Code 1 is the exception the slave returns for the function code the handler
            // substituted.
            Assert.AreEqual(1, ex.Error);
        }
    }
}

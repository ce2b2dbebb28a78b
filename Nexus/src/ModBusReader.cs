using System;
using System.Globalization;
using System.IO;
using System.Net;
using System.Net.Sockets;

namespace Nexus
{
    /// <summary>
    /// Modbus TCP client that reads a fixed list of holding-register blocks into one buffer.
    /// Connection faults surface as SocketException or IOException, exception responses as
    /// <see cref="ModBusException"/>; after any of them the caller disconnects and reconnects.
    /// </summary>
    public class ModBusReader : IDisposable
    {
        /// <summary>
        /// Connect, send and receive timeout in milliseconds, short enough for a 1 s scan to
        /// notice a dead device within a couple of cycles.
        /// </summary>
        private const int Timeout = 2000;
        /// <summary>
        /// Most registers function code 3 may return in one response.
        /// </summary>
        private const int MaxRegisters = 125;

        private ModBusBlock[] _blocks = new ModBusBlock[0];
        private TcpClient _client;
        private NetworkStream _stream;
        private ushort _transaction;

        public IPAddress IPAddress { get; set; }

        public int Port { get; set; }

        public byte Unit { get; set; }

        public string Name { get; set; }

        /// <summary>
        /// Total bytes of all blocks: the size of the buffer Read fills.
        /// </summary>
        public int Length
        {
            get
            {
                int length = 0;
                foreach (ModBusBlock block in _blocks)
                {
                    length += block.Length;
                }
                return length;
            }
        }

        public bool Connected => _client != null && _client.Connected;

        /// <summary>
        /// Sets the blocks Read fetches, in the order their bytes go into the buffer.
        /// </summary>
        public void SetReadBlock(ModBusBlock[] blocks)
        {
            _blocks = blocks;
        }

        public void Connect()
        {
            Disconnect();
            _client = new TcpClient { ReceiveTimeout = Timeout, SendTimeout = Timeout, NoDelay = true };
            IAsyncResult result = _client.BeginConnect(IPAddress, Port, null, null);
            if (!result.AsyncWaitHandle.WaitOne(Timeout))
            {
                Disconnect();
                throw new SocketException((int)SocketError.TimedOut);
            }
            try
            {
                _client.EndConnect(result);
            }
            catch
            {
                Disconnect();
                throw;
            }
            _stream = _client.GetStream();
        }

        public void Disconnect()
        {
            if (_client != null)
            {
                _client.Close();
                _client = null;
                _stream = null;
            }
        }

        /// <summary>
        /// Reads every block and copies the registers' bytes, big-endian as received, into the
        /// buffer one block after another. Blocks over 125 registers take several requests.
        /// </summary>
        public void Read(byte[] buffer)
        {
            int offset = 0;
            foreach (ModBusBlock block in _blocks)
            {
                int registers = (block.Length + 1) / 2;
                for (int done = 0; done < registers; done += MaxRegisters)
                {
                    int count = Math.Min(MaxRegisters, registers - done);
                    byte[] data = ReadHoldingRegisters((ushort)(block.Reference + done), count);
                    int bytes = Math.Min(2 * count, block.Length - 2 * done);
                    Buffer.BlockCopy(data, 0, buffer, offset, bytes);
                    offset += bytes;
                }
            }
        }

        public void Dispose()
        {
            Disconnect();
        }

        /// <summary>
        /// One function code 3 request; returns the register bytes of the response.
        /// </summary>
        private byte[] ReadHoldingRegisters(ushort address, int count)
        {
            _transaction++;
            byte[] request =
            {
                (byte)(_transaction >> 8), (byte)_transaction, 0, 0, 0, 6, Unit,
                3, (byte)(address >> 8), (byte)address, (byte)(count >> 8), (byte)count,
            };
            _stream.Write(request, 0, request.Length);

            // MBAP header (7 bytes) and function code; the header's length counts unit and PDU.
            byte[] header = ReceiveExactly(8);
            byte[] body = ReceiveExactly(((header[4] << 8) | header[5]) - 2);
            if ((header[7] & 0x80) != 0)
            {
                throw new ModBusException(body[0], string.Format(CultureInfo.InvariantCulture,
                    "{0} read of {1} registers at {2}", Name, count, address));
            }
            if (header[7] != 3 || body[0] != 2 * count || body.Length != 1 + 2 * count)
            {
                throw new IOException(string.Format(CultureInfo.InvariantCulture,
                    "Malformed Modbus response from {0} to the read of {1} registers at {2}.", Name, count, address));
            }

            byte[] data = new byte[2 * count];
            Buffer.BlockCopy(body, 1, data, 0, data.Length);
            return data;
        }

        private byte[] ReceiveExactly(int length)
        {
            byte[] data = new byte[length];
            int received = 0;
            while (received < length)
            {
                int n = _stream.Read(data, received, length - received);
                if (n == 0)
                {
                    throw new IOException("The Modbus device closed the connection.");
                }
                received += n;
            }
            return data;
        }
    }
}

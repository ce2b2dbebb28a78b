// Stand-in for the NModbus4 slave library, written for this project.
// Modbus TCP framing: accepts masters on a TcpListener and answers each MBAP frame in turn.

using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.IO;
using System.Net.Sockets;
using System.Threading;

namespace Modbus.Device
{
    public class ModbusTcpSlave : ModbusSlave
    {
        private readonly TcpListener _listener;
        private readonly List<TcpClient> _masters = new List<TcpClient>();

        private ModbusTcpSlave(TcpListener listener)
        {
            _listener = listener;
        }

        /// <summary>
        /// A slave on a started listener. Modbus TCP addresses the device by its connection, so
        /// requests are answered whatever unit they name.
        /// </summary>
        public static ModbusTcpSlave CreateTcp(byte unitId, TcpListener tcpListener)
        {
            return new ModbusTcpSlave(tcpListener);
        }

        /// <summary>
        /// The masters connected now.
        /// </summary>
        public ReadOnlyCollection<TcpClient> Masters
        {
            get
            {
                lock (_masters)
                {
                    return new List<TcpClient>(_masters).AsReadOnly();
                }
            }
        }

        /// <summary>
        /// Accepts masters on a background thread and returns at once.
        /// </summary>
        public override void Listen()
        {
            new Thread(Accept) { IsBackground = true, Name = "ModbusTcpSlave" }.Start();
        }

        /// <summary>
        /// Stops the listener and closes every master connection.
        /// </summary>
        public override void Dispose()
        {
            _listener.Stop();
            foreach (TcpClient master in Masters)
            {
                master.Close();
            }
        }

        private void Accept()
        {
            try
            {
                while (true)
                {
                    TcpClient master = _listener.AcceptTcpClient();
                    lock (_masters)
                    {
                        _masters.Add(master);
                    }
                    new Thread(() => Serve(master)) { IsBackground = true, Name = "ModbusTcpSlave master" }.Start();
                }
            }
            catch (SocketException)
            {
                // The listener was stopped.
            }
            catch (ObjectDisposedException)
            {
            }
            catch (InvalidOperationException)
            {
            }
        }

        private void Serve(TcpClient master)
        {
            try
            {
                NetworkStream stream = master.GetStream();
                byte[] header = new byte[7];
                while (Receive(stream, header))
                {
                    byte[] pdu = new byte[((header[4] << 8) | header[5]) - 1];
                    if (pdu.Length == 0 || !Receive(stream, pdu))
                        break;

                    byte[] reply = ApplyRequest(pdu);
                    byte[] frame = new byte[7 + reply.Length];
                    Array.Copy(header, frame, 4);
                    frame[4] = (byte)((reply.Length + 1) >> 8);
                    frame[5] = (byte)(reply.Length + 1);
                    frame[6] = header[6];
                    Array.Copy(reply, 0, frame, 7, reply.Length);
                    stream.Write(frame, 0, frame.Length);
                }
            }
            catch (Exception)
            {
                // A broken or malformed connection is dropped; other masters are unaffected.
            }
            finally
            {
                lock (_masters)
                {
                    _masters.Remove(master);
                }
                master.Close();
            }
        }

        /// <summary>
        /// Fills the buffer; false when the master closed the connection first.
        /// </summary>
        private static bool Receive(Stream stream, byte[] buffer)
        {
            int received = 0;
            while (received < buffer.Length)
            {
                int n = stream.Read(buffer, received, buffer.Length - received);
                if (n == 0)
                    return false;
                received += n;
            }
            return true;
        }
    }
}

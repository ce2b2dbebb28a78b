using System;
using System.Globalization;
using System.Reflection;
using System.IO;
using System.Runtime.CompilerServices;
using System.Security.Cryptography.X509Certificates;
using System.Security.Permissions;

namespace Nexus
{
    /// <summary>
    /// Singleton class that holds the most recent frame pushed from the data logging cycle, so that the NexusClient
    /// can get values from it.
    /// </summary>
    /// <remarks>
    /// The NexusClient is an ActiveX control.  When the singleton is created, ComReg.exe is run with the path of
    /// NexusClient.dll to register the control.
    /// </remarks>
    public class Server
    {
        private Frame _frame;
        private ushort _transaction;

        /// <summary>
        /// Created by the static initializer, so the constructor and the COM registration run once,
        /// the first time the type is used.
        /// </summary>
        private static Server _instance = new Server();

        /// <summary>
        /// Prevents a default instance of the Server class from being created.
        /// </summary>
        private Server()
        {
            try
            {
                string path = System.IO.Path.GetDirectoryName(Assembly.GetExecutingAssembly().Location);

                string exepath = System.IO.Path.Combine(path, "ComReg.exe");

                string comPath = System.IO.Path.Combine(path, "NexusClient.dll");

                AppDomain general = AppDomain.CurrentDomain;
                // Runs ComReg.exe's entry point inside this process, passing "/gac" and the DLL
                // path. Both files are expected next to this assembly.
                general.ExecuteAssembly(exepath, general.Evidence, new string[] { "/gac", comPath });
            }
            catch (System.Threading.ThreadInterruptedException)
            {
                // Thread interruption is passed on. Any other failure becomes only a warning, so
                // the singleton still exists without the control being registered.
                throw;
            }
            catch (Exception ex)
            {
                Diagnostic.Send(new DiagnosticMsg(
                    MsgType.Warning,
                    "Could not register an important component (NexusClient.dll): " + ex.Message,
                    ex));
            }
        }

        /// <summary>
        /// Gets the current instance of the singleton.
        /// </summary>

        public static Server Instance
        {
            get
            {
                return _instance;
            }
        }

        /// <summary>
        /// Gets a string representing the current frame that was pushed from the data logging cycle.
        /// </summary>
        /// <returns>String representing the current frame that was pushed from data logging cycle.</returns>
        public string GetFrameString()
        {
            lock (_instance)
            {
                if (_instance._frame != null)
                    return string.Format(CultureInfo.InvariantCulture, "{0},{1}", _instance._transaction, _instance._frame);
                else
                    return "";
            }
        }

        /// <summary>
        /// Resets the data that is used for push frames to the client.
        /// </summary>
        public void Reset()
        {
            lock (_instance)
            {
                _instance._frame = null;
                // The next push after a reset reports transaction 1.
                _instance._transaction = 0;
            }
        }

        /// <summary>
        /// Pushes a new frame to the ActiveX.
        /// </summary>
        /// <param name="frame">The Frame object representing a sample of the current channels that have values pushed for logging</param>
        public void PushFrame(Frame frame)
        {
            lock (_instance)
            {
                // A null frame changes neither the stored frame nor the counter.
                if (frame != null)
                {
                    _instance._frame = (Frame)frame.Clone();
                    // The counter is a ushort. In an unchecked context it wraps from 65535 to 0.
                    _instance._transaction++;
                }
            }
        }
    }
}

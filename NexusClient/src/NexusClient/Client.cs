using System;
using Nexus;

namespace NexusClient
{
    /// <summary>
    /// 
    ///	Client
    ///	
    /// Implements the NexusClient
    ///	
    /// Method Definitions:
    /// 
    /// Read()
    ///   Returns a string containing the Frame String or a literal
    ///   of 'Error' in the event something goes wrong. 
    ///   
    /// GetLastErrorMsg
    ///   If anything goes wrong, the problem is retained for the next
    ///   client application access.
    ///   
    /// </summary>

    public class Client : IClient
    {
        // Is a IRemoteObject Object used to access the RemoteObject class instantiated in the server.
        private IRemoteObject  _obj;

        /// <summary>
        /// Set only when a Read fails, and kept through later successful reads.
        /// </summary>
        private string _lasterr = "";
        /// <summary>
        /// Empty means Config has not been called yet.
        /// </summary>
        private string _uri = "";

        // Constructor
        public Client()
        {
            // Make sure the communications channel is initiated when Client is instantiated.
            ChannelSingleton.Instance.Load();
        }

        // Client Methods

        public void Config(string IPAddress, short port)
        {
            _uri = "tcp://" + IPAddress + ":" + port.ToString() + "/Nexus";
            // Drops the proxy for the old address so the next Read binds to the new one.
            _obj = null;
        }

        // Used to read back a FrameString from the Nexus server.
        public string Read()
        {
            // Checked outside the try, so this throws instead of returning "Error".
            if (_uri == "")
            {
                throw new System.ApplicationException("You need to call the Config method first.");
            }

            string retString;
            try
            {
                //
                // We use the IRemoteObject type definition to obtain
                // a reference to the remote object on the server.
                //
                if (_obj == null)
                {
                    // GetObject only builds a proxy, so a wrong address first fails in GetFrame;
                    // the proxy is cached for later reads.
                    _obj = (IRemoteObject)Activator.GetObject(Type.GetType("Nexus.IRemoteObject"), _uri);
                }

                // Get the Frame String from the Nexus
                retString = _obj.GetFrame();
            }
            catch (Exception e)
            {
                retString = "Error";
                _lasterr = e.Message;
            }
            
            return retString;
        }


        // Client Properties

        public string GetLastErrorMsg
        {
            get 
            {
                return _lasterr;
            }
        }


    }
}

using System;
using System.Runtime.Remoting;
using System.Runtime.Remoting.Channels;
using System.Runtime.Remoting.Channels.Tcp;



namespace NexusClient
{
	/// <summary>
	/// ChannelSingleton.
	/// This class uses the Singleton pattern to ensure that only one 
	/// TCP communications channel is created.
	/// This class is used to configure the remoting utilities provided in .NET.  
	/// The .NET remoting utilities are used to support communications between applications 
	/// and computers.  Specifically, we use the Tcp utilities for communicating between 
	/// TCP ports and IP addresses that are distributed across a TCP/IP based network.
	/// .NET Remoting provides a structured way for applications to be separated into a core 
	/// set of functional libraries and a number of customized user interface modules that can 
	/// be distributed across a network.  Objects whose methods can be accessed by 
	/// client applications are called Remote Objects.  Any interface that is implemented
	/// in .NET can be delivered to another application operating anywhere across the network 
	/// by setting up and using the .NET remoting stuff.
	/// </summary>
    public class ChannelSingleton
    {
        /// <summary>
        /// The singleton pattern.
        /// This is used to ensure the creation of only one Channel.
        /// A channel is comparable to a port.  A client interface and a remote server use channels
        /// for communications.
        /// </summary>
        private static ChannelSingleton _instance;

		/// <summary>
		/// Constructor
		/// </summary>
		public ChannelSingleton()
		{
            //
            // Try to configure this application if a config file is found.
            //
            try
            {
                // A config file can register channels and types before the TCP channel is added
                // below; with no file, Configure throws and this step is skipped.
                RemotingConfiguration.Configure(AppDomain.CurrentDomain.SetupInformation.ConfigurationFile);
            }
            catch
            {
                // Just ignore any errors; the Configure method call above fails
                // if there is no config file.
            }

            //
            // Create and configure the TCP communications channel for client/server communications.
            //
            ChannelServices.RegisterChannel(new TcpChannel());
        }


        /// <summary>
        /// Does nothing itself; calling it forces Instance to run, which creates the channel on
        /// first use.
        /// </summary>
        public void Load()
        {
        }

        public static ChannelSingleton Instance
		{
			get 
			{
                // The channel is built on first access and reused afterwards, because registering
                // a second channel named "tcp" makes RegisterChannel throw.
                if (_instance == null)
                {
                    _instance = new ChannelSingleton();
                }
				return _instance;
			}

		}

    }
}

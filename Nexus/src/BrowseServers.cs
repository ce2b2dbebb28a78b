using System.Collections;
using System.Runtime.InteropServices;
using OPC;

//------------------------------------------------------------------------//
//  Library for browse for opc servers                                    //
//------------------------------------------------------------------------//

namespace Nexus
{
	/// <summary>
	/// Class to browse for an OPC server
	/// </summary>
	public class BrowseServers
	{
		public BrowseServers()
		{
		}

		/// <summary>
		/// Get the list of servers on the machine.
		/// </summary>
		/// <param name="opcServerComputerName">computer where enum server resides</param>
		/// <returns></returns>
		public System.Collections.ArrayList GetServers(string opcServerComputerName)
		{
			ArrayList servers = null;
			using (OpcServerList serverList = new OpcServerList())
			{
				try
				{
					// Get the list of servers from the server and add it to the list of servers
					serverList.ListAll(opcServerComputerName, out servers);
				}
				catch (System.Runtime.InteropServices.COMException e)
				{
					// COM failures while enumerating servers are rethrown as OpcException, keeping
					// the COM error as the inner exception.
					throw new OpcException("Unable to browse the server, have you installed OPCEnum.exe,\n Reason: " + e.Message, e);
				}
			}

			// An empty or missing list is treated as an error rather than returned empty, so
			// callers always get at least one server or an exception.
			if (servers == null || servers.Count == 0)
			{
				throw new NexusException("There are no OPC servers present on the system. Please install one.");
			}

			// Get an array of the server names and progids
			ArrayList returnServers = new ArrayList();

			// Null entries from the enumeration are skipped, so the returned list can be shorter
			// than the raw server list.
			foreach(OpcServers opcServer in servers)
			{
				if(opcServer != null)
				{
					returnServers.Add(new ServerItem(opcServer.ServerName, opcServer.ProgID));
				}
			}

			return returnServers;
		}
	}

	/// <summary>
	/// ServerItem - a single item returned from a list of all servers.
	/// </summary>
	struct ServerItem
	{
		private string _serverName;
		private string _programID;

		public ServerItem(string serverName, string programID)
		{
			_serverName = serverName;
			_programID = programID;
		}

		/// <summary>
		/// Returns the server name first and then the ProgID.
		/// </summary>
		public string[] GetArray()
		{
			return new string[] { _serverName, _programID };
		}

		public string ProgramID
		{
			get { return _programID; }
		}
	}
}

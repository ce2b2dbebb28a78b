using System;
using System.Collections;
using System.Runtime.InteropServices;
using System.Windows.Forms;
using System.Threading;
using OPC;

//------------------------------------------------------------------------//
//  Library for browse for opc variables                                  //
//------------------------------------------------------------------------//

namespace Nexus
{
    /// <summary>
	/// Class to browse variables from an OPC Server.
	/// </summary>
	public class BrowseVariables
	{
		private OPC.OpcServer _server;

		/// <summary>
		/// Connect to the OPC Server specified
		/// </summary>
		/// <param name="serverName">A list of Server programatic Ids</param>
		/// <param name="computerName">The computer where the server is located</param>
		public BrowseVariables(string serverName, string computerName)
		{
			_server = null;
			Initialize(serverName, computerName);
		}

		/// <summary>
		/// Destroy the browse server object.
		/// </summary>
		public void Dispose()
		{
			// ThreadInterruptedException is rethrown so interruption still reaches the caller. Any
			// other disconnect failure is logged, and the server reference is dropped either way.
			try
			{
				if (_server != null)
				{
					_server.Disconnect();
					_server = null;
				}
			}
			catch (System.Threading.ThreadInterruptedException)
			{
				throw;
			}
			catch (Exception e)
			{
				Diagnostic.Send(new DiagnosticMsg(MsgType.Warning, "BrowseVariables.Dispose exception", e));
				_server = null;
			}
		}

		/// <summary>
		/// Iniitalize the browse server object.
		/// </summary>
		/// <param name="serverName">ProgID of server to connect to.</param>
		/// <param name="computerName">Computer where the OPC server resides.</param>
		public void Initialize(string serverName, string computerName)
		{
			// A new server object is created on every call. An earlier connection is not
			// disconnected here.
			_server = new OPC.OpcServer();
			DoConnect(serverName, computerName);
		}

		/// <summary>
		/// Connect to the server
		/// </summary>
		private void DoConnect(string progid, string computerName)
		{
			try
			{
				_server.Connect(progid, computerName);
				// Short pause after connecting before the client name is set and the status is
				// read.
				Thread.Sleep(100);
				_server.SetClientName("SYNOLIO OPC Client");
				SERVERSTATUS serverstatus;
				// The status call checks that the connection actually answers; its result is not
				// used.
				_server.GetStatus(out serverstatus);
			}
			catch (COMException e)
			{
				throw new OpcException("Unable to connect the OPC server", e);
			}
		}

		/// <summary>
		/// Get the tree of variable which have been defined on the specified
		/// OPC Server.
		/// </summary>
		/// <param name="treeNodeCol">The TreeView node collection to hold the tags</param>
		public void GetTree(TreeNodeCollection treeNodeCol)
		{
			if (treeNodeCol == null)
			{
				throw new ArgumentNullException("treeNodeCol");
			}
			try
			{
				// Only hierarchical namespaces are browsed. A flat namespace leaves the tree empty
				// after Clear.
				OPCNAMESPACETYPE nameSpace = _server.QueryOrganization();
				treeNodeCol.Clear();
				if (nameSpace == OPCNAMESPACETYPE.OPC_NS_HIERARCHIAL)
				{
					// Resets to the root first, so browsing starts from a known position whatever
					// the previous browse left behind.
					_server.ChangeBrowsePosition(OPCBROWSEDIRECTION.OPC_BROWSE_TO, ""); // go back to the root
					ArrayList names;
					_server.Browse(OPCBROWSETYPE.OPC_BRANCH, out names);

					foreach (string s in names)
					{
						TreeNode tn = new TreeNode(s, 0, 1);
						tn.Tag = null;
						// Every DOWN must be matched by an UP, or the server's browse position
						// drifts and later sibling branches resolve under the wrong parent.
						_server.ChangeBrowsePosition(OPCBROWSEDIRECTION.OPC_BROWSE_DOWN, s);
						RecursiveBrowse(tn, 1);
						ArrayList items;
						_server.Browse(OPCBROWSETYPE.OPC_LEAF, out items);
						if ((items != null) && (items.Count >= 1))
						{
							foreach (string v in items)
							{
								TreeNode tnItemChild = new TreeNode(v, 2, 3);
								tnItemChild.Tag = _server.GetItemID(v);
								tn.Nodes.Add(tnItemChild);
							}
						}
						_server.ChangeBrowsePosition(OPCBROWSEDIRECTION.OPC_BROWSE_UP, "");
						treeNodeCol.Add(tn);
					}
				}
			}
			catch (COMException e)
			{
				throw new OpcException("Unable to browse the server", e);
			}
		}

		// This is a recursive method that performs a 'depth-first' traversal of a namespace tree
		// When the recursion goes down a level, you are calling ChangeBrowsePosition with Direction=Down
		// When the recursion goes up a level, you are calling ChangeBrowsePosition with Direction=Up
		// Browse is always called in the direction BRANCH
		private void RecursiveBrowse(TreeNode tnParent, int depth)
		{
			//Starting at position of 'previous' node in the direction 'Down' go to the first 'Branch' contained within current level.
			ArrayList names;
			// Browsing runs relative to the server's current position, which the caller has
			// already moved DOWN into this branch.
			_server.Browse(OPCBROWSETYPE.OPC_BRANCH, out names);
			
			// There may not be any branches at this particular node
			if ((names != null) && (names.Count >= 1))
			{
				foreach(string s in names)
				{
					TreeNode tn = new TreeNode(s, 0, 1);
					tn.Tag = null;
					_server.ChangeBrowsePosition(OPCBROWSEDIRECTION.OPC_BROWSE_DOWN, s);// positioning it to current Branch i.e. "go down"
					RecursiveBrowse(tn, depth + 1);// Retrieve everthing under it
					tnParent.Nodes.Add(tn);
					// After exhausting all branches in the direction 'down', go up one level
					// Get the leaves at current position all into server's pointer
					ArrayList items;
					// Leaves are read while still positioned inside child branch s, after its
					// subtree has been walked, so they attach to tn rather than to the parent.
					// Leaves of top-level branches are collected by GetTree.
					_server.Browse(OPCBROWSETYPE.OPC_LEAF, out items);
					if ((items != null) && (items.Count >= 1))
					{
						foreach(string v in items)
						{
							TreeNode tnItemChild = new TreeNode(v, 2, 3);
							// The node Tag holds the fully qualified item ID; branch nodes keep a
							// null Tag, which distinguishes them from items.
							tnItemChild.Tag = _server.GetItemID(v); //retrieves the fully qualified name of the item.
							tn.Nodes.Add(tnItemChild);
						}
					}
					_server.ChangeBrowsePosition(OPCBROWSEDIRECTION.OPC_BROWSE_UP, "");// the end of on level of branches so we go back up a level.
				}
			}
		}
	}
}

// Stand-in for the OPC DA automation wrapper and the OPC server behind it, written for this project.
// Server list, connection and address-space browsing over the servers of the stub file (StubFile.cs).

using System;
using System.Collections;
using System.Collections.Generic;
using System.Runtime.InteropServices;

namespace OPC
{
    public enum OPCNAMESPACETYPE
    {
        OPC_NS_HIERARCHIAL = 1,
        OPC_NS_FLAT = 2
    }

    public enum OPCBROWSEDIRECTION
    {
        OPC_BROWSE_UP = 1,
        OPC_BROWSE_DOWN = 2,
        OPC_BROWSE_TO = 3
    }

    public enum OPCBROWSETYPE
    {
        OPC_BRANCH = 1,
        OPC_LEAF = 2
    }

    /// <summary>
    /// Status of a connected server (the stand-in reports no details).
    /// </summary>
    public class SERVERSTATUS
    {
    }

    /// <summary>
    /// One entry of <see cref="OpcServerList.ListAll"/>.
    /// </summary>
    public class OpcServers
    {
        public string ServerName;
        public string ProgID;
    }

    /// <summary>
    /// Enumerates the servers of the stub file.
    /// </summary>
    public class OpcServerList : IDisposable
    {
        public void ListAll(string computerName, out ArrayList servers)
        {
            StubFile.CheckComputer(computerName);
            servers = new ArrayList();
            foreach (StubNode s in StubFile.Servers())
            {
                servers.Add(new OpcServers { ServerName = s.Name, ProgID = s.ProgID });
            }
        }

        public void Dispose()
        {
        }
    }

    /// <summary>
    /// A connection to one server of the stub file, with its browse position and groups.
    /// </summary>
    public class OpcServer
    {
        private string _progId;
        private string _clientName;
        private readonly List<string> _position = new List<string>();
        private readonly List<OpcGroup> _groups = new List<OpcGroup>();

        /// <summary>
        /// Throws a COMException for a ProgID the file does not list or a remote computer.
        /// </summary>
        public void Connect(string progId, string computerName)
        {
            StubFile.CheckComputer(computerName);
            if (StubFile.FindServer(progId) == null)
            {
                throw new COMException("Invalid class string: " + progId, HRESULTS.CO_E_CLASSSTRING);
            }
            _progId = progId;
            _position.Clear();
        }

        /// <summary>
        /// Removes the remaining groups; does nothing when not connected.
        /// </summary>
        public void Disconnect()
        {
            foreach (OpcGroup group in _groups.ToArray())
            {
                group.Dispose(true);
            }
            _progId = null;
        }

        public void SetClientName(string name)
        {
            Node();
            _clientName = name;
        }

        public void GetStatus(out SERVERSTATUS status)
        {
            Node();
            status = new SERVERSTATUS();
        }

        public OPCNAMESPACETYPE QueryOrganization()
        {
            Node();
            return OPCNAMESPACETYPE.OPC_NS_HIERARCHIAL;
        }

        /// <summary>
        /// UP goes to the parent branch, DOWN into the child branch <paramref name="name"/>,
        /// TO to the dotted branch path <paramref name="name"/> ("" is the root).
        /// </summary>
        public void ChangeBrowsePosition(OPCBROWSEDIRECTION direction, string name)
        {
            if (direction == OPCBROWSEDIRECTION.OPC_BROWSE_UP)
            {
                Position();
                if (_position.Count == 0)
                {
                    throw new COMException("Already at the root", HRESULTS.E_FAIL);
                }
                _position.RemoveAt(_position.Count - 1);
            }
            else if (direction == OPCBROWSEDIRECTION.OPC_BROWSE_DOWN)
            {
                if (Position().Branch(name) == null)
                {
                    throw new COMException("No branch " + name, HRESULTS.E_INVALIDARG);
                }
                _position.Add(name);
            }
            else
            {
                StubNode node = Node();
                string[] path = name.Length == 0 ? new string[0] : name.Split('.');
                foreach (string part in path)
                {
                    node = node?.Branch(part);
                    if (node == null)
                    {
                        throw new COMException("No branch " + name, HRESULTS.E_INVALIDARG);
                    }
                }
                _position.Clear();
                _position.AddRange(path);
            }
        }

        /// <summary>
        /// The names of the branches or items at the current browse position.
        /// </summary>
        public void Browse(OPCBROWSETYPE type, out ArrayList names)
        {
            StubNode at = Position();
            names = new ArrayList();
            foreach (StubNode n in type == OPCBROWSETYPE.OPC_BRANCH ? at.Branches : at.Items)
            {
                names.Add(n.Name);
            }
        }

        /// <summary>
        /// The full (dotted) ID of the item <paramref name="itemDataId"/> at the current browse position.
        /// </summary>
        public string GetItemID(string itemDataId)
        {
            if (Position().Item(itemDataId) == null)
            {
                throw new COMException("No item " + itemDataId, HRESULTS.E_INVALIDARG);
            }
            List<string> parts = new List<string>(_position);
            parts.Add(itemDataId);
            return string.Join(".", parts.ToArray());
        }

        public OpcGroup AddGroup(string groupName, bool setActive, int requestedUpdateRate)
        {
            Node();
            OpcGroup group = new OpcGroup(this, groupName, setActive, requestedUpdateRate);
            _groups.Add(group);
            return group;
        }

        internal void RemoveGroup(OpcGroup group)
        {
            _groups.Remove(group);
        }

        /// <summary>
        /// The connected server as the file now describes it (null once the file drops it).
        /// </summary>
        internal StubNode Node()
        {
            if (_progId == null)
            {
                throw new COMException("Not connected", HRESULTS.E_FAIL);
            }
            return StubFile.FindServer(_progId);
        }

        private StubNode Position()
        {
            StubNode node = Node();
            foreach (string name in _position)
            {
                node = node == null ? null : node.Branch(name);
            }
            if (node == null)
            {
                throw new COMException("The browse position no longer exists", HRESULTS.E_FAIL);
            }
            return node;
        }
    }
}

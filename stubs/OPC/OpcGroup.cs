// Stand-in for the OPC DA automation wrapper and the OPC server behind it, written for this project.
// A group of items whose values are read from the stub file (StubFile.cs) at the group's update rate.

using System;
using System.Collections.Generic;
using System.Runtime.InteropServices;
using System.Threading;

namespace OPC
{
    public delegate void DataChangeEventHandler(object sender, DataChangeEventArgs e);

    public class DataChangeEventArgs : EventArgs
    {
        public OPCItemState[] sts;
    }

    public class OPCItemDef
    {
        public string ItemID;
        internal bool Active;
        internal int HandleClient;
        internal VarEnum RequestedDataType;

        public OPCItemDef(string itemId, bool active, int handleClient, VarEnum requestedType)
        {
            ItemID = itemId;
            Active = active;
            HandleClient = handleClient;
            RequestedDataType = requestedType;
        }
    }

    public class OPCItemResult
    {
        public int Error;
        public int HandleServer;
    }

    public class OPCItemState
    {
        public int Error;
        public int HandleClient;
        public object DataValue;
    }

    /// <summary>
    /// An active group reports every active item on its first update after the item was added,
    /// then only items whose value or error changed.
    /// </summary>
    public class OpcGroup
    {
        private class Item
        {
            public OPCItemDef Def;
            public int HandleServer;
            public bool Sent;
            public int Error;
            public object Value;
        }

        private readonly OpcServer _server;
        private readonly string _name;
        private readonly int _updateRate;
        private readonly List<Item> _items = new List<Item>();
        private int _nextHandle = 1;
        private Timer _timer;

        public event DataChangeEventHandler DataChanged;

        internal OpcGroup(OpcServer server, string name, bool active, int updateRate)
        {
            _server = server;
            _name = name;
            _updateRate = updateRate;
            if (active)
            {
                _timer = new Timer(OnTick, null, updateRate, Timeout.Infinite);
            }
        }

        /// <summary>
        /// Items the server does not know get OPC_E_UNKNOWNITEMID; <paramref name="errors"/> names
        /// the failed items, or is null when all were added.
        /// </summary>
        public void AddItems(OPCItemDef[] items, out OPCItemResult[] results, out string errors)
        {
            StubNode server = _server.Node();
            results = new OPCItemResult[items.Length];
            errors = null;
            lock (_items)
            {
                for (int i = 0; i < items.Length; i++)
                {
                    results[i] = new OPCItemResult();
                    if (server == null || StubFile.FindItem(server, items[i].ItemID) == null)
                    {
                        results[i].Error = HRESULTS.OPC_E_UNKNOWNITEMID;
                    }
                    else if (!StubFile.IsSupported(items[i].RequestedDataType))
                    {
                        results[i].Error = HRESULTS.OPC_E_BADTYPE;
                    }
                    else
                    {
                        results[i].HandleServer = _nextHandle++;
                        _items.Add(new Item { Def = items[i], HandleServer = results[i].HandleServer });
                        continue;
                    }
                    errors += (errors == null ? "Items not added: " : ", ") + items[i].ItemID;
                }
            }
        }

        /// <summary>
        /// Removes the items with these server handles; an unknown handle gets OPC_E_INVALIDHANDLE.
        /// </summary>
        public void RemoveItems(int[] serverHandles, out int[] errors)
        {
            errors = new int[serverHandles.Length];
            lock (_items)
            {
                for (int i = 0; i < serverHandles.Length; i++)
                {
                    int removed = _items.RemoveAll(item => item.HandleServer == serverHandles[i]);
                    errors[i] = removed > 0 ? 0 : HRESULTS.OPC_E_INVALIDHANDLE;
                }
            }
        }

        /// <summary>
        /// Stops the updates and removes the group from its server.
        /// </summary>
        public void Dispose(bool disposing)
        {
            lock (_items)
            {
                if (_timer != null)
                {
                    _timer.Dispose();
                    _timer = null;
                }
                _items.Clear();
            }
            _server.RemoveGroup(this);
        }

        private void OnTick(object state)
        {
            List<OPCItemState> changed = new List<OPCItemState>();
            lock (_items)
            {
                if (_timer == null)
                {
                    return;
                }
                StubNode server = _items.Count > 0 ? _server.Node() : null;
                foreach (Item item in _items)
                {
                    if (!item.Def.Active)
                    {
                        continue;
                    }
                    int error = 0;
                    object value = null;
                    StubNode node = server == null ? null : StubFile.FindItem(server, item.Def.ItemID);
                    if (node == null)
                    {
                        error = HRESULTS.OPC_E_UNKNOWNITEMID;
                    }
                    else
                    {
                        try
                        {
                            value = StubFile.Read(node, item.Def.RequestedDataType);
                        }
                        catch (Exception e) when (e is FormatException || e is InvalidCastException || e is OverflowException)
                        {
                            error = HRESULTS.DISP_E_TYPEMISMATCH;
                        }
                    }
                    if (!item.Sent || error != item.Error || !Equals(value, item.Value))
                    {
                        item.Sent = true;
                        item.Error = error;
                        item.Value = value;
                        changed.Add(new OPCItemState { Error = error, HandleClient = item.Def.HandleClient, DataValue = value });
                    }
                }
                _timer.Change(_updateRate, Timeout.Infinite);
            }
            DataChangeEventHandler handler = DataChanged;
            if (changed.Count > 0 && handler != null)
            {
                // A real server gets the client's failure back as an HRESULT and carries on; so does this one.
                try
                {
                    handler(this, new DataChangeEventArgs { sts = changed.ToArray() });
                }
                catch (Exception)
                {
                }
            }
        }
    }
}

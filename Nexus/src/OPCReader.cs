using System;
using System.Collections;
using System.Globalization;
using System.Runtime.InteropServices;
using Nexus;
using OPC;
using Utility;

namespace Nexus
{
    /// <summary>
    /// Represents a interface between an OPC Server
    /// and the K-Factor Server.
    /// </summary>
    public class OPCReader
    {
        #region Data Members

        /// <summary>
        /// Kept so DoReconnect can rebuild the connection with the same callback.
        /// </summary>
        private System.EventHandler _handler;

        /// <summary>
        /// An instance of an OPC Server.
        /// </summary>
        private OPC.OpcServer _server;

        /// <summary>
        /// The group containing the OPC Items to read.
        /// </summary>
        private OPC.OpcGroup _group;

        /// <summary>
        /// A table index to the Matcher tags.
        /// </summary>
        private ArrayList _indexTable;

        /// <summary>
        /// A list of matcher tags whose element at its matching index corresponds
        /// to the above index table element.
        /// </summary>
        private ArrayList _matcherTags;

        /// <summary>
        /// The frame period.
        /// </summary>
        private Frame _frame;

        /// <summary>
        /// the name of the server
        /// </summary>
        private string _serverName;

        /// <summary>
        /// The fully qualified name of the machine
        /// providing the OPC server.
        /// </summary>
        private string _computerName;

        /// <summary>
        /// The OpcReader event handler.
        /// </summary>
        private event System.EventHandler _readerEvent;
        #endregion

        #region Constructors
        /// <summary>
        /// Create an uninitialized instance of the OpcReader
        /// </summary>
        public OPCReader()
        {
            // _indexTable holds the server handles that RemoveItems later passes to the group.
            _indexTable = new System.Collections.ArrayList();
            _frame = new Frame();
            _frame.ValueArray = new System.Collections.ArrayList();
            _frame.DateTime = DateTime.UtcNow;
        }
        #endregion

        /// <summary>
        /// Frees unmanaged resources
        /// </summary>
        ~OPCReader()
        {
            Dispose();
        }

        /// <summary>
        /// Closes connection to OPC Server
        /// </summary>
        public void Dispose()
        {
            // Disconnect from the OpcGroup's DataChanged
            // and shutdown the group and the server.
            if (_group != null)
            {
                // Both fields are set to null afterwards, so a second Dispose call does nothing.
                _group.DataChanged -= this.OnGroupDataChange;
                _group.Dispose(false);
                _group = null;
            }
            if (_server != null)
            {
                _server.Disconnect();
                _server = null;
            }
        }

        
        /// <summary>
        /// Establishes the connection to the OPC server and creates
        /// the OPC group used for reading.
        /// </summary>
        public void Initialize(string serverName, string opcServerComputerName,
                               System.EventHandler handler)
        {
            _handler = handler;
            // Initialize opc server object
            _server = new OPC.OpcServer();
            // Connect must come first, because CreateGroup adds the group to the connected
            // _server.
            DoConnect(serverName, opcServerComputerName);
            CreateGroup();
        }

        /// <summary>
        /// This method try to reconnect with Opc Server from a faulty
        /// situation.
        /// </summary>
        public void DoReconnect()
        {
            try
            {
                // Serialises reconnect calls with each other only; OnGroupDataChange does not take
                // this lock.
                lock (this)
                {
                    // Items are removed while the old group still exists, because Dispose sets
                    // _group to null.
                    RemoveItems();
                    this.Dispose();
                    Initialize(_serverName, _computerName, _handler);
                    // If AddItems was never called, _matcherTags is null and the reconnect fails
                    // with the generic exception below.
                    AddItems(this._matcherTags);
                }
            }
            catch (System.Threading.ThreadInterruptedException)
            {
                // Interruption passes through unchanged so a stopping thread is not reported as a
                // connection failure.
                throw;
            }
            catch (Exception)
            {
                // The original cause is not attached to this exception.
                throw new Exception("Unable to reconnect the OPC server");
            }
        }

        #region Private Methods

        private void DoConnect(string serverName, string computerName)
        {
            try
            {
                // Saved before Connect so DoReconnect can retry with the same names even if this
                // attempt fails.
                _serverName = serverName;
                _computerName = computerName;
                // Connect to OPC server.
                _server.Connect(serverName,
                                computerName);
                System.Threading.Thread.Sleep(100);
                _server.SetClientName("SYNOLIO OPC Client");
            }
            catch (System.Threading.ThreadInterruptedException)
            {
                throw;
            }
            catch (Exception)
            {
                throw new ConfigException("Unable to connect the OPC server");
            }
        }

        /// <summary>
        /// Create an OPCGroup for the OPC Server
        /// </summary>
        private void CreateGroup()
        {
            // Create a group.
            try
            {
                // Requested as an active group with a 1000 ms update rate.
                _group = this._server.AddGroup("SYNOLIO_OPC_Group", true, 1000);
                _group.DataChanged += this.OnGroupDataChange;
                _readerEvent += new System.EventHandler(_handler.Invoke);
            }
            catch(COMException)
            {          
                throw new ConfigException("Can't create a OPC group");
            }
        }

        /// <summary>
        /// Adds items to the OPC Server's group to read
        /// This must be called before calling Start() or nothing
        /// will be read back
        /// </summary>
        public void AddItems(System.Collections.ArrayList matcherTags)
        {
            if (matcherTags == null)
            {
                throw new ArgumentNullException("matcherTags");
            }
            //Remove previous items.
            RemoveItems();
            // Slots are rebuilt below, one per tag, so previous values are dropped.
            _frame.ValueArray.Clear();
            // Shallow copy: later changes to the caller's list do not alter what DoReconnect
            // re-adds, but the tag objects are shared.
            _matcherTags = (System.Collections.ArrayList)matcherTags.Clone();
            System.Collections.ArrayList opcItemDefinitionList = new System.Collections.ArrayList();
           
            int valueArrayIndex = 0;
            foreach (MatcherTag matcherTag in _matcherTags)
            {
                //Not an active OPC variable, store in a null place holder
                if (!StringHelper.IsNullOrEmpty(matcherTag.RemoteVariable))
                {
                    // The client handle is the tag's position in _frame.ValueArray, which is how
                    // OnGroupDataChange finds the slot to write; VT_EMPTY asks for the server's
                    // own data type.
                    opcItemDefinitionList.Add(new OPC.OPCItemDef(matcherTag.RemoteVariable, true, valueArrayIndex, VarEnum.VT_EMPTY));
                }
                //Create array element to iterate through when we need to update these items.
                //The Null allows for us to have a place holder that will iterate step by step
                //with the opcItemDefinitionList.
                _frame.ValueArray.Add(null);
                // Advanced for every tag, e.g. tags A, (none), C get handles 0 and 2 and three
                // slots.
                valueArrayIndex++;
            }

            // Thrown when the list is empty or no tag has a RemoteVariable.
            if (opcItemDefinitionList.Count == 0)
            {
                throw new ConfigException("Invalid Configuration, No OPC items selected");
            }

            OPC.OPCItemDef[] itemsArr = new OPC.OPCItemDef[opcItemDefinitionList.Count];
            int index = 0;
            foreach (OPC.OPCItemDef itemDef in opcItemDefinitionList)
            {
                itemsArr[index] = itemDef;
                index++;
            }

            //Add OPC Items.
            string errorStr = null;
            try
            {
                OPC.OPCItemResult[] tempRes;
                _group.AddItems(itemsArr,
                                out tempRes,
                                out errorStr);
                // A non-empty error string is reported but does not stop the per-item checks.
                if (!string.IsNullOrEmpty(errorStr))
                {
                    PublicDiagnostic.Send(new DiagnosticMsg(MsgType.Fatal, "OPCReader.AddItems: " + errorStr, null));
                }
                if (tempRes != null)
                {
                    // Results are matched to itemsArr by index so the failing ItemID can be named.
                    for (int items = 0; items < tempRes.Length; items++)
                    {
                        OPCItemResult result = tempRes[items];
                        // A per-item failure is only a warning; the other items stay added and
                        // this tag's slot stays null.
                        if (result.Error != 0)
                        {
                            Diagnostic.Send(new DiagnosticMsg(MsgType.Warning,
                                "Unable to add an OPC variable (" + itemsArr[items].ItemID + ") - error: (" + result.Error.ToString(CultureInfo.InvariantCulture) + ")", null));
                        }
                        else
                        {
                            _indexTable.Add(result.HandleServer);
                        }
                    }
                }
            }
            catch (COMException cex)
            {
                Diagnostic.Send(new DiagnosticMsg(MsgType.Warning, "OPCReader.AddItems COMException (" + cex.ErrorCode + ") " + cex.Message, cex));
                throw new ConfigException("OPC Error, no variables were added.");
            }
            catch (Exception ex)
            {
                Diagnostic.Send(new DiagnosticMsg(MsgType.Fatal, "OPCReader.AddItems Exception (" + ex.Message, ex));
                // errorStr is still null if AddItems threw before setting it, hence the empty
                // fallback.
                PublicDiagnostic.Send(new DiagnosticMsg(MsgType.Fatal, errorStr ?? "", ex));
                throw new ConfigException("OPC exception, no variables were added.");
            }
        }

        /// <summary>
        /// Remove the items from the OPC list
        /// </summary>
        public void RemoveItems()
        {
            // With an empty table there is nothing to remove; since the table is cleared below, a
            // second call does nothing.
            if (_indexTable.Count > 0)
            {
                //We can't use the clone method here to get an integer array since a
                //clone of the integer array will have a array type of Object, which
                //is not what we need in this case
                try
                {
                    int[] opcListIndexArr = new int[_indexTable.Count];

                    int toOPCIndex = 0;
                    foreach (int index in _indexTable)
                    {
                        opcListIndexArr[toOPCIndex] = index;
                        toOPCIndex++;
                    }

                    int[] errors;
                    this._group.RemoveItems(opcListIndexArr, out errors);
                }
                catch (COMException cex)
                {
                    Diagnostic.Send(new DiagnosticMsg(MsgType.Warning, "OPCReader.RemoveItems: COMException: Remove OPC variables failed (" + cex.ErrorCode + ") " + cex.Message, cex));
                }
                catch (InvalidCastException icex)
                {
                    // A COM failure can arrive wrapped in InvalidCastException; the inner
                    // exception is logged when it is one.
                    if (icex.InnerException is COMException)
                    {
                        Diagnostic.Send(new DiagnosticMsg(MsgType.Warning, "COM Error, Remove OPC variables failed", icex.InnerException));
                    }
                    else
                    {
                        Diagnostic.Send(new DiagnosticMsg(MsgType.Warning, "Invalid Cast, Remove OPC variables failed", icex));
                    }
                }
                // Cleared even when removal failed, so the old handles are forgotten either way.
                _indexTable.Clear();
            }
        }

        /// <summary>
        /// Obtain values from OPC server when they change
        /// </summary>
        private void OnGroupDataChange(object obj, OPC.DataChangeEventArgs e)
        {

            // Only the reported items are written; other slots keep their previous values. The
            // handler then gets a clone of the frame, not _frame itself.
            foreach (OPC.OPCItemState itemState in e.sts)
            {
                // A failed item clears its slot to null rather than keeping the last value.
                if (HRESULTS.Succeeded(itemState.Error))
                {
                    //We only will be updating the OPC items specified in the initial config.
                    _frame.ValueArray[itemState.HandleClient] = itemState.DataValue;
                }
                else
                {
                    //set the value array index to null
                    _frame.ValueArray[itemState.HandleClient] = null;
                }
            }

            //fire the event handler
            _handler.Invoke(this._frame.Clone(), new FrameEventArgs(1));
        }
        #endregion
    }
}

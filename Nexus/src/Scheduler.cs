using System;
using System.Threading;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Net.Sockets;
using System.Timers;
using System.Data;
using System.Globalization;
using MessageCore;
using Nexus.Models;
using Newtonsoft.Json;

namespace Nexus
{

    /// <summary>
    /// Clocks data with a scheduler.
    /// </summary>
    public sealed class Scheduler
        : IDisposable
    {
        /// <summary>
        /// Stored by Initialize and only subscribed to ReaderEvent in Start, so Initialize must run
        /// before Start or frames have no listener.
        /// </summary>
        private System.EventHandler _handler;
        /// <summary>
        /// Holds clones of the tags passed to Initialize, in order; a tag's index here is also its
        /// slot in frame.ValueArray.
        /// </summary>
        private readonly ArrayList _dataTypes;
        private Thread _thread;
        private AutoResetEvent _event;
        private System.Timers.Timer _timer;
        private readonly double _period;
        /// <summary>
        /// When true the loop never connects or reads, and listeners get the frame with whatever
        /// values it already holds.
        /// </summary>
        private bool _alertSystemType;

        /// <summary>
        /// Initializes an Scheduler type class.
        /// </summary>
        public Scheduler()
        {
            _event = new AutoResetEvent(false);
            _dataTypes = new ArrayList();
            // Timer period in milliseconds; at most one read per second, since each tick releases
            // one iteration of the loop.
            _period = 1000;

            SamplesQuality.Instance.Reset();
        }

        //keep track of the time the current read started, so the elapsed time can be reported when the connection is lost.
        private DateTime _readStartDate = DateTime.UtcNow;

        private ModBusReader _reader;
        /// <summary>
        /// Maps tag name to its index in _dataTypes and frame.ValueArray. Add throws on a duplicate
        /// tag name, which ReaderThread reports and then returns without reaching the read loop.
        /// </summary>
        private readonly Dictionary<string, int> _nameArray = new Dictionary<string, int>();

        /// <summary>
        /// Event that alerts the listeners of a modbus time out. This event will occur when the connection 
        /// to the meter is lost while reading.
        /// </summary>
        public static event NexusTimeoutEventHandler OnNexusModbusTimeOut;

        /// <summary>
        /// Raised directly without a null check, so a null handler given to Initialize makes every
        /// iteration throw NullReferenceException, which the general catch reports.
        /// </summary>
        private event EventHandler ReaderEvent;

        private void ReaderThread()
        {
            // Cleared on each thread start so a second Start after Stop does not hit duplicate
            // keys.
            _nameArray.Clear();

            //Create a modbus reader adapter and a frame holder.
            ModbusReadAdapter adapter = new ModbusReadAdapter(_dataTypes);

            // One frame and one value list are reused every cycle, so listeners receive the same
            // instance each time; a value left unread keeps its previous content.
            Frame frame = new Frame();
            ArrayList values = new ArrayList(_dataTypes.Count);
            ushort modBusFaultMessageWaiting = 0;
            bool modBusFaultMessageSent = false;
            DateTime? lastModBusFaultMessageSent = null;
            for (int i = 0; i < _dataTypes.Count; i++)
            {
                TagMetaData d = (TagMetaData)_dataTypes[i];
                try
                {
                    _nameArray.Add(d.Name, i);
                }
                catch (ArgumentException e)
                {
                    Diagnostic.Send(new DiagnosticMsg(MsgType.Fatal, "Scheduler: duplicate tag name \"" + d.Name + "\" (" + e.Message + ")", e));
                    return;
                }
                values.Add(null);
            }

            frame.ValueArray = values;
            // Sized once from the reader; the reader must report its full block length before
            // Start.
            byte[] readBuffer = new byte[_reader.Length];
            bool status = true;
            MsgHandler msgHandler = new MsgHandler();
            // if we connect respond with a note of the model type
            bool connectionNote = true;
            while (status)
            {
                try
                {
                    // we want to perform the actions below unless we are told to wait using the ThreadInterruptedException
                    // at which point the thread will exit the try to finish below or of the while loop and exit
                    try
                    {
                        // write the start time of read when we start this iteration
                        _readStartDate = DateTime.UtcNow;
                        msgHandler.SendMessages();              // Send any messages
                        // Blocks until OnTimerEvent sets the event, and Stop relies on Interrupt
                        // to wake this wait. An AutoResetEvent holds at most one signal, so ticks
                        // during a slow read collapse into a single extra read.
                        _event.WaitOne();                       // wait until the Engine allows us to start
                        // Counted before the read so a failed cycle still counts as expected but
                        // not as acquired.
                        SamplesQuality.Instance.AddSampleExpected();

                        frame.DateTime = DateTime.UtcNow;

                        // are we checking for system types
                        if (!_alertSystemType)
                        {
                            // make sure we wanted to connect
                            if (!_reader.Connected)
                            {
                                _reader.Connect();
                            }

                            // read from the reader into the read buffer using the mdbus protocol normally basically fills readBuffer
                            _reader.Read(readBuffer);
                        }

                        FrameEventArgs args = new FrameEventArgs(0);

                        // are we checking for system types
                        if (!_alertSystemType)
                        {
                            // transform our readBuffer into the frame.ValueArray using the adapter's meta data
                            adapter.Transform(readBuffer, frame.ValueArray);
                        }
                        // notify our counter we got new data and are about to send
                        SamplesQuality.Instance.AddSampesAdquired();

                        // Send the data to the client. This data is transformed into messages that will be
                        //  sent to the HMI clients.
                        ReaderEvent(frame, args);

                        // send our content connection note
                        if (connectionNote)
                        {
                            connectionNote = false;
                            // Runs after listeners get the frame, so the Device and firmware
                            // values it reads are those just transformed.
                            VerifyMeterModel(frame, msgHandler, _dataTypes);
                        }

                        // needed to reset connection lost error
                        if (modBusFaultMessageSent)
                        {
                            // Clearing this after a good cycle lets the next fault flag UDFDriver1
                            // again, still held to the 5-minute limit.
                            modBusFaultMessageSent = false;
                        }
                    }
                    // Exception was sent because the connection was lost.
                    catch (SocketException s)
                    {
                        // On a DigitArc probe the loss is logged only; no timeout event is raised
                        // for the watchdog.
                        if (!DigitArcValidator.Instance.IsDigitArc)
                        {
                            // the meter has already been disconnected we are losing our connection
                            //  the client should send a connection lost message and try to reconnect after 
                            string msg = string.Format(CultureInfo.InvariantCulture,
                                "The connection to the meter is broken ({0},{1}) {2}",
                                s.ErrorCode,
                                s.NativeErrorCode,
                                s.Message);

                            msgHandler.Send(new DiagnosticMsg(MsgType.Critical, msg));

                            // event will pass the elapsed to any listener, (CommunicationWatchdog, TcpClient)
                            // since this class cannot refer to them.
                            OnNexusModbusTimeOut?.Invoke(new NexusTimeOutEventArgs((DateTime.UtcNow - _readStartDate).TotalSeconds));
                        }
                        else
                        {
                            // Digit Arc
                            string msg = string.Format(CultureInfo.InvariantCulture,
                                "The connection to the PX3 is broken ({0},{1}) {2}",
                                s.ErrorCode,
                                s.NativeErrorCode,
                                s.Message);

                            msgHandler.Send(new DiagnosticMsg(MsgType.Critical, msg));
                        }

                        // At most once every 5 minutes, flag the communication fault in UDFDriver1 and
                        // send the frame to the HMI.
                        if (!modBusFaultMessageSent)
                        {
                            // Rate limit: a fault at 00:00 and another at 00:03 flag only once;
                            // one at 00:06 flags again.
                            if (!lastModBusFaultMessageSent.HasValue || (DateTime.UtcNow - lastModBusFaultMessageSent.Value).TotalMinutes > 5)
                            {
                                lastModBusFaultMessageSent = DateTime.UtcNow;

                                modBusFaultMessageSent = true;
                                frame.DateTime = DateTime.UtcNow;
                                FrameEventArgs comArgs = new FrameEventArgs(0);

                                if (_nameArray.ContainsKey("UDFDriver1"))
                                {
                                    ushort value = 0;
                                    object oldValue = frame.ValueArray[_nameArray["UDFDriver1"]];
                                    if (oldValue != null)
                                    {
                                        // The unboxing cast needs the stored value to be a ushort;
                                        // any other boxed type throws InvalidCastException here.
                                        value = (ushort)oldValue;
                                    }

                                    // UDF1 or MAXI_USER_DEF_0 bit 1 indicates that the data was not refresh due to a communications fault.
                                    // Use this modified value for driver 1
                                    modBusFaultMessageWaiting = value;
                                    // Sets bit 0 and keeps the other bits; for example a stored
                                    // 0x0004 becomes 0x0005.
                                    modBusFaultMessageWaiting |= 0x0001;
                                    frame.ValueArray[_nameArray["UDFDriver1"]] = modBusFaultMessageWaiting;

                                    ReaderEvent(frame, comArgs);
                                }
                            }
                        }

                        // Disconnect so the next cycle reconnects through the Connected check
                        // above.
                        _reader.Disconnect();
                    }
                    // Modbus protocol error.
                    catch (ModBusException m)
                    {
                        msgHandler.Send(new DiagnosticMsg(MsgType.Fatal,
                            string.Format(CultureInfo.InvariantCulture, "ModBus protocol error ({0}) {1}",
                            m.Error, m.Message), m));

                        _reader.Disconnect();
                    }
                    // Error in the fram reading
                    catch (System.IO.IOException ex)
                    {
                        msgHandler.Send(
                            !DigitArcValidator.Instance.IsDigitArc
                            ? new DiagnosticMsg(MsgType.Critical, "The connection to the meter is broken " + ex.Message, ex)
                            : new DiagnosticMsg(MsgType.Critical, "The connection to the PX3 is broken " + ex.Message, ex));

                        if (!modBusFaultMessageSent)
                        {
                            // Same 5-minute rate limit and UDFDriver1 flag as the socket fault
                            // path.
                            if (!lastModBusFaultMessageSent.HasValue || (DateTime.UtcNow - lastModBusFaultMessageSent.Value).TotalMinutes > 5)
                            {
                                lastModBusFaultMessageSent = DateTime.UtcNow;

                                modBusFaultMessageSent = true;
                                frame.DateTime = DateTime.UtcNow;
                                FrameEventArgs comArgs = new FrameEventArgs(0);

                                if (_nameArray.ContainsKey("UDFDriver1"))
                                {
                                    ushort value = 0;
                                    object oldValue = frame.ValueArray[_nameArray["UDFDriver1"]];
                                    if (oldValue != null)
                                    {
                                        value = (ushort)oldValue;
                                    }

                                    // UDF1 bit 1 indicates that the data was not refresh due to a communications fault
                                    // Use this modified value for driver 1
                                    modBusFaultMessageWaiting = value;
                                    modBusFaultMessageWaiting |= 0x0001;
                                    frame.ValueArray[_nameArray["UDFDriver1"]] = modBusFaultMessageWaiting;

                                    ReaderEvent(frame, comArgs);
                                }
                            }
                        }

                        _reader.Disconnect();
                    }
                    // error with Nexus Exception, disconnect the reader and try a new connection
                    catch (NexusException e)
                    {
                        msgHandler.Send(new DiagnosticMsg(MsgType.Critical, e.Message, e));
                        _reader.Disconnect();
                    }
                    catch (ThreadInterruptedException)        // thrown by Thread.Interrupt, break from the while loop and exit
                    {
                        try
                        {
                            _reader.Disconnect();             // attempt to disconnect and finish, even if it doesn't finish it is not a problem as an interrupt
                                                              // means the thread should die
                        }
                        catch
                        {
                            // don't care
                        }
                        // Rethrown so the outer catch ends the loop; the
                        // ThreadInterruptedException catch below it in this try cannot take the
                        // rethrow.
                        throw;
                    }
                    catch (Exception e)                        // General exception not handled, write out and disconnect do not exit so the client will try to reconnect
                    {
                        msgHandler.Send(new DiagnosticMsg(MsgType.Critical, "Scheduler: Internal error (" + e.Message + "). Please contact Technical Support.", e));
                        _reader.Disconnect();
                    }
                }
                catch (ThreadInterruptedException)          // make sure we exit, even though the inner exception should be caught to immediately exit
                {
                    status = false;
                }
                catch (Exception e)                         // Unhandled exception outside the try/catch above. We do not exit so that the client will try to reconnect to the server.
                {
                    // Any other exception keeps the loop running, so the thread retries on the
                    // next tick.
                    Diagnostic.Send(new DiagnosticMsg(MsgType.Fatal, "UNHANDLED EXCEPTION in RelayServer.ReaderThread: " + e.Source + "(" + e.Message + ")", e));
                }
            }

        }

        /// <summary>
        /// Verifies the meter and dataTypes assigned to meter_model in SCADA.Settings model match.
        /// </summary>
        /// <param name="frame"></param>
        /// <param name="msgHandler"></param>
        /// <param name="dataTypes"></param>
        private void VerifyMeterModel(Frame frame, MsgHandler msgHandler, ArrayList dataTypes)
        {
            if (_nameArray.ContainsKey("Device"))
            {
                // The cast needs the Device tag to hold a string or null.
                string deviceName = (string)frame.ValueArray[_nameArray["Device"]];

                string msg;

                // Send the device name message
                if (string.IsNullOrEmpty(deviceName))
                {
                    msg = "The device name could not be read.";

                    msgHandler.Send(new DiagnosticMsg(MsgType.Fatal, msg));
                }
                else
                {
                    msg = "Connected meter device \"" + deviceName + "\" detected.";

                    msgHandler.Send(new DiagnosticMsg(MsgType.Informative, msg));
                }

                // Check that the name collected agrees with the current settings model
                if (!string.IsNullOrEmpty(deviceName) && SharedSettings.Instance.ModelLoaded)
                {
                    var settings = SharedSettings.Instance.ActiveSettingsModel;

                    // send the device name to the DSMs
                    try
                    {
                        SendDeviceNote(frame, dataTypes);
                    }
                    catch (Exception ex)
                    {
                        Diagnostic.Send(new DiagnosticMsg(MsgType.Critical, "VerifyMeterModel.SendNote: " + ex.Message, ex));
                    }

                    // Send the connection warning
                    var meterModel = Helper.GetMeterModel(settings.PMMeterModel);

                    // If the configured model is not found the device is accepted. A match is by
                    // substring, so a supported name contained in the device name passes.
                    var validName = meterModel?.SupportedModels.Any(
                        meterModelSupportedModel => deviceName.Contains(meterModelSupportedModel)) ?? true;

                    if (!validName)
                    {
                        msg = "The connected meter device \"" + deviceName +
                              "\" does not match the selected setting \"" + settings.PMMeterModel + "\".";

                        msgHandler.Send(new DiagnosticMsg(MsgType.Fatal, msg));
                    }
                }
            }
        }

        /// <summary>
        /// Sends the device and firmware values as a diagnostic note table. A listed tag whose
        /// value is null throws on ToString, and the caller logs that as critical.
        /// </summary>
        private static void SendDeviceNote(Frame frame, IList dataTypes)
        {
            // create a note with the settings name
            DataTable dt = new DataTable(){Locale = CultureInfo.InvariantCulture};
            dt.Columns.Add("DeviceModel", typeof(string));
            dt.Columns.Add("DeviceData", typeof(string));

            // fill in the gaps from the data types
            DataRow dr = dt.NewRow();

            DeviceModel dModel = new DeviceModel();

            for (int i = 0; i < dataTypes.Count; ++i)
            {
                TagMetaData metaData = (TagMetaData)dataTypes[i];

                switch (metaData.Name)
                {
                    case "Device":
                        dModel.Device = frame.ValueArray[i].ToString();
                        break;

                    case "Firmware1":
                        dModel.Firmware1 = frame.ValueArray[i].ToString();
                        break;
                    case "Firmware2":
                        dModel.Firmware2 = frame.ValueArray[i].ToString();
                        break;
                    case "Firmware3":
                        dModel.Firmware3 = frame.ValueArray[i].ToString();
                        break;
                    case "Firmware4":
                        dModel.Firmware4 = frame.ValueArray[i].ToString();
                        break;

                    case "Firmware5":
                        dModel.Firmware5 = frame.ValueArray[i].ToString();
                        break;
                    case "Firmware6":
                        dModel.Firmware6 = frame.ValueArray[i].ToString();
                        break;
                    case "Firmware7":
                        dModel.Firmware7 = frame.ValueArray[i].ToString();
                        break;
                    case "Firmware8":
                        dModel.Firmware8 = frame.ValueArray[i].ToString();
                        break;

                    case "CommBootVersion":
                        dModel.CommBootVersion = frame.ValueArray[i].ToString();
                        break;

                    case "CommRunTimeVersion":
                        dModel.CommRunTimeVersion = frame.ValueArray[i].ToString();
                        break;

                    case "DSPBootVersion":
                        dModel.DSPBootVersion = frame.ValueArray[i].ToString();
                        break;

                    case "DSPRunTimeVersion":
                        dModel.DSPRunTimeVersion = frame.ValueArray[i].ToString();
                        break;

                    default:
                        break;
                }
            }


            dr["DeviceModel"] = dModel.Device;
            // The full model goes out as JSON in one column, so receivers parse DeviceData rather
            // than fixed columns.
            dr["DeviceData"] = JsonConvert.SerializeObject(dModel);

            dt.Rows.Add(dr);

            // Rows are marked unchanged before the table is converted and sent.
            dt.AcceptChanges();

            Table table = (Table)dt;
            table.Class = "Diagnostic";
            table.Name = "DeviceModel";
            table.Type = "Note";
            table.Operation = "Detected";

            MessageManager.Send(table);
        }

        /// <summary>
        /// Initializes the Scheduler class with the Reader, Event Handler, Data Types, and alert system type.
        /// </summary>
        /// <param name="reader"></param>
        /// <param name="handler"></param>
        /// <param name="dataTypes"></param>
        /// <param name="alertSystemType"></param>
        public void Initialize(ModBusReader reader, EventHandler handler, IEnumerable dataTypes, bool alertSystemType)
        {
            if (dataTypes == null)
            {
                throw new ArgumentNullException("dataTypes");
            }

            // Each element must be a TagMetaData or the cast throws. Clones protect the scheduler
            // from later edits by the caller. Calling Initialize twice appends the tags again
            // rather than replacing them.
            foreach (TagMetaData data in dataTypes)
            {
                _dataTypes.Add(data.Clone());
            }

            _reader = reader;
            _handler = handler;
            _alertSystemType = alertSystemType;
        }

        /// <summary>
        /// Starts the Reader Thread (ReaderThread) and the Scheduler Timer (OnTimerEvent)
        /// </summary>
        public void Start()
        {
            // One reader thread per instance; Stop clears _thread so Start can run again.
            if (_thread != null)
            {
                throw new NexusException("Thread already started.");
            }

            _thread = new Thread(ReaderThread);
            _thread.Name = "Scheduler";

            _timer = new System.Timers.Timer();
            _timer.Elapsed += OnTimerEvent;
            _timer.Interval = _period;
            _timer.AutoReset = true;
            _timer.Enabled = true;

            // Subscribed before the thread starts so the first frame already has a listener.
            ReaderEvent += _handler;
            _thread.Start();
        }

        /// <summary>
        /// Stops the timer, resets the shared event and interrupts the Scheduler.ReaderThread until it exits.
        /// </summary>
        public void Stop()
        {
            if (_timer != null)
            {
                _timer.Enabled = false;
                _timer = null;
                // Drops a pending tick so a restarted thread does not read at once on a stale
                // signal.
                _event.Reset();
            }

            if (_thread != null)
            {
                Diagnostic.Send(new DiagnosticMsg(MsgType.Informative, "Stopping Scheduler Engine."));

                // Ask the Engine to die.  It will, the next time it is exiting a thread.sleep
                _thread.Interrupt();

                // Wait for the thread to exit before exiting.  We do not want a relay engine and a
                // scheduler engine executing at the same time.
                while (!_thread.Join(1000))
                {
                    // If the thread is sleeping, trying to interrupt it again.  It will exit the next time it calls sleep.
                    _thread.Interrupt();
                }

                Diagnostic.Send(new DiagnosticMsg(MsgType.Informative, "Scheduler Engine Stopped."));

                _thread = null;
            }

            // Unsubscribing after the join means no frame reaches the handler after Stop returns.
            ReaderEvent -= _handler;
        }

        // This method will be called when the specified amount of time is elapsed (_period)
        // It sets the event so that the ReaderThread executes one more read inside the while loop.
        private void OnTimerEvent(object source, ElapsedEventArgs e)
        {
            _event.Set();       // sets the event so that ReaderThread performs the next loop, waiting for events
        }

        /// <summary>
        ///  Disposes the _timer and _event variables.
        /// </summary>
        public void Dispose()
        {
            Dispose(true);
        }

        /// <summary>
        /// Disposal does not stop the thread; call Stop first, because the loop waits on _event
        /// after it is closed.
        /// </summary>
        private void Dispose(bool disposing)
        {
            if (disposing)
            {
                if (_timer != null)
                {
                    _timer.Dispose();
                    _timer = null;
                }
                if (_event != null)
                {
                    _event.Close();
                    _event = null;
                }
            }
        }
    }
}

/*
 * Polls configured energy meters on a background thread and copies their latest readings into data
 * frames as named tags. Configure turns table rows into meters keyed by insertion index. Start
 * hands off to a BackgroundWorker that launches a dedicated reader thread, which samples every
 * meter once per interval and caches each successful reading under the meter's key.
 * AddCurrentValues reads that cache and writes four values per meter into a frame, choosing tag
 * names by meter type, and Stop interrupts the reader through a second worker. The meter and
 * reading dictionaries are shared between the reader thread and callers of Configure and
 * AddCurrentValues.
 */
using System;
using System.Net;
using System.Threading;
using System.ComponentModel;
using System.Collections.Generic;
using System.Data;


namespace Nexus
{
	/// <summary>
	/// EnergyMonitoringModule sequences the operations of the 
    /// Energy Monitoring communications
	/// </summary>
	public class EnergyMonitoringModule
	{
		//==========================================================
		// Start Singleton
		//==========================================================

		static private EnergyMonitoringModule _instance;
		/// <summary>
		/// Single, private instance of the Energy Metering module.
		/// </summary>
		/// <returns></returns>
		static public EnergyMonitoringModule Instance
		{
			get
			{
				// Created on first access; the constructor is private, so this getter is the only
				// way to obtain the module.
				if (_instance == null)
				{
					_instance = new EnergyMonitoringModule();
				}

				return _instance;
			}
		}

		//==========================================================
		// End Singleton
		//==========================================================

        private Dictionary<int, EnergyMeter> _enabledMeters;
        /// <summary>
        /// Last reading per meter key, filled by the reader thread. A key stays absent until that
        /// meter's first successful Read, so AddCurrentValues skips meters that have never
        /// answered.
        /// </summary>
        private Dictionary<int, object[]> _currentValues;
		private BackgroundWorker _threadStart;
		private BackgroundWorker _threadStop;
		private Thread _thread;
		/// <summary>
		/// Set true on the start worker just before the reader thread starts, and cleared by
		/// ReadStop or by the reader itself on any exception; the reader loop runs only while it
		/// stays true.
		/// </summary>
		private bool _running;
        /// <summary>
        /// Sampling period in seconds, replaced by Configure.
        /// </summary>
        private int _timeInterval = 60;
        /// <summary>
        /// MinValue makes the first elapsed-time check in ReadThread pass at once, so the first
        /// sample is taken as soon as the thread runs.
        /// </summary>
        private DateTime _lastSample = DateTime.MinValue;

        //--------------------------------------------------------------

		/// <summary>
        /// EnergyMonitoringModule Constructor
		/// </summary>
        private EnergyMonitoringModule()
		{
            this._enabledMeters = new Dictionary<int, EnergyMeter>();
            this._currentValues = new Dictionary<int, object[]>();
			// Start and stop run on separate BackgroundWorkers so callers return at once, even
			// though stopping can block for up to the Join timeout in ReadStop.
			this._threadStart = new BackgroundWorker();
			this._threadStart.DoWork += new DoWorkEventHandler(this.ThreadStart_DoWork);			
			this._threadStop = new BackgroundWorker();			
			this._threadStop.DoWork += new DoWorkEventHandler(this.ThreadStop_DoWork);	
		}

        /// <summary>
        /// Start the communication module
        /// </summary>
        public void Start()
        {
            // Ignored while already running or while an earlier start request is still in
            // progress.
            if (!_running && !_threadStart.IsBusy)
            {
                _threadStart.RunWorkerAsync();
            }
        }

        /// <summary>
        /// Stop the the communication module
        /// </summary>
        public void Stop()
        {
            // Ignored when not running or when a stop is already in progress; the running flag
            // itself is cleared inside ReadStop.
            if (_running && !_threadStop.IsBusy)
            {
                _threadStop.RunWorkerAsync();
            }
        }

        //--------------------------------------------------------------

		/// <summary>
		/// The BackgroundWorker object that will start communication.
		/// </summary>
		/// <param name="sender"></param>
		/// <param name="e"></param>
		private void ThreadStart_DoWork(object sender, DoWorkEventArgs e)
		{
			this.ReadStart();
		}

		/// <summary>
		/// The BackgroundWorker object that will stop communication.
		/// </summary>
		/// <param name="sender"></param>
		/// <param name="e"></param>
		private void ThreadStop_DoWork(object sender, DoWorkEventArgs e)
		{		
			this.ReadStop();	
		}

       /// <summary>
        /// Start the reading module
        /// </summary>
        private void ReadStart()
        {
            // A Thread object cannot be started twice. A fresh thread is created unless the current
            // one has never been started.
            if (this._thread == null || this._thread.ThreadState != ThreadState.Unstarted)
            {
                this._thread = new Thread(new ThreadStart(this.ReadThread));
                this._thread.Name = "EnergyModule Reader Thread";
            }
                
            // The flag must be true before Start, otherwise the new thread could see false and
            // leave its loop at once.
            this._running = true;
            this._thread.Start();
        }

        /// <summary>
        /// Stop the reading module
        /// </summary>
        private void ReadStop()
        {
            if (this._thread != null)
            {
                // Interrupt wakes the reader out of Thread.Sleep with ThreadInterruptedException,
                // whose handler ends the loop; Join then waits at most 5000 ms for the thread to
                // exit before the reference is dropped.
                this._thread.Interrupt();
                this._thread.Join(5000);

                this._running = false;
                this._thread = null;
            }
        }

        /// <summary>
        /// ReadThread delegate
        /// </summary>
        private void ReadThread()
        {
            while (this._running)
            {
                try
                {
                    //Add a new sample on interval
                    if ((DateTime.UtcNow - this._lastSample).TotalSeconds >= this._timeInterval)
                    {
                        foreach (int key in this._enabledMeters.Keys)
                        {
                            // A meter whose Read returns false keeps its previously cached values.
                            if (this._enabledMeters[key].Read())
                            {
                                //Add value to existing element
                                if (!this._currentValues.ContainsKey(key))
                                {
                                    this._currentValues.Add(key, this._enabledMeters[key].CurrentValues);
                                }
                                else
                                {
                                    this._currentValues[key] = this._enabledMeters[key].CurrentValues;
                                }
                            }
                        }
                        // The timestamp is taken after all meters are read, so the time spent
                        // reading adds to the gap between samples.
                        this._lastSample = DateTime.UtcNow;
                    }
                    // Example with an interval of 60: after a sample at t the check stays false
                    // until t+60 s, and because of this 500 ms pause the next sample starts up to
                    // about half a second later.
                    Thread.Sleep(500);
                }
                catch (ThreadInterruptedException)
                {
                    // Raised when ReadStop interrupts the thread; clearing the flag ends the loop.
                    this._running = false;
                }
                catch (Exception ex)
                {
                    // Any other failure also stops the loop, so a single exception from a meter
                    // read ends sampling until Start is called again.
                    this._running = false;
                    Diagnostic.Send(new DiagnosticMsg(ex.Message, ex));
                }

            }
        }

        /// <summary>
        /// Configure EnergyMonitoring solution
        /// </summary>
        /// <param name="meters">Array of defined enrgy meters configured for this solution</param>
        /// <param name="interval">Interval to read energu meters in seconds</param>
        public void Configure(DataTable meters, int interval)
        {
            // The interval is stored as given, in seconds; meters are added to the existing set,
            // not replacing it.
            this._timeInterval = interval;
            foreach (DataRow row in meters.Rows)
            {
                // Each row becomes one meter; a failure in any field below discards this meter and
                // moves on to the next row.
                EnergyMeter energyMeter = new EnergyMeter();
                try
                {
                    energyMeter.IPAddress = IPAddress.Parse(row["IPAddress"].ToString());
                    energyMeter.Port = Convert.ToInt32(row["Port"]);
                    // Nexus1250 is the default. The Shark checks run only when the IsShark200
                    // column is non-null, and IsShark100S is consulted only then. When both flags
                    // are true, Shark100S wins because it is assigned last, and an unreadable
                    // IsShark100S value is swallowed by the empty catch, leaving false.
                    energyMeter.MeterType = EnergyMeterType.Nexus1250;
                    if (row["IsShark200"] != DBNull.Value)
                    {
                        bool isShark200 = Convert.ToBoolean(row["IsShark200"]);
                        bool isShark100S = false;
                        try {
                            if (row["IsShark100S"] != DBNull.Value)
                            {
                                isShark100S = Convert.ToBoolean(row["IsShark100S"]);
                            }
                        }
                        catch { }
                        if (isShark200)
                        {
                            energyMeter.MeterType = EnergyMeterType.Shark200;
                        }
                        if (isShark100S)
                        {
                            energyMeter.MeterType = EnergyMeterType.Shark100S;
                        }
                    }
                    energyMeter.Id = Convert.ToInt32(row["Id"]);
                    // The key is the current count, so keys run 0, 1, 2 in the order meters are
                    // added, and rows with the same Id or address still get distinct keys.
                    // Example: with three meters already configured, the next one gets key 3.
                    this._enabledMeters.Add(this._enabledMeters.Count, energyMeter);    //increment to support more than one value from one sensor...
                }
                catch (Exception ex)
                {
                    try
                    {
                        // Disposes the half-built meter before reporting. If disposing or reading
                        // the address for the message throws, a generic message is sent instead.
                        energyMeter.Dispose();
                        Diagnostic.Send(new DiagnosticMsg(string.Format("Could not configure Energy Meter at IP Address: {0}", row["IPAddress"]), ex));
                    }
                    catch (Exception ex2)
                    {
                        Diagnostic.Send(new DiagnosticMsg("Unable to configure one of the Energy Meters", ex2));
                    }
                }
            }
        }

        /// <summary>
        /// Add current values and assign to data frame
        /// </summary>
        /// <param name="frame">reference to created frame</param>
        public void AddCurrentValues(ref Frame frame)
        {
            // Shark and Nexus meters use different tag prefixes, and {0} is filled with the meter
            // Id. Example: a Shark200 with Id 3 writes EMM_Shark_kWh3, EMM_Shark_kVARh3,
            // EMM_Shark_kW3 and EMM_Shark_kVAR3.
            string NexusKwhTag = "EMM_Shark_kWh{0}";
            string NexuskVARhTag = "EMM_Shark_kVARh{0}";
            string NexuskVARTag = "EMM_Shark_kVAR{0}";
            string NexuskWTag = "EMM_Shark_kW{0}";
            string NexusKwhTag_nexus= "EMM_Nexus_kWh{0}";
            string NexuskVARhTag_nexus = "EMM_Nexus_kVARh{0}";
            string NexuskVARTag_nexus = "EMM_Nexus_kVAR{0}";
            string NexuskWTag_nexus = "EMM_Nexus_kW{0}";

            foreach (int key in this._enabledMeters.Keys)
            {
                try
                {
                    string KwhTag = NexusKwhTag_nexus;
                    string kVARhTag = NexuskVARhTag_nexus;
                    string kWTag = NexuskWTag_nexus;
                    string kVARTag = NexuskVARTag_nexus;
                    if (this._enabledMeters[key].MeterType == EnergyMeterType.Shark100S || this._enabledMeters[key].MeterType == EnergyMeterType.Shark200)    //if shark, change tags
                    {
                        KwhTag = NexusKwhTag;
                        kVARhTag = NexuskVARhTag;
                        kWTag = NexuskWTag;
                        kVARTag = NexuskVARTag;
                    }
                    KwhTag = string.Format(KwhTag, this._enabledMeters[key].Id);
                    kVARhTag = string.Format(kVARhTag, this._enabledMeters[key].Id);
                    kWTag = string.Format(kWTag, this._enabledMeters[key].Id);
                    kVARTag = string.Format(kVARTag, this._enabledMeters[key].Id);
                    // Meters without a cached reading add no tags to the frame.
                    if (this._currentValues.ContainsKey(key))
                    {
                        // Indexes 0 to 3 of the cached array map to kWh, kVARh, kW and kVAR. Shark
                        // values are unboxed directly as double, so any other boxed type throws
                        // InvalidCastException, which is reported below.
                        if (this._enabledMeters[key].MeterType == EnergyMeterType.Shark100S || this._enabledMeters[key].MeterType == EnergyMeterType.Shark200)
                        {
                            frame[KwhTag] = (double)this._currentValues[key][0];
                            frame[kVARhTag] = (double)this._currentValues[key][1];
                            frame[kWTag] = (double)this._currentValues[key][2];
                            frame[kVARTag] = (double)this._currentValues[key][3];
                        }
                        else //Nexus MFT
                        {
                           // Nexus energy totals become UInt64 and powers double; Convert.ToUInt64
                           // rounds fractional values and throws OverflowException on negatives.
                           frame[KwhTag] = Convert.ToUInt64(this._currentValues[key][0]);
                           frame[kVARhTag] = Convert.ToUInt64(this._currentValues[key][1]);
                           frame[kWTag] = Convert.ToDouble(this._currentValues[key][2]);
                           frame[kVARTag] = Convert.ToDouble(this._currentValues[key][3]);
                        }                             
                    }
                }
                catch (Exception ex)
                {
                    // Errors are handled per meter, and the loop continues with the next one.
                    Diagnostic.Send(new DiagnosticMsg("Unable to assign value to frame from energy monitoring module", ex));
                }
            }
        }
	}
}

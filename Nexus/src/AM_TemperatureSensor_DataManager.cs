/*
 * Keeps the latest temperature for each sensor number, updated from the connection manager's
 * status-change events, plus a map from sensor id to variable name loaded from the model's
 * settings. Configure fills the map, sets a zero read for each mapped sensor, then passes the
 * settings' address and port to the connection. Start and Stop act on the connection directly.
 * Reset works only after Configure and runs stop, zero-all-reads and start on a background worker.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Data;

namespace Nexus
{
    public class AM_TemperatureSensor_DataManager
    {
        #region Class Members

        private static AM_TemperatureSensor_DataManager _instance;
        /// <summary>
        /// Sensor number to last temperature. Unmapped sensors also get entries once a sample for
        /// them arrives.
        /// </summary>
        private Dictionary<Int16, Int16> _currentReads;
        private Dictionary<Int16, String> _variablesMap;
        private Boolean _configured;
        private BackgroundWorker _restartThread;

        #endregion

        #region Properties

        public static AM_TemperatureSensor_DataManager Instance
        {
            get
            {
                if (_instance == null)
                {
                    _instance = new AM_TemperatureSensor_DataManager();
                }

                return _instance;
            }
        }

        public Dictionary<Int16, Int16> CurrentRead
        {
            get
            {
                return _currentReads;
            }
        }

        public Dictionary<Int16, String> VariablesMapping
        {
            get { return _variablesMap; }
        }

        public Boolean Configured
        {
            get { return _configured; }
        }

        public Boolean Running
        {
            get
            {
                return AM_TemperatureSensors_ConnectionManager.Instance.Running;
            }
        }

        #endregion

        #region Constructors

        private AM_TemperatureSensor_DataManager()
        {
            _currentReads = new Dictionary<Int16, Int16>();
            _variablesMap = new Dictionary<Int16, String>();
            // Subscribing here means reads are recorded as soon as Instance is first touched, even
            // before Configure.
            AM_TemperatureSensors_ConnectionManager.Instance.StatusChanged += new OnStatusChanged(AM_TemperatureSensor_Manager_Status_Changed);
            _restartThread = new BackgroundWorker();
            _restartThread.WorkerSupportsCancellation = false;
            _restartThread.DoWork += new DoWorkEventHandler(RestartTread_DoWork);
        }

        #endregion

        #region Events Handling

        private void RestartTread_DoWork(object sender, DoWorkEventArgs e)
        {
            try
            {
                // Stopping before zeroing keeps incoming samples from overwriting the cleared
                // values until the restart; any exception is reported as an informative diagnostic
                // instead of leaving the worker.
                AM_TemperatureSensors_ConnectionManager.Instance.Stop();
                ClearReadsDictionary();
                AM_TemperatureSensors_ConnectionManager.Instance.Start();
            }
            catch (Exception ex)
            {
                Diagnostic.Send(new DiagnosticMsg(MsgType.Informative, ex.Message, ex));
            }
        }

        private void ClearReadsDictionary()
        {
            // Keys are copied first because assigning through the indexer while enumerating Keys
            // can invalidate the enumerator.
            Int16[] keys = new Int16[_currentReads.Keys.Count];
            _currentReads.Keys.CopyTo(keys, 0);

            foreach (Int16 key in keys)
            {
                _currentReads[key] = 0;
            }
        }

        private void AM_TemperatureSensor_Manager_Status_Changed(object sender, EventArgs args)
        {

            // Only this status carries a sample. For example, sensor 3 reporting 215 sets entry 3
            // to 215, adding it if absent.
            if (AM_TemperatureSensors_ConnectionManager.Instance.LastStatus == "Data Retrieved")
            {
                AM_TemperatureSensor sensorData = AM_TemperatureSensors_ConnectionManager.Instance.LastSample;
                if (!_currentReads.ContainsKey(sensorData.SensorNumber))
                {
                    _currentReads.Add(sensorData.SensorNumber, sensorData.Temperature);
                }
                else
                {
                    _currentReads[sensorData.SensorNumber] = sensorData.Temperature;
                }
            }

        }

        #endregion

        #region Methods

        public void Configure(Model model)
        {
            foreach (DataRow row in model.Settings.SensorVariables.Tables["AM_TemperatureSensor_Variables"].Rows)
            {
                // For duplicate SensorId rows the first row wins, and the map is never cleared, so
                // a repeated Configure keeps earlier names.
                if (!_variablesMap.ContainsKey(Convert.ToInt16(row["SensorId"])))
                {
                    _variablesMap.Add(Convert.ToInt16(row["SensorId"]), row["VariableName"].ToString());
                }
            }
            // For example, map {1,2} with reads {2:180, 5:190} yields {2:0, 5:190, 1:0}; unmapped
            // entries keep their values.
            foreach (Int16 key in _variablesMap.Keys)
            {
                if (_currentReads.ContainsKey(key))
                {
                    _currentReads[key] = 0;
                }
                else
                {
                    _currentReads.Add(key, 0);

                }
            }

            AM_TemperatureSensors_ConnectionManager.Instance.Configure(model.Settings.RabbitIPAddress, model.Settings.RabbitPort);

            _configured = true;
        }

        public void Start()
        {
            AM_TemperatureSensors_ConnectionManager.Instance.Start();
        }

        public void Stop()
        {
            AM_TemperatureSensors_ConnectionManager.Instance.Stop();
        }

        public void Reset()
        {
            // A Reset arriving while a restart is still running is dropped, not queued.
            if (_configured && !_restartThread.IsBusy)
            {
                _restartThread.RunWorkerAsync();
            }
        }

        #endregion

    }
}

/*
 * Runs the application's main window. The constructor binds the diagnostics list and the
 * network-quality labels to Diagnostic. Load starts the internal Modbus slave, a Remoting TCP
 * channel with four singleton services, the relay services on a background thread, and the mail,
 * CamaraUploadProcessor, energy and sensor modules. It can then start the engine. The engine gets
 * the model and ReadyForShutDown as a callback, which restarts it on the UI thread when settings
 * were saved while it ran. The menu dialogs edit deep copies, and OK assigns and saves them.
 * Closing stops the engine first, then each service.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Configuration;
using System.Runtime.Remoting;
using System.Runtime.Remoting.Channels;
using System.Runtime.Remoting.Channels.Tcp;
using System.Runtime.Serialization.Formatters;
using System.Threading;
using System.Windows.Forms;
using Nexus.Modbus;

namespace Nexus
{
    /// <summary>
    /// The main window: the diagnostics list, the network-quality figures, the Configure menu and the
    /// engine's Start and Stop. It starts the internal Modbus slave, the Remoting endpoints and the
    /// background services when it loads, and stops them when it closes.
    /// </summary>
    public partial class MainForm : Form
    {
        private readonly Model _model;
        private readonly RelayServerFileUpload _fileUpload = new RelayServerFileUpload();
        private IEngine _engine;
        private TcpChannel _channel;
        /// <summary>
        /// Set on the relay thread only after every relay step succeeds. Closing stops the file
        /// upload and PublicDiagnostic only when it is set.
        /// </summary>
        private bool _relayStarted;

        /// <summary>
        /// Set when settings are saved while the engine runs: the engine reads its settings only in
        /// Start, so it is restarted at the next end of heat.
        /// </summary>
        private volatile bool _restartNeeded;

        public MainForm(Model model)
        {
            _model = model;
            InitializeComponent();

            Diagnostic.Control(lstDiagnostics);
            Diagnostic.RegisterLabel("LongestDelayCurrent", lblLongestDelayCurrent);
            Diagnostic.RegisterLabel("LongestDelayMax", lblLongestDelayMax);
            Diagnostic.RegisterLabel("LongestDelayMaxTimestamp", lblLongestDelayMaxTimestamp);
            Diagnostic.RegisterLabel("GeneralScanTime", lblGeneralScanTime);
            Diagnostic.RegisterLabel("SampleLostCurrent", lblSampleLostCurrent);
            Diagnostic.RegisterLabel("SampleLostPX1Current", lblSampleLostPX1Current);
            chkAutoScroll.Checked = SharedSettings.Instance.AutoScroll;
        }

        /// <summary>
        /// True from a successful Start until StopEngine, because _engine is assigned only after
        /// engine.Start returns.
        /// </summary>
        public bool EngineRunning => _engine != null;

        /// <summary>
        /// Saves the model with the live settings.
        /// </summary>
        public void SaveSettings()
        {
            _model.Save();
            // Also clears the flag when no engine runs, since the next StartEngine reads the saved
            // settings anyway.
            _restartNeeded = EngineRunning;
            if (_restartNeeded)
            {
                Diagnostic.Send(new DiagnosticMsg(MsgType.Informative, "Settings saved; the running engine applies them when it restarts at the next end of heat.", null));
            }
        }

        public void StartEngine()
        {
            // A second start while running does nothing, so neither AutoStart nor the menu can
            // create two engines.
            if (_engine != null)
            {
                return;
            }

            // The engine class is chosen anew on each start, including the restart after a
            // settings change.
            IEngine engine = DigitArcValidator.Instance.IsDigitArc ? new EngineDigitArc() : new EngineProd();
            engine.SetParameters(_model, ReadyForShutDown);
            try
            {
                engine.Start();
                // Assigned only after Start succeeds. A failed start leaves the form stopped with
                // Start still enabled. The restart flag is cleared because the new engine has read
                // the latest settings.
                _engine = engine;
                _restartNeeded = false;
                Diagnostic.Send(new DiagnosticMsg(MsgType.Informative, "Engine started.", null));
            }
            catch (Exception ex)
            {
                Diagnostic.Send(new DiagnosticMsg(MsgType.Critical, "Engine could not start: " + ex.Message, ex));
            }
            // Runs whether the start succeeded or failed, so the menu always matches _engine.
            UpdateEngineMenu();
        }

        public void StopEngine()
        {
            if (_engine == null)
            {
                return;
            }

            _engine.Stop();
            _engine = null;
            Diagnostic.Send(new DiagnosticMsg(MsgType.Informative, "Engine stopped.", null));
            UpdateEngineMenu();
        }

        /// <summary>
        /// Called by the engine's calculator after each end of heat, on the engine's thread.
        /// </summary>
        private void ReadyForShutDown()
        {
            // Read on the engine's thread. The field is volatile so this sees a write made on the
            // UI thread by SaveSettings.
            if (_restartNeeded)
            {
                // BeginInvoke posts the stop and start to the UI thread, which owns _engine and
                // the menus. The engine's thread then returns from this callback without waiting
                // for them.
                BeginInvoke(new MethodInvoker(() =>
                {
                    Diagnostic.Send(new DiagnosticMsg(MsgType.Informative, "Restarting the engine to apply the new settings.", null));
                    StopEngine();
                    // On success StartEngine clears _restartNeeded, so the next end of heat does
                    // not restart again.
                    StartEngine();
                }));
            }
        }

        private void UpdateEngineMenu()
        {
            mnuStart.Enabled = _engine == null;
            mnuStop.Enabled = _engine != null;
        }

        private void MainForm_Load(object sender, EventArgs e)
        {
            SettingsModel settings = _model.Settings;

            // The internal Modbus slave listens on the port from the loaded settings and is
            // started before the remote endpoints.
            ModbusServerManager.Instance.Start(settings.InternalModbusPort);
            RegisterRemoting();

            // Runs off the UI thread so the form shows while the licence key is awaited. As a
            // background thread it does not keep the process alive at exit.
            new Thread(StartRelayServices) { IsBackground = true, Name = "Licence check" }.Start();
            RelayMailServer.Instance.Start();
            CamaraUploadProcessor.Instance.Start();
            if (settings.EnergyMetersEnabled)
            {
                // Only the first table of EnergyMeters is given to the module.
                EnergyMonitoringModule.Instance.Configure(settings.EnergyMeters.Tables[0], settings.EnergyMetersInterval);
                EnergyMonitoringModule.Instance.Start();
            }
            if (settings.RabbitEnabled)
            {
                AM_TemperatureSensor_DataManager.Instance.Configure(_model);
                AM_TemperatureSensor_DataManager.Instance.Start();
            }

            UpdateEngineMenu();
            // AutoStart runs last, after every service has been started and the menu set.
            if (settings.AutoStart)
            {
                StartEngine();
            }
        }

        /// <summary>
        /// One TCP channel serves the latest frame ("Nexus"), heat updates ("DataUpdate"), the tables
        /// other modules relay ("RelayServer") and the subject their observers attach to ("Subject").
        /// </summary>
        private void RegisterRemoting()
        {
            try
            {
                // The port comes from the RemotingPort app setting, or 8085 when it is absent. A
                // value that is not a number throws here and is reported below.
                IDictionary properties = new Hashtable { ["name"] = "Nexus", ["port"] = Convert.ToInt32(ConfigurationManager.AppSettings["RemotingPort"] ?? "8085") };
                // Full deserialization lets clients pass object references, such as the IObserver
                // given to MessageManager.Attach; the Low level would reject them.
                BinaryServerFormatterSinkProvider provider = new BinaryServerFormatterSinkProvider { TypeFilterLevel = TypeFilterLevel.Full };
                _channel = new TcpChannel(properties, new BinaryClientFormatterSinkProvider(), provider);
                ChannelServices.RegisterChannel(_channel, false);
                // Singleton mode has one server object per URI serve every client.
                RemotingConfiguration.RegisterWellKnownServiceType(typeof(RemoteObject), "Nexus", WellKnownObjectMode.Singleton);
                RemotingConfiguration.RegisterWellKnownServiceType(typeof(DataUpdateProxy), "DataUpdate", WellKnownObjectMode.Singleton);
                RemotingConfiguration.RegisterWellKnownServiceType(typeof(RelayAccessServer), "RelayServer", WellKnownObjectMode.Singleton);
                RemotingConfiguration.RegisterWellKnownServiceType(typeof(MessageManager), "Subject", WellKnownObjectMode.Singleton);
            }
            catch (Exception ex)
            {
                // A failure stops the registration of the services after it, but the rest of the
                // load still runs.
                Diagnostic.Send(new DiagnosticMsg(MsgType.Critical, "Remote access could not start: " + ex.Message, ex));
            }
        }

        /// <summary>
        /// The relay client's id and secret come from the licence key; the relay services start only
        /// when it is read. This waits for the key, so it runs off the UI thread.
        /// </summary>
        private void StartRelayServices()
        {
            try
            {
                RelayModel relay = RelayServerHelper.BuildRelayModel(_model.Settings);
                KeyVault.SetModel(relay);
                PublicDiagnostic.Instance.SetModel(relay);
                _fileUpload.SetModel(relay, _model.Settings);
                PublicDiagnostic.Instance.Start();
                _fileUpload.Start();
                _relayStarted = true;
            }
            catch (Exception ex)
            {
                Diagnostic.Send(new DiagnosticMsg(MsgType.Critical, "Relay services not started: " + ex.Message, ex));
            }
        }

        private void MainForm_FormClosing(object sender, FormClosingEventArgs e)
        {
            // The engine stops before the services and the Modbus slave it may use.
            StopEngine();
            if (_relayStarted)
            {
                _fileUpload.Stop();
                PublicDiagnostic.Instance.Stop();
            }
            RelayMailServer.Instance.Stop();
            CamaraUploadProcessor.Instance.Stop();
            EnergyMonitoringModule.Instance.Stop();
            AM_TemperatureSensor_DataManager.Instance.Stop();
            ModbusServerManager.Instance.Stop();
            if (_channel != null)
            {
                // Unregistering the channel releases its TCP port.
                ChannelServices.UnregisterChannel(_channel);
            }
            // Detaches the diagnostics list from Diagnostic before the form's controls are
            // disposed.
            Diagnostic.Control(null);
        }

        private void mnuStart_Click(object sender, EventArgs e) => StartEngine();

        private void mnuStop_Click(object sender, EventArgs e) => StopEngine();

        /// <summary>
        /// The dialogs edit copies, so Cancel leaves the model as it was; what they change is saved.
        /// </summary>
        private void mnuSettings_Click(object sender, EventArgs e)
        {
            using (var dialog = new Settings { Model = _model.Settings.DeepClone() })
            {
                if (dialog.ShowDialog(this) == DialogResult.OK)
                {
                    _model.Settings = dialog.Model;
                    // Both references must point at the new object, because code such as
                    // MessageManager.Send reads the active settings from SharedSettings, not from
                    // the model.
                    SharedSettings.Instance.ActiveSettingsModel = dialog.Model;
                    SaveSettings();
                }
            }
        }

        private void mnuSelectVariables_Click(object sender, EventArgs e)
        {
            // The dialog edits this clone in place, so the same object is assigned back on OK.
            SelectVariablesModel selection = _model.SelectVariables.DeepClone();
            using (var dialog = new SelectVariables
            {
                Model = selection,
                InternalModbusModel = _model.InternalModbusModel,
                ServerName = selection.ServerId,
                OpcServerComputerName = selection.OPCServerComputerName
            })
            {
                if (dialog.ShowDialog(this) == DialogResult.OK)
                {
                    _model.SelectVariables = selection;
                    SaveSettings();
                }
            }
        }

        private void mnuInternalModbus_Click(object sender, EventArgs e)
        {
            using (var dialog = new OPCVarInternalModbusRelationForm())
            {
                // The block list is cloned, while the variable selection is passed as the live
                // object.
                dialog.Initialize(_model.InternalModbusModelList.DeepClone(), _model.SelectVariables);
                if (dialog.ShowDialog(this) == DialogResult.OK)
                {
                    // The setter keeps only the editable blocks as user blocks, so only those
                    // reach Model.Save.
                    _model.InternalModbusModelList = dialog.InternalModbusModel;
                    SaveSettings();
                }
            }
        }

        private void mnuScale_Click(object sender, EventArgs e)
        {
            // The dialog gets the metadata of each matcher tag, in MatcherTags order.
            var tags = new ArrayList();
            foreach (MatcherTag matcher in _model.SelectVariables.MatcherTags)
            {
                tags.Add(matcher.TagMetaData);
            }
            // The category boxes write to the dictionary as they are clicked.
            var categories = new Dictionary<string, bool>(_model.SelectVariables.OpcVariablesCategories);
            using (var dialog = new Scale { TagMetaData = tags, ModelCategories = categories })
            {
                if (dialog.ShowDialog(this) == DialogResult.OK)
                {
                    // On OK the copy edited by the dialog replaces the model's categories; on
                    // Cancel the copy is dropped.
                    _model.SelectVariables.OpcVariablesCategories = categories;
                    SaveSettings();
                }
            }
        }

        private void mnuReadValues_Click(object sender, EventArgs e)
        {
            // Opens a window this form owns without blocking it; each click opens another.
            new FrmActualRead().Show(this);
        }

        private void mnuLMF_Click(object sender, EventArgs e)
        {
            new LMF_MainForm().Show(this);
        }

        private void chkAutoScroll_CheckedChanged(object sender, EventArgs e)
        {
            // Stored in SharedSettings, from which the constructor restores the check box.
            SharedSettings.Instance.AutoScroll = chkAutoScroll.Checked;
        }

        /// <summary>
        /// Switching network quality off clears the longest delay and the lost-sample figures.
        /// </summary>
        private void chkNetworkQuality_CheckedChanged(object sender, EventArgs e)
        {
            if (!chkNetworkQuality.Checked)
            {
                // Both the NetworkDataQuality and the ExecuteCalc figures are reset, so the labels
                // start again from zero when the option is switched back on.
                NetworkDataQuality.resetNQ();
                ExecuteCalc.resetNQ();
            }
        }
    }
}

/*
 * Runs the per-scan calculation pipeline for furnace measurement frames and turns a heat's worth
 * of frames into a summary. The constructor's SetModel builds the calculators and event detectors
 * from a SettingsModel, and Initialize loads the XML tag mapping that configures the
 * FrameStatistics accumulator. Each frame goes through Execute, or through ExecutePX1 when the
 * active settings select PX1. These normalize bits and timestamps, run the calculators in a fixed
 * order, track the watchdog, sample loss, down-day resets and tap-change counts, then feed the
 * accumulator. When _execEOH reports end of heat, the summary is dispatched to storage and
 * services, shared state is reset and the ready-for-shutdown handler is called.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Reflection;
using System.Text;
using System.Xml;

namespace Nexus {
  /// <summary>
  /// Holds state that persists from frame to frame, so a single instance must see the frames of a
  /// heat in order. Both Execute and ExecutePX1 share the same counters, tap changers and
  /// accumulator.
  /// </summary>
  public class ExecuteCalc : IExecute {
    private ExecuteElectrodes _executeElectrodes;
    private ExecuteDelayedUpdates _executeDelayedUpdates;
    private ExecuteDelayedMaterialsUpdate _executeDelayedMaterialsUpdate;
    private ExecEoh _execEOH;
    private ExecFurnace _execFurnace;
    private ExecHeat _execHeat;
    private ExecStages _execStages;
    /// <summary>
    /// Created only in Initialize, at the end of SetModel. Calculate, GetSummary and Reset all
    /// depend on it being built first.
    /// </summary>
    private FrameStatistics StatSummary;
    /// <summary>
    /// Event detectors in the order SetModel adds them. Each one runs on every frame in that order,
    /// and Reset clears only those whose ResetOnEOH is true.
    /// </summary>
    private ArrayList _ExecuteEvents = new ArrayList();
    private DBWriterEventHandler _dBWriterHandler;
    private ReadyForShutDownEventHandler _readyForShutDownHandler;
    /// <summary>
    /// Set while the frame's DownDay flag is true. The first frame with DownDay false after that
    /// clears the lock and triggers Reset, so a run of true frames causes one reset.
    /// </summary>
    bool _downDayLock;
    bool _RMDSServicesEnabled;
    /// <summary>
    /// Starts at construction time, so the first pending-heats call comes at least one interval
    /// after startup. The elapsed time is measured with the wall clock, not frame time.
    /// </summary>
    DateTime _rmdsServicesLastProcess = DateTime.UtcNow;
    /// <summary>
    /// Compared against TotalMinutes, so this value is in minutes. SetModel replaces it with
    /// model.Level2IntervalTimer.
    /// </summary>
    float _rmdsServicesInterval = 180;
    /// <summary>
    /// Raised when the watched value has repeated on enough consecutive frames. See the counting in
    /// Execute.
    /// </summary>
    public event EventHandler WatchDogStuckEvent;
    TapChanger _furnaceTapChanger = new TapChanger();
    TapChanger _reactorTapChanger = new TapChanger();
    TapChanger _substationTapChanger = new TapChanger();
    /// <summary>
    /// Filled with 19 units in the constructor. Unit i in the frame tags TxCare_Unit1 to
    /// TxCare_Unit19 maps to index i-1.
    /// </summary>
    List<TapChanger> _txCareUnits = new List<TapChanger>();

    NetworkDataQuality _networkDataQuality = new NetworkDataQuality(1.0);
    private ExecuteFactor _executeFactor = new ExecuteFactor();
    private ExecuteArcStartCounter _executeArcStartCounter = new ExecuteArcStartCounter();

    /// <summary>
    /// The configured switch for automatic down-day resets. It stays fixed after SetModel and is
    /// used to re-arm _checkForAutoDownDay at each end of heat.
    /// </summary>
    bool _modelCheckForAutoDownDay;

    /// <summary>
    /// Armed per heat. It is cleared once the furnace comes back on or once the off-time threshold
    /// is reached.
    /// </summary>
    bool _checkForAutoDownDay;
    /// <summary>
    /// In minutes, compared against _execTurn.TurnaroundMinutes.
    /// </summary>
    int _autoDownDayTreshold = 180;
    /// <summary>
    /// Marks a pending reset. It is set once the off-time threshold is reached and is consumed on
    /// the first frame with the furnace on.
    /// </summary>
    bool _resetByAutoDownDay;

    bool _furnaceIsDC;
    /// <summary>
    /// Created only for DC furnaces and null otherwise, so every use is guarded by _furnaceIsDC. It
    /// gathers AvgPriI samples over a heat for the DC summary and is cleared in Reset.
    /// </summary>
    List<float> _primaryCurrentDC;

    /// <summary>
    /// Last watchdog value seen. It starts at 0, so a first frame whose watchdog reads 0 counts as
    /// a repeat.
    /// </summary>
    int _previousWatchDogValue;
    int _watchDogConsecutiveErrors;
    /// <summary>
    /// Number of consecutive repeats tolerated before WatchDogStuckEvent is raised.
    /// </summary>
    int _maxConsecutiveErrorsToReconnect = 20;

    /// <summary>
    /// Last secondary voltages seen by the internal watchdog. Only an exact match on all three
    /// phases counts as stuck.
    /// </summary>
    float _previousOpcSecondaryVoltageA;
    float _previousOpcSecondaryVoltageB;
    float _previousOpcSecondaryVoltageC;

    bool _useInternalWatchdog;

    /// <summary>
    /// Shell this instance accounts for on a twin-shell furnace. Frames tagged with another ShellId
    /// are zeroed and their tap changes are not counted.
    /// </summary>
    int _shellId = 1;
    bool _twinShellFurnace;

    bool _enableNexus1252Flicker;
    /// <summary>
    /// Initialize tests each mapping Name with string.Contains against this whole string. Any Name
    /// found inside it is dropped when flicker is disabled, including an empty Name.
    /// </summary>
    readonly string _flickerVariables = "FLK_Inst_Va,FLK_Inst_Vb,FLK_Inst_Vc,FLK_PST_Va,FLK_PST_Vb,FLK_PST_Vc,FLK_PLT_Va,FLK_PLT_Vb,FLK_PLT_Vc";

    /// <summary>
    /// Static, so shared by all instances. These hold the last sample-loss percentages pushed as NQ
    /// values, and resetNQ sets both to zero.
    /// </summary>
    private static double NQSLCurr = 0;
    private static double NQSLPX1Curr = 0;

    // Runtime Model
    public Hashtable _tapRatios;
    private bool _isLMF;
    bool _csvEnableHeatOutput;
    string _csvOutputFolder = string.Empty;

    ExecTurn _execTurn = new ExecTurn();

    bool _systemIsAlert;

    /// <summary>
    /// SetModel runs before the TxCare list is filled and before the delayed updaters exist.
    /// Initialize's Reset does not touch any of them, so this order works.
    /// </summary>
    public ExecuteCalc(
      SettingsModel model, DBWriterEventHandler handler,
      ReadyForShutDownEventHandler readyForShutdownHandler, bool systemIsAlert) {
      _dBWriterHandler = handler;
      _readyForShutDownHandler = readyForShutdownHandler;
      SetModel(model);

      for (int i = 0; i < 19; i++)
        _txCareUnits.Add(new TapChanger());

      // Overrides the value SetModel copied from model.SystemIsAlert, so the constructor argument
      // decides whether Execute returns early.
      _systemIsAlert = systemIsAlert;
      _executeDelayedMaterialsUpdate = new ExecuteDelayedMaterialsUpdate(systemIsAlert);
      _executeDelayedUpdates = new ExecuteDelayedUpdates(systemIsAlert);
    }

    // Runtime Configuration
    private void SetModel(SettingsModel model) {

      // Keys are tap numbers used as int: the foreach below casts them and
      // VM1_CalculatePrimaryCurrent looks them up by int. Values are TapPair objects holding the
      // ratio.
      _tapRatios = TapRatioAdapter.GetHashtable(model.TapRatios.Tables[0]);
      _systemIsAlert = model.SystemIsAlert;

      // Both limits start at 1 and only positive keys are compared. MaxValidNumber becomes the
      // largest positive key, or 1 if there is none, and MinValidNumber stays at 1. For example,
      // keys {0, 3, 12} give 1 and 12. A key that is not an int throws on the cast and leaves the
      // limits unset with a warning.
      if (!SharedSettings.Instance.ActiveSettingsModel.SystemIsPX1) {
        try {
          int max, min;
          max = min = 1;
          foreach (int tapNumber in _tapRatios.Keys) {
            if (tapNumber > 0 && tapNumber > max)
              max = tapNumber;
            if (tapNumber > 0 && tapNumber < min)
              min = tapNumber;
          }
          _furnaceTapChanger.MaxValidNumber = max;
          _furnaceTapChanger.MinValidNumber = min;
        } catch (Exception) {
          Diagnostic.Send(new DiagnosticMsg(MsgType.Warning, "Could not set min and max valid values for Furnace Tap Ratios", (Exception)null));
        }
      }
      // _execFurnace is built first because ExecHeat and ExecStages take it. _execEOH is built
      // before ExecStages, which also receives it.
      _execFurnace = new ExecFurnace(model.IsConSteel, model.ShortCircuitRes, model.ArmDistance, _tapRatios, model.IsDCFurnace, model.SecIACtoDCRatio, model.SystemIsAlert);
      _execHeat = new ExecHeat(_execFurnace, model.NoShifts, model.Shift, model.TwinShellFurnace, model.ShellId, model.SystemIsAlert);
      _executeElectrodes = new ExecuteElectrodes(model.NegateClamps);
      _execEOH = new ExecEoh(model.UseNexusEOH, model.NexusInputsEnabled, model.LMFEnabled, model.SystemIsAlert);
      _execStages = new ExecStages(_dBWriterHandler, _execEOH, _execFurnace, model.HeatStage, model.LMFEnabled, model.SystemIsAlert);

      // Execute Events
      _ExecuteEvents.Add(
      new ExecuteEventStart(_dBWriterHandler, model.SystemIsAlert));
      _ExecuteEvents.Add(
      new ExecuteEventPwrOn(_dBWriterHandler, model.SystemIsAlert));
      _ExecuteEvents.Add(
      new ExecuteEventTapChg(_dBWriterHandler, model.SystemIsAlert));
      _ExecuteEvents.Add(
      new ExecuteEventTempChange(_dBWriterHandler, model.SystemIsAlert));
      _ExecuteEvents.Add(
      new ExecuteEventRoof(_dBWriterHandler, model.SystemIsAlert));
      if (!SharedSettings.Instance.ActiveSettingsModel.SystemIsPX1) {
        _ExecuteEvents.Add(
        new ExecuteEventLance(_dBWriterHandler, model.LanceO2, model.SystemIsAlert));
        _ExecuteEvents.Add(
        new ExecuteEventBurner(_dBWriterHandler, model.BurnerGas, model.SystemIsAlert));
      }
      _ExecuteEvents.Add(
      new ExecuteEventNCC(_dBWriterHandler, model.Pressure, model.SystemIsAlert));
      // The overcurrent, overload and short-circuit events get the tap ratio table and the DC
      // cave-in limits. Overload and short circuit pass 0 where overcurrent passes its configured
      // time.
      _ExecuteEvents.Add(
      new ExecuteEventOverCurrent(_dBWriterHandler,
        model.OverCurrentPercent, model.OverCurrentTime, _tapRatios, model.IsDCFurnace,
        model.DCCaveInHighCurrent,
        model.DCCaveInHighMVAR, model.SystemIsAlert));
      _ExecuteEvents.Add(
      new ExecuteEventOverload(_dBWriterHandler,
        model.OverloadPercent, 0, _tapRatios, model.IsDCFurnace, model.DCCaveInHighCurrent, model.DCCaveInHighMVAR, model.SystemIsAlert));
      _ExecuteEvents.Add(
      new ExecuteEventShortCircuit(_dBWriterHandler,
        model.ShortCircuitPercent, 0, _tapRatios, model.IsDCFurnace, model.DCCaveInHighCurrent, model.DCCaveInHighMVAR, model.SystemIsAlert));

      _ExecuteEvents.Add(
        new ExecuteEventSinglePhasing(_dBWriterHandler, model.IsDCFurnace, model.DCSinglePhasingLowPower, model.DCSinglePhasingHighCurrent, model.SystemIsAlert));

      // Eight custom binary events, numbered 1 to 8.
      for (int i = 1; i <= 8; i++) {
        _ExecuteEvents.Add(new ExecuteCustomBinaryEvent(_dBWriterHandler, i, model.SystemIsAlert));
      }

      // The configured flag and the per-heat arm both start from the same model setting.
      _modelCheckForAutoDownDay = model.Auto_DownDay;
      _checkForAutoDownDay = model.Auto_DownDay;
      _autoDownDayTreshold = model.Auto_DownDayMinutes;

      _RMDSServicesEnabled = model.RMDS_Enabled;
      _rmdsServicesInterval = model.Level2IntervalTimer;

      _furnaceIsDC = model.IsDCFurnace;
      // The list exists only for DC furnaces. Execute and Reset check _furnaceIsDC before touching
      // it.
      if (_furnaceIsDC)
        _primaryCurrentDC = new List<float>();

      _useInternalWatchdog = model.InternalWatchdog;

      _twinShellFurnace = model.TwinShellFurnace;
      _shellId = model.ShellId;

      _enableNexus1252Flicker = model.EnableFlicker;

      _isLMF = model.LMFEnabled;

      _csvEnableHeatOutput = model.EnableHeatOutput;
      _csvOutputFolder = model.CSVOutputFolder;

      // Must come last, because Initialize reads _enableNexus1252Flicker, _isLMF and
      // _execFurnace.IsConSteel, and its Reset uses the calculators built above.
      Initialize();
    }

    // OnScan processing

    private void MakePositiveAngle(Frame frame, string tag) {
      // Adds 360 once to a negative angle, mapping the range (-360, 0) into (0, 360). For example,
      // -30 becomes 330. Non-negative values are left unchanged.
      float angle = Convert.ToSingle(frame[tag], CultureInfo.InvariantCulture);
      if (angle < 0)
        frame[tag] = angle + 360;
    }

    private void CalculateAngles(Frame frame) {
      string[] angles = { "VPAngleAN", "VPAngleBN", "VPAngleCN",
                          "IPAngleA", "IPAngleB", "IPAngleC",
                          "VPAngleAB", "VPAngleBC", "VPAngleCA" };

      // Only tags present in the frame's NameArray are touched, so a mapping without some of the
      // angles is skipped quietly.
      foreach (string angle in angles)
        if (frame.NameArray.Contains(angle))
          MakePositiveAngle(frame, angle);
    }

    /// <summary>
    /// In alert mode every frame is ignored and no state changes. A null frame throws. PX1 systems
    /// are handed off whole to ExecutePX1.
    /// </summary>
    public void Execute(Frame frame) {
      if (_systemIsAlert)
        return;

      if (frame == null)
        throw new ArgumentNullException("frame");

      if (SharedSettings.Instance.ActiveSettingsModel.SystemIsPX1) {
        ExecutePX1(frame);
        return;
      }

      // Runs first, so every later step sees the transformed bit variables. The frame is passed by
      // ref.
      BitmapTransformationHelper.Instance.TransformBitVariables(ref frame);

      // On a twin-shell furnace, a frame whose ShellId differs from this instance's shell has its
      // measurements zeroed before any calculation. int.TryParse sets shellId to 0 when parsing
      // fails, so an unreadable ShellId is treated as shell 0.
      if (_twinShellFurnace && frame["ShellId"] != null) {
        try {
          int shellId = int.MinValue;
          int.TryParse(frame["ShellId"].ToString(), out shellId);
          if (shellId != int.MinValue && shellId != _shellId) {
            SetNexusVariablesToZero(ref frame);
          }
        } catch (Exception ex) {
          Diagnostic.Send(new DiagnosticMsg("Twin Shell, execute calc", ex));
        }
      }
      // Starts a pending-heats run at most once per interval. For example, with an interval of
      // 180, a frame 179 minutes after the last run does nothing and one at 180 minutes starts the
      // run and restarts the timer.
      if (_RMDSServicesEnabled) {
        var _timeNow = DateTime.UtcNow;
        TimeSpan _timeSinceLastProcess = (_timeNow - _rmdsServicesLastProcess);

        if (_timeSinceLastProcess.TotalMinutes >= _rmdsServicesInterval) {
          using (RMDS_L2_WS.RMDS_L2_WS rmdsServiceInstance = new RMDS_L2_WS.RMDS_L2_WS()) {
            rmdsServiceInstance.Process_Pending_HeatsAsync();
          }
          _rmdsServicesLastProcess = _timeNow;
        }
      }

      // The raw timestamp is kept in UtcDateTime before DateTime is converted to local time. The
      // EOH status and the sample-gap check below use UtcDateTime.
      frame.UtcDateTime = frame.DateTime;
      frame.DateTime = frame.DateTime.ToLocalTime();

      // Written before _execTurn.Process runs later in this method, so the frame carries the
      // turnaround value computed on the previous frame.
      frame["Turnaround"] = _execTurn.TurnaroundMinutes;
      _execFurnace.Execute(frame);


      // Counts only while the furnace is on. When it is off, neither the counter nor the stored
      // voltages change. From zero, the event fires on the 21st consecutive identical frame. The
      // counter is then set to 0 and incremented to 1, so the next firing comes 20 frames later if
      // the voltages stay frozen.
      if (_useInternalWatchdog) {
        if (frame["SecondaryVoltage_A"] != null && frame["SecondaryVoltage_B"] != null && frame["SecondaryVoltage_C"] != null) {
          float a = 0;
          float b = 0;
          float c = 0;
          // TryParse leaves 0 on failure, so unreadable voltages compare as 0.
          float.TryParse(frame["SecondaryVoltage_A"].ToString(), out a);
          float.TryParse(frame["SecondaryVoltage_B"].ToString(), out b);
          float.TryParse(frame["SecondaryVoltage_C"].ToString(), out c);

          if (_execFurnace.IsON) {
            if (a == _previousOpcSecondaryVoltageA && b == _previousOpcSecondaryVoltageB && c == _previousOpcSecondaryVoltageC) {
              if (_watchDogConsecutiveErrors >= _maxConsecutiveErrorsToReconnect) {
                if (WatchDogStuckEvent != null)
                  WatchDogStuckEvent(this, new EventArgs());
                _watchDogConsecutiveErrors = 0;
              }
              _watchDogConsecutiveErrors++;
            } else {
              _watchDogConsecutiveErrors = 0;
              _previousOpcSecondaryVoltageA = a;
              _previousOpcSecondaryVoltageB = b;
              _previousOpcSecondaryVoltageC = c;
            }
          }
        }
      } else {
        // Same counting as the internal watchdog, but on the OPCWatchDog value and regardless of
        // furnace state.
        if (frame["OPCWatchDog"] != null) {
          int watchDog = 0;
          int.TryParse(frame["OPCWatchDog"].ToString(), out watchDog);

          if (watchDog == _previousWatchDogValue) {
            if (_watchDogConsecutiveErrors >= _maxConsecutiveErrorsToReconnect) {
              if (WatchDogStuckEvent != null)
                WatchDogStuckEvent(this, new EventArgs());
              _watchDogConsecutiveErrors = 0;
            }
            _watchDogConsecutiveErrors++;
          } else {
            _watchDogConsecutiveErrors = 0;
            _previousWatchDogValue = watchDog;
          }
        }
      }
      // CurrentDC
      if (_furnaceIsDC && frame["AvgPriI"] != null) {
        // The value is unboxed directly, so AvgPriI must be stored as a float.
        _primaryCurrentDC.Add((float)frame["AvgPriI"]);
      }

      _executeFactor.Execute(frame);

      // Called after _execFurnace.Execute so the EOH logic gets this frame's on/off state.
      _execEOH.SetFurnaceStatus(_execFurnace.IsON, frame.UtcDateTime);

      // Angle normalizing is skipped for DigitArc, whose mapping file is loaded in Initialize.
      if (!DigitArcValidator.Instance.IsDigitArc)
        CalculateAngles(frame);

      // Order matters: heat, electrodes, delayed updates, arc starts and events all run before
      // _execEOH.Execute. IsEohActive, read further down, therefore reflects this frame after all
      // of them.
      _execHeat.Execute(frame);
      _executeElectrodes.Execute(frame);
      _executeDelayedUpdates.Execute(frame);
      _executeDelayedMaterialsUpdate.Execute(frame);
      _executeArcStartCounter.Execute(ref frame);
      // ExecuteEvents
      foreach (ExecuteEvents _executeEvent in _ExecuteEvents)
        _executeEvent.Execute(frame);

      _execEOH.Execute(frame);

      // Impedance = VTHD/ITHD and admittance = ITHD/VTHD for each phase
      try {
        if ((float)frame["I1THD"] != 0)
          frame["Z1THD"] = (float)frame["V1THD"] / (float)frame["I1THD"];
        if ((float)frame["I2THD"] != 0)
          frame["Z2THD"] = (float)frame["V2THD"] / (float)frame["I2THD"];
        if ((float)frame["I3THD"] != 0)
          frame["Z3THD"] = (float)frame["V3THD"] / (float)frame["I3THD"];
        if ((float)frame["V1THD"] != 0)
          frame["Y1THD"] = (float)frame["I1THD"] / (float)frame["V1THD"];
        if ((float)frame["V2THD"] != 0)
          frame["Y2THD"] = (float)frame["I2THD"] / (float)frame["V2THD"];
        if ((float)frame["V3THD"] != 0)
          frame["Y3THD"] = (float)frame["I3THD"] / (float)frame["V3THD"];
      } catch (Exception) { }

      // While the furnace is off and the check is armed, reaching the threshold marks a pending
      // reset and disarms the check. The reset runs on the first frame with the furnace on again.
      // If the furnace comes on before the threshold, the check is disarmed with no reset until
      // the next end of heat re-arms it. For example, with a threshold of 180, being off for 200
      // minutes then powering on calls Reset once.
      if (_modelCheckForAutoDownDay) {
        if (!_execFurnace.IsON && _checkForAutoDownDay) {
          if (_execTurn.TurnaroundMinutes >= _autoDownDayTreshold) {
            _resetByAutoDownDay = true;
            _checkForAutoDownDay = false;
          }
        } else if (_execFurnace.IsON && _resetByAutoDownDay) {
          _resetByAutoDownDay = false;
          Reset();
        } else if (_execFurnace.IsON && _checkForAutoDownDay) {
          _checkForAutoDownDay = false;
        }
      }

      if (frame["DownDay"] != null) {
        if (Convert.ToBoolean(frame["DownDay"], CultureInfo.InvariantCulture)) {
          _downDayLock = true;
        } else if (_downDayLock) {
          _downDayLock = false;
          Reset();
        }
      }

      // Samples Lost
      if (SamplesQuality.Instance.LastSamplesDateTime != DateTime.MinValue) {
        /*Gap from last samples above 3 seconds*/
        if ((frame.UtcDateTime - SamplesQuality.Instance.LastSamplesDateTime).TotalSeconds > 3) {
          SamplesQuality.Instance.MWH_Lost += Math.Max(
           Convert.ToDouble(frame["MWH"], CultureInfo.InvariantCulture) -
           SamplesQuality.Instance.Current_MWH
          - ((1.0 / (60 * 60)) * Convert.ToDouble(frame["kWtot"], CultureInfo.InvariantCulture) / 1000), 0);
        }
      }
      // Updated on every frame, so the next gap is measured from this frame even when no loss was
      // added.
      SamplesQuality.Instance.LastSamplesDateTime = frame.UtcDateTime;
      SamplesQuality.Instance.Current_MWH = Convert.ToDouble(frame["MWH"], CultureInfo.InvariantCulture);

      // Percentage of expected samples not acquired, floored at 0. For example, 90 of 100 gives
      // 10.
      if (SamplesQuality.Instance.SamplesExpected != 0)
        frame["Samples_Lost"] = Math.Max(100 - Convert.ToDouble(SamplesQuality.Instance.SamplesAdquired) / Convert.ToDouble(SamplesQuality.Instance.SamplesExpected) * 100, 0);
      else
        frame["Samples_Lost"] = 0.0;
      // Lost energy as a percentage of the energy recorded so far, for example 0.49 of 49 giving
      // 1. The value is also pushed as the NQ value SampleLostCurrent, and is 0 when no energy has
      // been recorded.
      if (SamplesQuality.Instance.Current_MWH != 0) {
        frame["Samples_Lost_PowerOn"] = SamplesQuality.Instance.MWH_Lost / SamplesQuality.Instance.Current_MWH * 100.0;
        NQSLCurr = (double)frame["Samples_Lost_PowerOn"];
        NQ_Samples_Lost("SampleLostCurrent", NQSLCurr.ToString());
      } else {
        frame["Samples_Lost_PowerOn"] = 0.0;
        NQSLCurr = (double)frame["Samples_Lost_PowerOn"];
        NQ_Samples_Lost("SampleLostCurrent", NQSLCurr.ToString());
      }
      // Turnaround
      bool _isEOH = _execEOH.IsEohActive;
      _execTurn.Process(_isEOH, _execFurnace.IsON, frame.DateTime.ToUniversalTime());

      //Tap Changer Logic
      bool processTapChanging = true;
      if (_twinShellFurnace) {
        try {
          if (frame["ShellId"] != null) {
            int shellId = int.MinValue;
            int.TryParse(frame["ShellId"].ToString(), out shellId);
            processTapChanging = (shellId == _shellId);
          }
        } catch (Exception ex) {
          Diagnostic.Send(new DiagnosticMsg(MsgType.Critical, "Shell Id is not present", ex));
        }
      }

      // Each tap changer runs only when its tag is present, since the conversion needs a value.
      // Its counts are split by whether the furnace is on.
      if (frame["FurnaceTap"] != null) {
        _furnaceTapChanger.Process(Convert.ToInt32(frame["FurnaceTap"], CultureInfo.InvariantCulture), _execFurnace.IsON, processTapChanging);
      }

      if (frame["ReactorTap"] != null) {
        _reactorTapChanger.Process(Convert.ToInt32(frame["ReactorTap"], CultureInfo.InvariantCulture), _execFurnace.IsON, processTapChanging);
      }

      if (frame["SubstationTap"] != null) {
        _substationTapChanger.Process(Convert.ToInt32(frame["SubstationTap"], CultureInfo.InvariantCulture), _execFurnace.IsON, processTapChanging);
      }

      // A unit with no IsOn tag is treated as on. TxCare units always process, whatever the shell,
      // and their on-load and off-load counts are written back to the frame each frame.
      for (int i = 1; i <= 19; i++) {
        if (frame["TxCare_Unit" + i + "_TapNumber"] != null) {
          bool txCareIsOn = true;
          if (frame["TxCare_Unit" + i + "_IsOn"] != null) {
            txCareIsOn = Convert.ToBoolean(frame["TxCare_Unit" + i + "_IsOn"], CultureInfo.InvariantCulture);
          }
          _txCareUnits[i - 1].Process(Convert.ToInt32(frame["TxCare_Unit" + i + "_TapNumber"], CultureInfo.InvariantCulture), txCareIsOn, true);
          frame["TxCare_Unit" + i + "_OnLoad"] = _txCareUnits[i - 1].Number_Of_Changes_On_Load;
          frame["TxCare_Unit" + i + "_OffLoad"] = _txCareUnits[i - 1].Number_Of_Changes_Off_Load;
        }
      }

      // For each mapped sensor channel, the latest reading is copied into its tag when both the
      // tag and a reading exist. A mapped tag missing from the frame sends a diagnostic on every
      // frame.
      foreach (short channelKey in AM_TemperatureSensor_DataManager.Instance.VariablesMapping.Keys) {
        if (frame.NameArray.Contains(AM_TemperatureSensor_DataManager.Instance.VariablesMapping[channelKey])) {
          if (AM_TemperatureSensor_DataManager.Instance.CurrentRead.ContainsKey(channelKey)) {
            frame[AM_TemperatureSensor_DataManager.Instance.VariablesMapping[channelKey]] = Convert.ToSingle(AM_TemperatureSensor_DataManager.Instance.CurrentRead[channelKey]);
          }
        } else {
          Diagnostic.Send(new DiagnosticMsg(string.Format("The Variable {0} was not present at the Internal Model. No data for this variable will be stored. Contact Support for more details", AM_TemperatureSensor_DataManager.Instance.VariablesMapping[channelKey])));
        }
      }

      // Running counts are written on every frame. They are cleared only at end of heat, not by
      // Reset.
      frame["FceTapCountOnLoad"] = _furnaceTapChanger.Number_Of_Changes_On_Load;
      frame["RectorTapCountOnLoad"] = _reactorTapChanger.Number_Of_Changes_On_Load;
      frame["SubstationTapCountOnLoad"] = _substationTapChanger.Number_Of_Changes_On_Load;
      frame["FceTapCountOffLoad"] = _furnaceTapChanger.Number_Of_Changes_Off_Load;
      frame["RectorTapCountOffLoad"] = _reactorTapChanger.Number_Of_Changes_Off_Load;
      frame["SubstationTapCountOffLoad"] = _substationTapChanger.Number_Of_Changes_Off_Load;

      // Runs after all tags for this frame are set, so quality evaluation and statistics see the
      // final values.
      _networkDataQuality.Evaluate(ref frame, _execFurnace.IsON);

      // StatSummary
      StatSummary.Calculate(frame, _execFurnace.IsON);

      // Process HeatStages
      _execStages.Execute(frame);
      EnergyMonitoringModule.Instance.AddCurrentValues(ref frame);

      // The alert reader receives a Clone of the frame rather than the frame itself.
      FrameReadHelper.Instance.AlertFrameRead((Frame)frame.Clone());

      // End-of-heat sequence: re-arm the down-day check, build and dispatch the summary,
      // optionally mail, write CSV and queue the heat for the web service. It then resets the tap
      // changers and the rest of the state, and calls the shutdown handler last.
      if (_isEOH) {
        //DownDay counter reset for autoDownDay
        _checkForAutoDownDay = _modelCheckForAutoDownDay;

        // Send Summary Frame
        Frame _summaryFrame = null;
        if (_furnaceIsDC) {
          // DC furnaces include the AvgPriI samples gathered since the last Reset in the summary.
          _summaryFrame = StatSummary.GetSummary(_furnaceIsDC, _primaryCurrentDC.ToArray());
        } else {
          _summaryFrame = StatSummary.GetSummary();
        }


        if (_dBWriterHandler != null && _summaryFrame != null) {
          _dBWriterHandler(
          (Frame)_summaryFrame.Clone(),
            new DBEventArgs(FrameType.HeatSummary));
        }

        // Unlike the DB writer call above, there is no null check on _summaryFrame before it is
        // cloned here.
        DataUpdate.Instance.PushSummaryFrame((Frame)_summaryFrame.Clone());

        // A mail frequency of 0 makes the queued mail go out at each end of heat.
        if (SharedSettings.Instance.ActiveSettingsModel.MailDataSentEnabled && SharedSettings.Instance.ActiveSettingsModel.MailFrequency == 0)
          RelayMailServer.Instance.RequestProcessQueues();

        if (_csvEnableHeatOutput) {
          CSVStorageFile csvStorage = new CSVStorageFile();
          csvStorage.PathToStore = SharedSettings.Instance.ActiveSettingsModel.CSVOutputFolder;
          csvStorage.SummaryFrame = (Frame)_summaryFrame.Clone();
          csvStorage.CSVStorageFileType = CSVStorageFileTypeEnum.Heat;

          LocalStorageCSV.Instance.SendToCSV(csvStorage);
        }

        // Process Heat Automatically in Level2 WS
        if (_RMDSServicesEnabled) {
          // The sentinels are replaced only if all three summary fields convert. Any conversion
          // failure logs two diagnostics and skips the web service call.
          int _heatNumber = Int32.MinValue;
          DateTime _heatStartDateTime = DateTime.MaxValue;
          DateTime _heatEndDateTime = DateTime.MaxValue;
          bool sendHeatToProcessWs = true;
          try {
            _heatNumber = Convert.ToInt32(_summaryFrame["HeatNumber"]);
            _heatStartDateTime = Convert.ToDateTime(_summaryFrame["TimeStarted"]);
            _heatEndDateTime = Convert.ToDateTime(_summaryFrame["TimeFinished"]);
          } catch (Exception) {
            Diagnostic.Send(new DiagnosticMsg("Error trying to retrieve information to be sent to L2 WS"));
            Diagnostic.Send(new DiagnosticMsg("Heat was not sent to be processed"));
            sendHeatToProcessWs = false;
          }

          if (sendHeatToProcessWs) {
            try {
              using (RMDS_L2_WS.RMDS_L2_WS rmdsServiceInstance = new RMDS_L2_WS.RMDS_L2_WS()) {
                rmdsServiceInstance.Add_HeatAsync(_heatNumber.ToString(), _heatStartDateTime, _heatEndDateTime);
              }
              Diagnostic.Send(new DiagnosticMsg(string.Format("Heat: {0} Sent to Level 2 Local Service to process. Start_DT: '{1}' & End_DT: '{2}'", _heatNumber, _heatStartDateTime, _heatEndDateTime)));
            } catch (Exception) {
              Diagnostic.Send(new DiagnosticMsg("Error communicating to L2 WebService"));
            }
          }

        }

        //NQ
        _furnaceTapChanger.Reset();
        _reactorTapChanger.Reset();
        _substationTapChanger.Reset();

        Reset();

        // Sensor data is cleared only at end of heat. Reset does not touch it.
        AM_TemperatureSensor_DataManager.Instance.Reset();

        if (_readyForShutDownHandler != null) {
          _readyForShutDownHandler();
        }

      }
    }

    /// <summary>
    /// A shorter form of Execute for PX1 systems that computes weights and primary currents itself.
    /// It has no alert check, twin-shell zeroing, angle or THD steps, TxCare or temperature
    /// handling, stage processing or DC summary. It shares the watchdog counters, tap changers and
    /// StatSummary with Execute.
    /// </summary>
    public void ExecutePX1(Frame frame) {

      if (frame == null)
        throw new ArgumentNullException("frame");

      BitmapTransformationHelper.Instance.TransformBitVariables(ref frame);

      // Sums ChargeWeight1 to ChargeWeightN and DRIWeight1 to DRIWeightN, where N is ChargeNumber.
      // For example, N = 2 with weights 40 and 35 and one DRI weight of 10 gives Weight 85 and
      // DRITotalWeight 10. When N is 0 or less, both are 0.
      if (frame["ChargeNumber"] != null) {
        int chargeNumber = Convert.ToInt32(frame["ChargeNumber"], CultureInfo.InvariantCulture);

        float weight = 0;
        float driWeight = 0;
        for (int i = 0; i < chargeNumber; i++) {
          if (frame[string.Format("ChargeWeight{0}", i + 1)] != null)
            weight += Convert.ToSingle(frame[string.Format("ChargeWeight{0}", i + 1)], CultureInfo.InvariantCulture);
          if (frame[string.Format("DRIWeight{0}", i + 1)] != null)
            driWeight += Convert.ToSingle(frame[string.Format("DRIWeight{0}", i + 1)], CultureInfo.InvariantCulture);
        }

        frame["Weight"] = weight + driWeight;
        frame["DRITotalWeight"] = driWeight;
      }

      // Plain mean of the three secondary currents. A missing tag converts to 0 and still counts
      // in the divisor.
      frame["AvgSecI"] = (Convert.ToSingle(frame["SecIA"], CultureInfo.InvariantCulture) + Convert.ToSingle(frame["SecIB"], CultureInfo.InvariantCulture) + Convert.ToSingle(frame["SecIC"], CultureInfo.InvariantCulture)) / 3;
      // Needs AvgSecI's source tags and runs before _execFurnace.Execute, so the furnace
      // calculator sees the primary currents.
      VM1_CalculatePrimaryCurrent(ref frame);


      if (_RMDSServicesEnabled) {
        var _timeNow = DateTime.UtcNow;
        TimeSpan _timeSinceLastProcess = (_timeNow - _rmdsServicesLastProcess);

        if (_timeSinceLastProcess.TotalMinutes >= _rmdsServicesInterval) {
          using (RMDS_L2_WS.RMDS_L2_WS rmdsServiceInstance = new RMDS_L2_WS.RMDS_L2_WS()) {
            rmdsServiceInstance.Process_Pending_HeatsAsync();
          }
          _rmdsServicesLastProcess = _timeNow;
        }
      }

      frame.UtcDateTime = frame.DateTime;
      frame.DateTime = frame.DateTime.ToLocalTime();

      frame["Turnaround"] = _execTurn.TurnaroundMinutes;
      _execFurnace.Execute(frame);

      // Same watchdog counting as the OPCWatchDog branch of Execute, using the same counters.
      if (frame["OPCWatchDog"] != null) {
        int watchDog = 0;
        int.TryParse(frame["OPCWatchDog"].ToString(), out watchDog);

        if (watchDog == _previousWatchDogValue) {
          if (_watchDogConsecutiveErrors >= _maxConsecutiveErrorsToReconnect) {
            if (WatchDogStuckEvent != null)
              WatchDogStuckEvent(this, new EventArgs());
            _watchDogConsecutiveErrors = 0;
          }
          _watchDogConsecutiveErrors++;
        } else {
          _watchDogConsecutiveErrors = 0;
          _previousWatchDogValue = watchDog;
        }
      }

      _executeFactor.Execute(frame);

      _execEOH.SetFurnaceStatus(_execFurnace.IsON, frame.UtcDateTime);

      _execHeat.Execute(frame);

      // ExecuteEvents
      foreach (ExecuteEvents _executeEvent in _ExecuteEvents)
        _executeEvent.Execute(frame);

      _execEOH.Execute(frame);

      if (_modelCheckForAutoDownDay) {
        if (!_execFurnace.IsON && _checkForAutoDownDay) {
          if (_execTurn.TurnaroundMinutes >= _autoDownDayTreshold) {
            _resetByAutoDownDay = true;
            _checkForAutoDownDay = false;
          }
        } else if (_execFurnace.IsON && _resetByAutoDownDay) {
          _resetByAutoDownDay = false;
          Reset();
        } else if (_execFurnace.IsON && _checkForAutoDownDay) {
          _checkForAutoDownDay = false;
        }
      }

      if (frame["DownDay"] != null) {
        if (Convert.ToBoolean(frame["DownDay"], CultureInfo.InvariantCulture)) {
          _downDayLock = true;
        } else if (_downDayLock) {
          _downDayLock = false;
          Reset();
        }
      }

      // Samples Lost
      if (SamplesQuality.Instance.LastSamplesDateTime != DateTime.MinValue) {
        /*Gap from last samples above 3 seconds*/
        if ((frame.UtcDateTime - SamplesQuality.Instance.LastSamplesDateTime).TotalSeconds > 3) {
          SamplesQuality.Instance.MWH_Lost += Math.Max(
           Convert.ToDouble(frame["MWH"], CultureInfo.InvariantCulture) -
           SamplesQuality.Instance.Current_MWH
          - ((1.0 / (60 * 60)) * Convert.ToDouble(frame["kWtot"], CultureInfo.InvariantCulture) / 1000), 0);
        }
      }
      SamplesQuality.Instance.LastSamplesDateTime = frame.UtcDateTime;
      SamplesQuality.Instance.Current_MWH = Convert.ToDouble(frame["MWH"], CultureInfo.InvariantCulture);

      if (SamplesQuality.Instance.SamplesExpected != 0)
        frame["Samples_Lost"] = Math.Max(100 - Convert.ToDouble(SamplesQuality.Instance.SamplesAdquired) / Convert.ToDouble(SamplesQuality.Instance.SamplesExpected) * 100, 0);
      else
        frame["Samples_Lost"] = 0.0;
      if (SamplesQuality.Instance.Current_MWH != 0) {
        frame["Samples_Lost_PowerOn"] = SamplesQuality.Instance.MWH_Lost / SamplesQuality.Instance.Current_MWH * 100.0;
        NQSLPX1Curr = (double)frame["Samples_Lost_PowerOn"];
        // Uses a separate NQ name from Execute, so both paths keep their own reported value.
        NQ_Samples_Lost("SampleLostPX1Current", NQSLPX1Curr.ToString());
      } else {
        frame["Samples_Lost_PowerOn"] = 0.0;
        NQSLPX1Curr = (double)frame["Samples_Lost_PowerOn"];
        NQ_Samples_Lost("SampleLostPX1Current", NQSLPX1Curr.ToString());
      }

      // Turnaround
      bool _isEOH = _execEOH.IsEohActive;
      _execTurn.Process(_isEOH, _execFurnace.IsON, frame.DateTime.ToUniversalTime());

      //Tap Changer Logic
      bool processTapChanging = true;
      if (_twinShellFurnace) {
        try {
          if (frame["ShellId"] != null) {
            int shellId = int.MinValue;
            int.TryParse(frame["ShellId"].ToString(), out shellId);
            processTapChanging = (shellId == _shellId);
          }
        } catch (Exception ex) {
          Diagnostic.Send(new DiagnosticMsg(MsgType.Critical, "Shell Id is not present", ex));
        }
      }

      if (frame["FurnaceTap"] != null) {
        _furnaceTapChanger.Process(Convert.ToInt32(frame["FurnaceTap"], CultureInfo.InvariantCulture), _execFurnace.IsON, processTapChanging);
      }

      if (frame["ReactorTap"] != null) {
        _reactorTapChanger.Process(Convert.ToInt32(frame["ReactorTap"], CultureInfo.InvariantCulture), _execFurnace.IsON, processTapChanging);
      }

      if (frame["SubstationTap"] != null) {
        _substationTapChanger.Process(Convert.ToInt32(frame["SubstationTap"], CultureInfo.InvariantCulture), _execFurnace.IsON, processTapChanging);
      }

      frame["FceTapCountOnLoad"] = _furnaceTapChanger.Number_Of_Changes_On_Load;
      frame["RectorTapCountOnLoad"] = _reactorTapChanger.Number_Of_Changes_On_Load;
      frame["SubstationTapCountOnLoad"] = _substationTapChanger.Number_Of_Changes_On_Load;
      frame["FceTapCountOffLoad"] = _furnaceTapChanger.Number_Of_Changes_Off_Load;
      frame["RectorTapCountOffLoad"] = _reactorTapChanger.Number_Of_Changes_Off_Load;
      frame["SubstationTapCountOffLoad"] = _substationTapChanger.Number_Of_Changes_Off_Load;

      _networkDataQuality.Evaluate(ref frame, _execFurnace.IsON);

      // StatSummary
      StatSummary.Calculate(frame, _execFurnace.IsON);

      FrameReadHelper.Instance.AlertFrameRead((Frame)frame.Clone());

      if (_isEOH) {
        //DownDay counter reset for autoDownDay
        _checkForAutoDownDay = _modelCheckForAutoDownDay;

        // Send Summary Frame
        Frame _summaryFrame = null;
        // PX1 always uses the plain summary, without DC samples.
        _summaryFrame = StatSummary.GetSummary();


        if (_dBWriterHandler != null && _summaryFrame != null) {
          _dBWriterHandler(
          (Frame)_summaryFrame.Clone(),
            new DBEventArgs(FrameType.HeatSummary));
        }

        DataUpdate.Instance.PushSummaryFrame((Frame)_summaryFrame.Clone());

        if (SharedSettings.Instance.ActiveSettingsModel.MailDataSentEnabled && SharedSettings.Instance.ActiveSettingsModel.MailFrequency == 0)
          RelayMailServer.Instance.RequestProcessQueues();

        if (_csvEnableHeatOutput) {
          CSVStorageFile csvStorage = new CSVStorageFile();
          csvStorage.PathToStore = SharedSettings.Instance.ActiveSettingsModel.CSVOutputFolder;
          csvStorage.SummaryFrame = (Frame)_summaryFrame.Clone();
          csvStorage.CSVStorageFileType = CSVStorageFileTypeEnum.Heat;

          LocalStorageCSV.Instance.SendToCSV(csvStorage);
        }

        // Process Heat Automatically in Level2 WS
        if (_RMDSServicesEnabled) {
          int _heatNumber = Int32.MinValue;
          DateTime _heatStartDateTime = DateTime.MaxValue;
          DateTime _heatEndDateTime = DateTime.MaxValue;
          bool sendHeatToProcessWs = true;
          try {
            _heatNumber = Convert.ToInt32(_summaryFrame["HeatNumber"]);
            _heatStartDateTime = Convert.ToDateTime(_summaryFrame["TimeStarted"]);
            _heatEndDateTime = Convert.ToDateTime(_summaryFrame["TimeFinished"]);
          } catch (Exception) {
            Diagnostic.Send(new DiagnosticMsg("Error trying to retrieve information to be sent to L2 WS"));
            Diagnostic.Send(new DiagnosticMsg("Heat was not sent to be processed"));
            sendHeatToProcessWs = false;
          }

          if (sendHeatToProcessWs) {
            try {
              using (RMDS_L2_WS.RMDS_L2_WS rmdsServiceInstance = new RMDS_L2_WS.RMDS_L2_WS()) {
                rmdsServiceInstance.Add_HeatAsync(_heatNumber.ToString(), _heatStartDateTime, _heatEndDateTime);
              }
              Diagnostic.Send(new DiagnosticMsg(string.Format("Heat: {0} Sent to Level 2 Local Service to process. Start_DT: '{1}' & End_DT: '{2}'", _heatNumber, _heatStartDateTime, _heatEndDateTime)));
            } catch (Exception) {
              Diagnostic.Send(new DiagnosticMsg("Error communicating to L2 WebService"));
            }
          }

        }

        //NQ
        _furnaceTapChanger.Reset();
        _reactorTapChanger.Reset();
        _substationTapChanger.Reset();

        Reset();

        AM_TemperatureSensor_DataManager.Instance.Reset();

        if (_readyForShutDownHandler != null) {
          _readyForShutDownHandler();
        }
      }
    }

    /// <summary>
    /// Looks up the ratio for the current FurnaceTap and divides each secondary current by it. For
    /// example, ratio 20 and SecIA 40000 give Ia 2000. A missing FurnaceTap converts to 0 and is
    /// looked up as tap 0. With no matching tap, the primary tags keep whatever the frame already
    /// held.
    /// </summary>
    private void VM1_CalculatePrimaryCurrent(ref Frame frame) {
      if (_tapRatios.Count > 0) {
        int tap = Convert.ToInt32(frame["FurnaceTap"], CultureInfo.InvariantCulture);

        if (_tapRatios.ContainsKey(tap)) {
          TapPair duty = new TapPair();

          try {
            duty = (TapPair)_tapRatios[tap];
            float ia = Convert.ToSingle(frame["SecIA"], CultureInfo.InvariantCulture) / duty.Ratio;
            float ib = Convert.ToSingle(frame["SecIB"], CultureInfo.InvariantCulture) / duty.Ratio;
            float ic = Convert.ToSingle(frame["SecIC"], CultureInfo.InvariantCulture) / duty.Ratio;
            frame["AvgPriI"] = (ia + ib + ic) / 3;
            frame["Ia"] = ia;
            frame["Ib"] = ib;
            frame["Ic"] = ic;

          } catch (System.Threading.ThreadInterruptedException) {
            throw;
          } catch {
            duty = new TapPair();
          }
        }
      }
    }

    /// <summary>
    /// Clears per-heat state: statistics, the shared sample-quality counters, stage EOH state,
    /// resettable events, EOH, heat, DC samples, network quality and arc starts. Tap changers,
    /// turnaround and watchdog counters are untouched. It is called from Initialize, the down-day
    /// paths and the end of heat.
    /// </summary>
    private void Reset() {
      StatSummary.Reset();
      SamplesQuality.Instance.Reset();
      _execStages.ResetEoh();

      foreach (ExecuteEvents _execute_event in _ExecuteEvents) {
        if (_execute_event.ResetOnEOH == true)
          _execute_event.Reset();
      }

      _execEOH.Reset();
      _execHeat.Reset();

      if (_furnaceIsDC)
        _primaryCurrentDC.Clear();

      _networkDataQuality.Reset();
      _executeArcStartCounter.Reset();
    }

    /// <summary>
    /// Blanks the measurements of a frame from the other shell. Power-factor sign tags are set to 1
    /// instead of 0, the THD timestamp tags get a fixed value, and the pressures become null.
    /// </summary>
    private void SetNexusVariablesToZero(ref Frame frame) {
      // Measurements
      frame["Vlna"] = 0;
      frame["Vlnb"] = 0;
      frame["Vlnc"] = 0;
      frame["Vaux"] = 0;
      frame["Ia"] = 0;
      frame["Ib"] = 0;
      frame["Ic"] = 0;
      frame["Inmeas"] = 0;
      frame["Incalc"] = 0;
      frame["Vllab"] = 0;
      frame["Vllbc"] = 0;
      frame["Vllca"] = 0;
      frame["kVAa"] = 0;
      frame["kVAb"] = 0;
      frame["kVAc"] = 0;
      frame["kVAtot"] = 0;
      frame["kVARa"] = 0;
      frame["kVARb"] = 0;
      frame["kVARc"] = 0;
      frame["kVARtot"] = 0;
      frame["kWa"] = 0;
      frame["kWb"] = 0;
      frame["kWc"] = 0;
      frame["kWtot"] = 0;
      frame["Freq"] = 0;
      frame["PFsigna"] = 1;
      frame["PFsignb"] = 1;
      frame["PFsignc"] = 1;
      frame["PFsigntot"] = 1;
      frame["Vunbal"] = 0;
      frame["Iunbal"] = 0;
      frame["V1THD"] = 0;
      frame["V2THD"] = 0;
      frame["V3THD"] = 0;
      frame["I1THD"] = 0;
      frame["I2THD"] = 0;
      frame["I3THD"] = 0;
      frame["I1Kfactor"] = 0;
      frame["I2Kfactor"] = 0;
      frame["I3Kfactor"] = 0;

      frame["V1THDTS"] = 1445376341871427584;
      frame["V2THDTS"] = 1445376341871427584;
      frame["V3THDTS"] = 1445376341871427584;
      frame["I1THDTS"] = 1445376341871427584;
      frame["I2THDTS"] = 1445376341871427584;
      frame["I3THDTS"] = 1445376341871427584;
      frame["PAngleTHDTS"] = 1445376341871427584;

      // Harmonic tags 0 to 15 for each of the three phases, 48 tags in all.
      for (int ihk = 0; ihk <= 15; ihk++) {
        frame[string.Format("IHA{0}", ihk)] = 0;
        frame[string.Format("IHB{0}", ihk)] = 0;
        frame[string.Format("IHC{0}", ihk)] = 0;
      }

      frame["Press1"] = null;
      frame["Press2"] = null;
      frame["Press3"] = null;
    }

    /// <summary>
    /// Picks the mapping file next to the assembly. DigitArc replaces the default, and PX1, checked
    /// afterwards, replaces either one. The optional custom variables file is looked for one
    /// directory above the assembly folder.
    /// </summary>
    private void Initialize() {
      ArrayList outputList = new ArrayList();
      XmlDocument xDoc = new XmlDocument();
      string pathToXML = Path.GetDirectoryName(Assembly.GetExecutingAssembly().Location) + @"\NexusVariables.xml";
      if (DigitArcValidator.Instance.IsDigitArc) {
        pathToXML = Path.GetDirectoryName(Assembly.GetExecutingAssembly().Location) + @"\DigitArc_NexusVariables.xml";
      }
      if (SharedSettings.Instance.ActiveSettingsModel.SystemIsPX1)
        pathToXML = Path.GetDirectoryName(Assembly.GetExecutingAssembly().Location) + @"\VM1Map.xml";
      XmlDocument xDocCustomVariables = new XmlDocument();
      string pathToCustomVariablesXML = Path.GetDirectoryName(Assembly.GetExecutingAssembly().Location);
      StringBuilder customVariablesXmlPath = new StringBuilder();
      customVariablesXmlPath.Append(pathToCustomVariablesXML);
      customVariablesXmlPath.Append(@"\..\");
      customVariablesXmlPath.Append("CustomVariables.xml");

      string pathToCustomVariablesFile = customVariablesXmlPath.ToString();

      // Calculated tags according to XML Mapping
      xDoc.Load(string.Format(pathToXML, new object[] { }));
      // Reads the attributes of each child of the first OperationModel element. Only Name, OType,
      // Type, Output and Conditional feed the tag. The other attributes are parsed and dropped,
      // but a Scale that is not a number still throws. An unlisted OType text leaves
      // OType.Nothing.
      foreach (XmlNode Node in xDoc.GetElementsByTagName("OperationModel")[0].ChildNodes) {
        int AttribCount = Node.Attributes.Count;
        string Name = "";
        OType OTypeName = OType.Nothing;
        string Output = "";
        string Type = "";
        bool Conditional = false;
        for (int i = 0; i < AttribCount; ++i) {
          switch (Node.Attributes[i].Name) {
            case "Name": Name = Node.Attributes[i].InnerText; break;
            case "Description": string _Description = Node.Attributes[i].InnerText; break;
            case "TypeIn": string _TypeIn = Node.Attributes[i].InnerText; break;
            case "TypeOut": string _TypeOut = Node.Attributes[i].InnerText; break;
            case "Scale":
              string scale = Node.Attributes[i].InnerText;
              // Removes the first 'f', so "0.1f" parses as 0.1.
              if (scale.IndexOf('f') != -1)
                scale = scale.Remove(scale.IndexOf('f'), 1);
              double _Scale = Convert.ToDouble(scale, CultureInfo.InvariantCulture);
              break;
            case "DataTransformation": Transformation _DataTransformation = EnumHelpers<Transformation>.Convert(Node.Attributes[i].InnerText); break;
            case "OType":
              switch (Node.Attributes[i].InnerText.Trim()) {
                case "OType.Average": OTypeName = OType.Average; break;
                case "OType.AvgOff": OTypeName = OType.AvgOff; break;
                case "OType.AvgOn": OTypeName = OType.AvgOn; break;
                case "OType.Delta": OTypeName = OType.Delta; break;
                case "OType.ElapsedMinutes": OTypeName = OType.ElapsedMinutes; break;
                case "OType.First": OTypeName = OType.First; break;
                case "OType.IntegratorOn": OTypeName = OType.IntegratorOn; break;
                case "OType.Last": OTypeName = OType.Last; break;
                case "OType.Last20PercentAvgOn": OTypeName = OType.Last20PercentAvgOn; break;
                case "OType.LastNotNull": OTypeName = OType.LastNotNull; break;
                case "OType.LastNotZero": OTypeName = OType.LastNotZero; break;
                case "OType.LastNotNegative": OTypeName = OType.LastNotNegative; break;
                case "OType.LastNotZeroBeforeReset": OTypeName = OType.LastNotZeroBeforeReset; break;
                case "OType.MaxOn": OTypeName = OType.MaxOn; break;
                case "OType.MinOn": OTypeName = OType.MinOn; break;
                case "OType.Nothing": OTypeName = OType.Nothing; break;
                case "OType.ReserveOnly": OTypeName = OType.ReserveOnly; break;
                case "OType.StandardDeviationOn": OTypeName = OType.StandardDeviationOn; break;
                case "OType.TimeFirst": OTypeName = OType.TimeFirst; break;
                case "OType.TimeLast": OTypeName = OType.TimeLast; break;
              }
              break;
            case "Type": Type = Node.Attributes[i].InnerText; break;
            case "Output": Output = Node.Attributes[i].InnerText; break;
            case "Conditional":
              if (Node.Attributes[i].InnerText == "FS")
                Conditional = true;
              break;
          }
        }

        // The flicker filter applies only to this main file. The attribute count decides the tag:
        // 4 gives a plain tag, and 5 gives a plain tag unless Conditional is FS. Conditional FS
        // gives FoamySlag, averaged with AvgOn for ConSteel or Last20PercentAvgOn otherwise. Six
        // attributes give FoamySlag with CustomFoamySlagPercent, and any other count adds nothing.
        if (_enableNexus1252Flicker || !(_flickerVariables.Contains(Name))) {
          switch (AttribCount) {
            case 4: outputList.Add((OperationTag)new OperationTag(Name, Output, OTypeName, Type)); break;
            case 5: if (Conditional == true) {
                if (_execFurnace.IsConSteel) {
                  outputList.Add((OperationTag)new OperationTag("FoamySlag", "FoamySlag", OType.AvgOn, "System.Single")); Conditional = false;
                } else {
                  outputList.Add((OperationTag)new OperationTag("FoamySlag", "FoamySlag", OType.Last20PercentAvgOn, "System.Single")); Conditional = false;
                }
              } else {
                outputList.Add((OperationTag)new OperationTag(Name, Output, OTypeName, Type));
              }
              break;
            case 6: outputList.Add((OperationTag)new OperationTag("FoamySlag", "FoamySlag", OType.CustomFoamySlagPercent, "System.Single")); break;
          }
        }
      }

      // The custom file is optional and follows the same attribute rules without the flicker
      // filter. It is appended after the main tags.
      if (File.Exists(pathToCustomVariablesFile)) {
        xDocCustomVariables.Load(string.Format(pathToCustomVariablesFile, new object[] { }));
        foreach (XmlNode Node in xDocCustomVariables.GetElementsByTagName("OperationModel")[0].ChildNodes) {
          int AttribCount = Node.Attributes.Count;
          string Name = "";
          OType OTypeName = OType.Nothing;
          string Output = "";
          string Type = "";
          bool Conditional = false;
          for (int i = 0; i < AttribCount; ++i) {
            switch (Node.Attributes[i].Name) {
              case "Name": Name = Node.Attributes[i].InnerText; break;
              case "Description": string _Description = Node.Attributes[i].InnerText; break;
              case "TypeIn": string _TypeIn = Node.Attributes[i].InnerText; break;
              case "TypeOut": string _TypeOut = Node.Attributes[i].InnerText; break;
              case "Scale":
                string scale = Node.Attributes[i].InnerText;
                if (scale.IndexOf('f') != -1)
                  scale = scale.Remove(scale.IndexOf('f'), 1);
                // With no culture argument, Scale in this file is parsed using the current
                // culture.
                double _Scale = Convert.ToDouble(scale);
                break;
              case "DataTransformation": Transformation _DataTransformation = EnumHelpers<Transformation>.Convert(Node.Attributes[i].InnerText); break;
              case "OType":
                switch (Node.Attributes[i].InnerText.Trim()) {
                  case "OType.Average": OTypeName = OType.Average; break;
                  case "OType.AvgOff": OTypeName = OType.AvgOff; break;
                  case "OType.AvgOn": OTypeName = OType.AvgOn; break;
                  case "OType.Delta": OTypeName = OType.Delta; break;
                  case "OType.ElapsedMinutes": OTypeName = OType.ElapsedMinutes; break;
                  case "OType.First": OTypeName = OType.First; break;
                  case "OType.IntegratorOn": OTypeName = OType.IntegratorOn; break;
                  case "OType.Last": OTypeName = OType.Last; break;
                  case "OType.Last20PercentAvgOn": OTypeName = OType.Last20PercentAvgOn; break;
                  case "OType.LastNotNull": OTypeName = OType.LastNotNull; break;
                  case "OType.LastNotZero": OTypeName = OType.LastNotZero; break;
                  case "OType.LastNotNegative": OTypeName = OType.LastNotNegative; break;
                  case "OType.LastNotZeroBeforeReset": OTypeName = OType.LastNotZeroBeforeReset; break;
                  case "OType.MaxOn": OTypeName = OType.MaxOn; break;
                  case "OType.MinOn": OTypeName = OType.MinOn; break;
                  case "OType.Nothing": OTypeName = OType.Nothing; break;
                  case "OType.ReserveOnly": OTypeName = OType.ReserveOnly; break;
                  case "OType.StandardDeviationOn": OTypeName = OType.StandardDeviationOn; break;
                  case "OType.TimeFirst": OTypeName = OType.TimeFirst; break;
                  case "OType.TimeLast": OTypeName = OType.TimeLast; break;
                }
                break;
              case "Type": Type = Node.Attributes[i].InnerText; break;
              case "Output": Output = Node.Attributes[i].InnerText; break;
              case "Conditional":
                if (Node.Attributes[i].InnerText == "FS")
                  Conditional = true;
                break;
            }
          }
          switch (AttribCount) {
            case 4: outputList.Add((OperationTag)new OperationTag(Name, Output, OTypeName, Type)); break;
            case 5: if (Conditional == true) {
                if (_execFurnace.IsConSteel) {
                  outputList.Add((OperationTag)new OperationTag("FoamySlag", "FoamySlag", OType.AvgOn, "System.Single")); Conditional = false;
                } else {
                  outputList.Add((OperationTag)new OperationTag("FoamySlag", "FoamySlag", OType.Last20PercentAvgOn, "System.Single")); Conditional = false;
                }
              } else {
                outputList.Add((OperationTag)new OperationTag(Name, Output, OTypeName, Type));
              }
              break;
            case 6: outputList.Add((OperationTag)new OperationTag("FoamySlag", "FoamySlag", OType.CustomFoamySlagPercent, "System.Single")); break;
          }
        }
      }

      // The accumulator takes the combined tag list. Reset then clears it together with the
      // calculators SetModel built before calling Initialize.
      StatSummary = new FrameStatistics(outputList, _isLMF);

      this.Reset();
    }

    /// <summary>
    /// Forwards the value to Diagnostic.ChangeNqValue under the given name.
    /// </summary>
    private void NQ_Samples_Lost(string varName, string varValue) {
      Diagnostic.ChangeNqValue(varName, varValue);
    }

    /// <summary>
    /// Clears only the static last-reported values. Instance state and SamplesQuality are left as
    /// they are.
    /// </summary>
    public static void resetNQ() {
      NQSLCurr = 0;
      NQSLPX1Curr = 0;
    }
  }
}

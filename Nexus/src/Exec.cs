/*
 * Evaluates furnace measurements one sample or frame at a time, and keeps per-phase state in
 * fields between calls. ExecOCurrent times and counts phase overcurrent excursions and integrates
 * how far currents exceed the threshold. ExecRWI writes a water-ingression index per frame, in
 * total and per phase. SPhasing flags single-phasing over a sliding window of 60 samples.
 * ExecStages maps the energy used in a charge to a stage number and emits a statistics summary
 * whenever the stage or charge changes. ExecTapEvents debounces tap readings, and ExecTurn
 * measures the time between end of heat and power returning.
 */
using System;
using System.Globalization;
using System.Collections;
using System.Data;
using System.Threading;

namespace Nexus
{
  #region Overcurrent
  /// <summary>
  /// Holds per-phase overcurrent state for phases A, B and C; the DC path uses only the phase A
  /// slots. The threshold set by SetOverCurrent gates all three Process methods.
  /// </summary>
  public class ExecOCurrent : IDisposable
  {
      /// <summary>
      /// Overcurrent threshold in the same units as the secondary currents. It stays 0 until
      /// SetOverCurrent is called, and any value below 0.1 makes every Process method clear the
      /// flags and return.
      /// </summary>
      private Single _overCurrent;
      /// <summary>
      /// Seconds a phase must stay in an excursion before that excursion counts as an event.
      /// </summary>
      private int _overCurrentTime;

      /// <summary>
      /// Time at which the current excursion of each phase began; it is only meaningful while the
      /// matching _IxIsActive flag is true.
      /// </summary>
      private DateTime _IaStart;
      private DateTime _IbStart;
      private DateTime _IcStart;

      /// <summary>
      /// Time of the previous sample used for overload integration; DateTime.MinValue means no
      /// sample has been seen yet.
      /// </summary>
      private DateTime _IaLevelStart;
      private DateTime _IbLevelStart;
      private DateTime _IcLevelStart;

      private DateTime _IaMaxCapLevelStart;
      private DateTime _IbMaxCapLevelStart;
      private DateTime _IcMaxCapLevelStart;

      /// <summary>
      /// True while an excursion is in progress (the timer is running), even before the delay has
      /// elapsed; Active reports only excursions past the delay.
      /// </summary>
      private bool _IaIsActive;
      private bool _IbIsActive;
      private bool _IcIsActive;

      /// <summary>
      /// Set once an excursion has lasted past the delay; when the excursion ends, this flag
      /// decides whether it is added to the counter and lapse.
      /// </summary>
      private bool _eventReportedA;
      private bool _eventReportedB;
      private bool _eventReportedC;

      /// <summary>
      /// Total seconds of all counted excursions, each measured from its start and not from the end
      /// of the delay.
      /// </summary>
      private Single _IaLapse;
      private Single _IbLapse;
      private Single _IcLapse;

      /// <summary>
      /// Time-weighted sum of squared percentage excess over the threshold; see
      /// ProcessMaxCapacityOverload.
      /// </summary>
      private Single _IaMaxCapLevel;
      private Single _IbMaxCapLevel;
      private Single _IcMaxCapLevel;

      private int _IaCounter;
      private int _IbCounter;
      private int _IcCounter;

      /// <summary>
      /// Time-weighted sum of squared excess over the threshold, divided by 1000 and integrated
      /// over hours.
      /// </summary>
      private Single _IaOverloadLevel;
      private Single _IbOverloadLevel;
      private Single _IcOverloadLevel;

      /// <summary>
      /// Time-weighted sum of linear excess over the threshold, divided by 1000 and integrated over
      /// hours.
      /// </summary>
      private Single _IaAverageOverload;
      private Single _IbAverageOverload;
      private Single _IcAverageOverload;

      private bool _isActive;
      /// <summary>
      /// In DC mode an excursion requires both the current and the MVAR to be above these limits at
      /// the same time.
      /// </summary>
      private Single _DCCaveInHighCurrent;
      private Single _DCCaveInHighMVAR;
      private bool _isDC;
      private NexusTimeout _nexusTimeOut;

      /// <summary>
      /// The previous-sample times start at MinValue so the first sample above threshold seeds its
      /// own interval. The threshold is not set here, so SetOverCurrent must be called before
      /// processing does anything.
      /// </summary>
      public ExecOCurrent(int overCurrentTime, bool isDC, Single dcCaveInHighCurrent, Single dcCaveInHighMVAR)
      {

          _overCurrentTime = overCurrentTime;
          _isDC = isDC;
          _DCCaveInHighCurrent = dcCaveInHighCurrent;
          _DCCaveInHighMVAR = dcCaveInHighMVAR;

          _IaLevelStart = DateTime.MinValue;
          _IbLevelStart = DateTime.MinValue;
          _IcLevelStart = DateTime.MinValue;
          _IaMaxCapLevelStart = DateTime.MinValue;
          _IbMaxCapLevelStart = DateTime.MinValue;
          _IcMaxCapLevelStart = DateTime.MinValue;

          // The timeout helper reads _isActive so it can time the active periods.
          _nexusTimeOut = new NexusTimeout(() => _isActive);
      }

      /// <summary>
      /// Clears counters, accumulators and flags and resets the timeout helper. The start times and
      /// previous-sample times are kept, so the first integration after Reset spans the gap back to
      /// the last sample processed before it.
      /// </summary>
      public void Reset()
      {
          _isActive = false;

          _IaIsActive = false;
          _IbIsActive = false;
          _IcIsActive = false;

          _eventReportedA = false;
          _eventReportedB = false;
          _eventReportedC = false;

          _IaLapse = 0;
          _IbLapse = 0;
          _IcLapse = 0;

          _IaCounter = 0;
          _IbCounter = 0;
          _IcCounter = 0;

          _IaOverloadLevel = 0;
          _IbOverloadLevel = 0;
          _IcOverloadLevel = 0;

          _IaMaxCapLevel = 0;
          _IbMaxCapLevel = 0;
          _IcMaxCapLevel = 0;
          
          _IaAverageOverload = 0;
          _IbAverageOverload = 0;
          _IcAverageOverload = 0;

          _nexusTimeOut.Reset();
      }

      public bool Active
      {
          get { return _isActive; }
      }

      public void SetOverCurrent(Single current)
      {
          _overCurrent = current;
      }

      public int OCCounterA
      {
          get { return _IaCounter; }
      }

      public int OCCounterB
      {
          get { return _IbCounter; }
      }

      public int OCCounterC
      {
          get { return _IcCounter; }
      }

      /// <summary>
      /// Counted lapse seconds minus the seconds the timeout helper measured while active, floored
      /// at zero and converted to minutes; for example, a lapse of 600 s with 120 s while active
      /// gives 480 / 60 = 8.
      /// </summary>
      public Single OCTimeA
      {
          get { return Math.Max(0f, (_IaLapse - _nexusTimeOut.TotalSecondsWhileActive)) / 60F; }
      }

      public Single OCTimeB
      {
          get { return Math.Max(0f, (_IbLapse - _nexusTimeOut.TotalSecondsWhileActive)) / 60F; }
      }

      public Single OCTimeC
      {
          get { return Math.Max(0f, (_IcLapse - _nexusTimeOut.TotalSecondsWhileActive)) / 60F; }
      }

      /// <summary>
      /// Accumulated value from ProcessOverloadLevel; it is only zeroed by Reset.
      /// </summary>
      public Single OverloadLevelA
      {
          get { return _IaOverloadLevel; }
      }

      public Single OverloadLevelB
      {
          get { return _IbOverloadLevel; }
      }

      public Single OverloadLevelC
      {
          get { return _IcOverloadLevel; }
      }

      public Single MaxCapOverloadLevelA
      {
          get { return _IaMaxCapLevel; }
      }

      public Single MaxCapOverloadLevelB
      {
          get { return _IbMaxCapLevel; }
      }

      public Single MaxCapOverloadLevelC
      {
          get { return _IcMaxCapLevel; }
      }

      public Single AverageOverloadA
      {
          get { return _IaAverageOverload; }
      }

      public Single AverageOverloadB
      {
          get { return _IbAverageOverload; }
      }

      public Single AverageOverloadC
      {
          get { return _IcAverageOverload; }
      }

      /// <summary>
      /// Updates the excursion state of each phase for one sample. The AC or DC path is chosen by
      /// the isDC value given to the constructor. Active becomes true when any phase has stayed
      /// over its limit past the delay.
      /// </summary>
      public void Process(Single avgSecI, Single secIa, Single secIb, Single secIc, DateTime time, bool isDC, float MVAR, int addProcessingSeconds)
      {
          // With no usable threshold, all excursion flags are dropped without counting. An
          // excursion in progress is therefore discarded, while counters and lapses keep their
          // values.
          if (_overCurrent < 0.1f)
          {
              _isActive = false;

              _IaIsActive = false;
              _IbIsActive = false;
              _IcIsActive = false;

              _eventReportedA = false;
              _eventReportedB = false;
              _eventReportedC = false;
              
              return;
          }

          // If there is an overcurrent, put _isActive to true.
          if (!_isDC)
          {
              // Each phase is evaluated into its own variable before combining, so all three
              // phases update their timers on every sample.
              bool IaActive = PhaseInOverCurrentAC(secIa, ref _IaStart, ref _IaIsActive, ref _IaCounter, ref _IaLapse, time, ref _eventReportedA, addProcessingSeconds);
              bool IbActive = PhaseInOverCurrentAC(secIb, ref _IbStart, ref _IbIsActive, ref _IbCounter, ref _IbLapse, time, ref _eventReportedB, addProcessingSeconds);
              bool IcActive = PhaseInOverCurrentAC(secIc, ref _IcStart, ref _IcIsActive, ref _IcCounter, ref _IcLapse, time, ref _eventReportedC, addProcessingSeconds);

              _isActive = IaActive | IbActive | IcActive;
          }
          else
          {
              // The DC path feeds the average current into the phase A slots; the B and C state is
              // not touched.
              bool IaActive = PhaseInOverCurrentDC(avgSecI, ref _IaStart, ref _IaIsActive, ref _IaCounter, ref _IaLapse, time, MVAR, ref _eventReportedA);

              _isActive = IaActive;
          }
      }

      /// <summary>
      /// Adds this sample's contribution to the squared and linear overload integrals of each
      /// phase. It shares the threshold gate with Process.
      /// </summary>
      public void Process_OverloadLevel(Single secIa, Single secIb, Single secIc, DateTime time, bool isDC, float MVAR)
      {
          if (_overCurrent < 0.1f)
          {
              _isActive = false;

              _IaIsActive = false;
              _IbIsActive = false;
              _IcIsActive = false;

              _eventReportedA = false;
              _eventReportedB = false;
              _eventReportedC = false;

              return;
          }
         

          ProcessOverloadLevel(secIa, time, ref _IaOverloadLevel, ref _IaAverageOverload, ref _IaLevelStart);
          ProcessOverloadLevel(secIb, time, ref _IbOverloadLevel, ref _IbAverageOverload, ref _IbLevelStart);
          ProcessOverloadLevel(secIc, time, ref _IcOverloadLevel, ref _IcAverageOverload, ref _IcLevelStart);
          
      }

      /// <summary>
      /// Integrates the excess of SecI over the threshold across the time since the previous
      /// sample. With a threshold of 50000, SecI 52000 and a 1 s step, the excess is 2, so the
      /// level gains 4 × 1/3600 ≈ 0.00111 and the average gains 2/3600.
      /// </summary>
      private void ProcessOverloadLevel(Single SecI, DateTime sampleTime, ref Single overcurrentLevel, ref Single averageOverloadLevel, ref DateTime previousSampleTime)
      {
          if (SecI > _overCurrent)
          {
              // On the very first sample above threshold, the interval is seeded as one second so
              // that it still contributes.
              if (previousSampleTime == DateTime.MinValue)
                  previousSampleTime = sampleTime.AddSeconds(-1);

              // Repeated or backward timestamps add nothing, but they still become the new
              // previous time below.
              if ((sampleTime - previousSampleTime).TotalSeconds > 0)
              {
                  overcurrentLevel += ((SecI / 1000) - (_overCurrent / 1000)) * ((SecI / 1000) - (_overCurrent / 1000)) * (float)(sampleTime - previousSampleTime).TotalHours;
                  averageOverloadLevel += ((SecI / 1000) - (_overCurrent / 1000)) * (float)(sampleTime - previousSampleTime).TotalHours;
              }

          }

          // Updated on every sample, including those below threshold, so the time spent under the
          // threshold is never integrated into a later excursion.
          previousSampleTime = sampleTime;

      }

      /// <summary>
      /// Same gating and per-phase flow as Process_OverloadLevel, feeding the percentage-based
      /// accumulator.
      /// </summary>
      public void Process_MaxCapacityOverload(Single secIa, Single secIb, Single secIc, DateTime time, bool isDC, float MVAR)
      {

          if (_overCurrent < 0.1f)
          {
              _isActive = false;

              _IaIsActive = false;
              _IbIsActive = false;
              _IcIsActive = false;

              _eventReportedA = false;
              _eventReportedB = false;
              _eventReportedC = false;

              return;
          }

          ProcessMaxCapacityOverload(secIa, time, ref _IaMaxCapLevel, ref _IaMaxCapLevelStart);
          ProcessMaxCapacityOverload(secIb, time, ref _IbMaxCapLevel, ref _IbMaxCapLevelStart);
          ProcessMaxCapacityOverload(secIc, time, ref _IcMaxCapLevel, ref _IcMaxCapLevelStart);
      }

      private void ProcessMaxCapacityOverload(Single SecI, DateTime sampleTime, ref Single overcurrentLevel, ref DateTime previousSampleTime)
      {
          if (SecI > _overCurrent)
          {
              if (previousSampleTime == DateTime.MinValue)
                  previousSampleTime = sampleTime.AddSeconds(-1);

              if ((sampleTime - previousSampleTime).TotalSeconds > 0)
              {
                  // Squares the excess expressed as a percent of the threshold and weights it by
                  // hours; with a threshold of 50000, SecI 52000 and 1 s, the excess is 2/50 × 100
                  // = 4 %, so the level gains 16/3600.
                  overcurrentLevel += (float)Math.Pow((((SecI / 1000) - (_overCurrent / 1000)) / (_overCurrent/1000) * 100), 2) * (float)(sampleTime - previousSampleTime).TotalHours;
              }

          }
          previousSampleTime = sampleTime;
      }

      /// <summary>
      /// Returns true only while an excursion has lasted at least the delay. When the current drops
      /// back, an excursion that reached the delay adds one to the counter and adds its full
      /// duration to the lapse.
      /// </summary>
      private bool PhaseInOverCurrentAC(Single SecI, ref DateTime Started, ref bool PhaseActive, ref int PhaseCounter, ref Single PhaseLapse, DateTime time, ref bool eventReported, int addProcessingSeconds)
      {
          bool PhaseIsActive = false;
          // Initializing the timer
          if (SecI > _overCurrent)
          {
              if (!PhaseActive)
              {
                  PhaseActive = true;
                  Started = time;
              }

              // addProcessingSeconds is added to the elapsed time; with a delay of 10,
              // addProcessingSeconds 2 and a sample 8 s after start, 8 + 2 = 10 ≥ 10, so the phase
              // becomes active.
              if (((float)(time - Started).TotalSeconds + addProcessingSeconds) >= (float)_overCurrentTime)
              {
                  PhaseIsActive = true;
                  eventReported = true;
              }

              
          }
          else if (PhaseActive)
          {
              // Measured from the excursion start, so the counted lapse includes the delay period.
              Single Lapse = (float)(time - Started).TotalSeconds;

              if (eventReported)
              {
                  PhaseCounter += 1;
                  PhaseLapse += Lapse;
                  eventReported = false;
              }

              PhaseActive = false;
          }

          return PhaseIsActive;
      }

      /// <summary>
      /// Same as the AC version, except that an excursion needs both the current and the MVAR above
      /// their DC limits. The sample that starts the timer cannot also trigger, because the delay
      /// test sits on the else branch. addProcessingSeconds is not applied here.
      /// </summary>
      private bool PhaseInOverCurrentDC(Single SecI, ref DateTime Started, ref bool PhaseActive, ref int PhaseCounter, ref Single PhaseLapse, DateTime time, float MVAR, ref bool eventReported)
      {
          bool PhaseIsActive = false;
          // Initializing the timer
          if (SecI > _DCCaveInHighCurrent && MVAR > _DCCaveInHighMVAR)
          {
              if (!PhaseActive)
              {
                  PhaseActive = true;
                  Started = time;
              }
              else if ((time - Started).TotalSeconds >= _overCurrentTime)
              {
                  PhaseIsActive = true;
                  eventReported = true;
              }
              
          }
          else if (PhaseActive)
          {
              // Duration from excursion start to the first sample where either condition failed.
              TimeSpan Lapse = time - Started;

              if (eventReported)
              {
                  PhaseCounter += 1;
                  PhaseLapse += (float)Lapse.TotalSeconds;
                  eventReported = false;
              }
              
              PhaseActive = false;
          }
          

          return PhaseIsActive;
      }

      public void Dispose()
      {
          Dispose(true);
          System.GC.SuppressFinalize(this);
      }

      /// <summary>
      /// Only the timeout helper is released, and only on an explicit Dispose call.
      /// </summary>
      protected virtual void Dispose(bool disposing)
      {
          if (!disposing)
              return;

          _nexusTimeOut.Dispose();
      }
  }
  #endregion

  #region Risk of Water Ingression
  /// <summary>
  /// Computes the water-ingression index for each frame and writes it, together with per-phase
  /// values and balance statistics, back into the frame. Nothing is written when the system is in
  /// alert.
  /// </summary>
  public class ExecRWI : IExecute
  {
      private float _ShortCircuitResistance;
      private float _ArmDistance;
      private bool _isOn = false;
      private bool _isDC = false;
      private bool _systemIsAlert = false;
      public ExecRWI(float shortCircuitResistance, float armDistance, bool isDC, bool systemIsAlert)
      {
          _ShortCircuitResistance = shortCircuitResistance;
          _ArmDistance = armDistance;
          _isDC = isDC;
          _systemIsAlert = systemIsAlert;
      }

      /// <summary>
      /// Always writes "RWI" when not in alert. The per-phase keys are written only outside
      /// DigitArc mode.
      /// </summary>
      public void Execute(Frame frame)
      {
          if (_systemIsAlert)
              return;

          frame["RWI"] = CalculateRWI(frame);

          // per-phase RWIa, RWIb, RWIc calculations
          if (!DigitArcValidator.Instance.IsDigitArc)
          {
              frame["RWIa"] = CalculateRWI(frame, 0);
              frame["RWIb"] = CalculateRWI(frame, 1);
              frame["RWIc"] = CalculateRWI(frame, 2);

              // Derived keys are cleared first so that a frame with any null phase value carries
              // nulls rather than values from an earlier computation.
              frame["RWIUnbalance"] = null;
              frame["RWIa_pct"] = null;
              frame["RWIb_pct"] = null;
              frame["RWIc_pct"] = null;
              frame["RWIAvg"] = null;
              frame["RWIMax"] = null;
              frame["RWIMin"] = null;

              if (frame["RWIa"] != null && frame["RWIb"] != null && frame["RWIc"] != null)
              {
                  float RWIa = Convert.ToSingle(frame["RWIa"], CultureInfo.InvariantCulture);
                  float RWIb = Convert.ToSingle(frame["RWIb"], CultureInfo.InvariantCulture);
                  float RWIc = Convert.ToSingle(frame["RWIc"], CultureInfo.InvariantCulture);

                  // The percentages are relative to the mean of the three phases; for RWIa 10,
                  // RWIb 10 and RWIc 40, the mean is 20 and the percentages are 50, 50 and 200.
                  float RWIAvg = (RWIa + RWIb + RWIc) / 3;
                  frame["RWIa_pct"] = RWIa / RWIAvg * 100;
                  frame["RWIb_pct"] = RWIb / RWIAvg * 100;
                  frame["RWIc_pct"] = RWIc / RWIAvg * 100;

                  float RWI_Max = Math.Max(RWIa, RWIb);
                  RWI_Max = Math.Max(RWI_Max, RWIc);
                  frame["RWIMax"] = RWI_Max;

                  float RWI_Min = Math.Min(RWIa, RWIb);
                  RWI_Min = Math.Min(RWI_Min, RWIc);
                  frame["RWIMin"] = RWI_Min;

                  
                  // Mean over the midpoint of max and min, times 100; with 10, 10 and 40 this
                  // gives 20 / 50 × 200 = 80, and it equals 100 when the mean sits at the
                  // midpoint.
                  frame["RWIUnbalance"]  = RWIAvg / (RWI_Max + RWI_Min) * 200;
                  frame["RWIAvg"] = RWIAvg;
              }
          }

      }

      /// <summary>
      /// Furnace on/off state; while off, both the total and the per-phase calculations return
      /// null.
      /// </summary>
      public void SetFurnaceState(bool isOn)
      {
          _isOn = isOn;
      }

      /// <summary>
      /// Returns the total index as a boxed float, or null when the furnace is off or the divisors
      /// are zero. In DigitArc mode it returns the mean of three supplied heat values instead.
      /// </summary>
      private object CalculateRWI(Frame frame)
      {
          //  *** TOTAL RWI CALCULATION ***
          if (!DigitArcValidator.Instance.IsDigitArc)
          {
              // kWtot is multiplied by 1000, and the configured short-circuit resistance is
              // divided by 1000 before use.
              float totalPower = Convert.ToSingle(frame["kWtot"], CultureInfo.InvariantCulture) * 1000;
              float avgSecI = Convert.ToSingle(frame["AvgSecI"], CultureInfo.InvariantCulture);
              float shortCircuitResistance = (_ShortCircuitResistance / 1000);

              if (_isOn && avgSecI != 0 && _ArmDistance != 0)
              {
                  // Power per phase over the current, minus the current times the short-circuit
                  // resistance. In DC mode the frame's VSecDC value replaces this result.
                  float roofResistance = (totalPower / (3 * avgSecI)) - (avgSecI * shortCircuitResistance);
                  if (_isDC)
                      roofResistance = Convert.ToSingle(frame["VSecDC"], CultureInfo.InvariantCulture);

                  float secVoltage = roofResistance * avgSecI;

                  // roofResistance × (roofResistance × avgSecI) / armDistance², that is
                  // roofResistance² × avgSecI / armDistance².
                  return (roofResistance * secVoltage) / (_ArmDistance * _ArmDistance);
              }
              else
              {
                  return null;
              }
          }
          else
          {
              float RWIHeat1 = 0;
              float RWIHeat2 = 0;
              float RWIHeat3 = 0;
              // All three RWIHeat entries must be present in the frame and must parse as
              // invariant-culture numbers.
              RWIHeat1 = float.Parse(frame["RWIHeat1"].ToString(), CultureInfo.InvariantCulture);
              RWIHeat2 = float.Parse(frame["RWIHeat2"].ToString(), CultureInfo.InvariantCulture);
              RWIHeat3 = float.Parse(frame["RWIHeat3"].ToString(), CultureInfo.InvariantCulture);
              return (RWIHeat1 + RWIHeat2 + RWIHeat3) / 3;  
          }
      }

      /// <summary>
      /// Per-phase index for phase 0, 1 or 2. Missing current, voltage and secondary current values
      /// are read as 0, which makes the conditions below return null.
      /// </summary>
      private object CalculateRWI(Frame frame, short phase)
      {
          //  *** RWIa, RWIb, RWIc CALCULATION ***
          float totalPower = Convert.ToSingle(frame["kWtot"], CultureInfo.InvariantCulture) * 1000;
          float secV = 0;
          float secS = 0;

          float Ia = frame["Ia"] == null ? 0f : Convert.ToSingle(frame["Ia"], CultureInfo.InvariantCulture);
          float Ib = frame["Ib"] == null ? 0f : Convert.ToSingle(frame["Ib"], CultureInfo.InvariantCulture);
          float Ic = frame["Ic"] == null ? 0f : Convert.ToSingle(frame["Ic"], CultureInfo.InvariantCulture);

          float Vab = frame["Vllab"] == null ? 0f : Convert.ToSingle(frame["Vllab"], CultureInfo.InvariantCulture);
          float Vbc = frame["Vllbc"] == null ? 0f : Convert.ToSingle(frame["Vllbc"], CultureInfo.InvariantCulture);
          float Vca = frame["Vllca"] == null ? 0f : Convert.ToSingle(frame["Vllca"], CultureInfo.InvariantCulture);

          
          float SecIA = frame["SecIA"] == null ? 0f : Convert.ToSingle(frame["SecIA"], CultureInfo.InvariantCulture);
          float SecIB = frame["SecIB"] == null ? 0f : Convert.ToSingle(frame["SecIB"], CultureInfo.InvariantCulture);
          float SecIC = frame["SecIC"] == null ? 0f : Convert.ToSingle(frame["SecIC"], CultureInfo.InvariantCulture);

          // The sum of each line voltage times its phase current; it acts as the divisor that
          // scales totalPower to this phase's share.
          float totalCurrent = (Vab * Ia) + (Vbc * Ib) + (Vca * Ic);
          float power = 0;

          // Phase 0 pairs Ia, Vllab and SecIA; phase 1 pairs Ib, Vllbc and SecIB; phase 2 pairs
          // Ic, Vllca and SecIC. Any other value leaves the current at 0, so the method returns
          // null.
          switch (phase)
          {
              case 0:
                  power = Ia;
                  secV = Vab;
                  secS = SecIA;
                  break;
              case 1:
                  power = Ib;
                  secV = Vbc;
                  secS = SecIB;
                  break;
              case 2:
                  power = Ic;
                  secV = Vca;
                  secS = SecIC;
                  break;
              default:
                  break;
          }   

          // Requires the furnace to be on, a positive divisor, a secondary current of at least
          // 0.01 (10e-3f), a positive arm distance and a phase current above 100.
          if (_isOn && totalCurrent > 0 && secS >= 10e-3f && _ArmDistance > 0 && power > 100)
          {
              // The phase share of totalPower is squared and divided by the secondary current and
              // by armDistance squared.
              return (((totalPower * power * secV) / totalCurrent)) * ((totalPower * power * secV) / totalCurrent) / (secS * _ArmDistance * _ArmDistance);
          }
          else
          {
              return null;
          }
      }
  }
  #endregion
  #region Single Phasing

  /// <summary>
  /// Detects single-phasing per phase over the last 60 accepted samples and counts how often and
  /// how long it occurs. Both AC Process overloads share one sample queue, while Process_DC keeps
  /// its own queue but shares the phase A counters.
  /// </summary>
  public class SPhasing
  {
      /// <summary>
      /// One sample of the three phase currents, with per-phase on flags that the first constructor
      /// leaves false.
      /// </summary>
      private struct Currents
      {
          public float Ia;
          public float Ib;
          public float Ic;
          public bool IaIsOn;
          public bool IbIsOn;
          public bool IcIsOn;
          public Currents(float ia, float ib, float ic)
          {
              this.Ia = ia;
              this.Ib = ib;
              this.Ic = ic;
              this.IaIsOn = false;
              this.IbIsOn = false;
              this.IcIsOn = false;
          }
          public Currents(float ia, float ib, float ic, bool iaIsOn, bool ibIsOn, bool icIsOn)
          {
              this.Ia = ia;
              this.Ib = ib;
              this.Ic = ic;
              this.IaIsOn = iaIsOn;
              this.IbIsOn = ibIsOn;
              this.IcIsOn = icIsOn;
          }
      }

      /// <summary>
      /// Sliding window of Currents samples, capped at 60. Samples are added only while isOn is
      /// true and are not cleared when the furnace turns off.
      /// </summary>
      private Queue _currents = new Queue();

      /// <summary>
      /// Per-phase number of detection episodes, duration credit counted in calls, and whether the
      /// phase was flagged on the previous call.
      /// </summary>
      private int _countA;
      private int _countB;
      private int _countC;
      private int _sPTimeA;
      private int _sPTimeB;
      private int _sPTimeC;
      private bool _activeA;
      private bool _activeB;
      private bool _activeC;

      public bool Active
      {
          get
          {
              return ( _activeA || _activeB || _activeC);
          }
      }

      /// <summary>
      /// Empties both queues and zeroes all counters, so the next detection needs 60 new samples.
      /// </summary>
      public void Reset()
      {
          _currents.Clear();
          _singlePhasingDCQueue.Clear();

          _countA = 0;
          _countB = 0;
          _countC = 0;

          _sPTimeA = 0;
          _sPTimeB = 0;
          _sPTimeC = 0;

          _activeA = false;
          _activeB = false;
          _activeC = false;
      }

      /// <summary>
      /// Detection is evaluated only once the window holds 60 samples; before that, every phase is
      /// reported as not single-phasing.
      /// </summary>
      public void Process(bool isOn, float ia, float ib, float ic)
      {
          if (isOn)
          {
              _currents.Enqueue(new Currents(ia, ib, ic));

              // Drops the oldest samples so that the window is the latest 60.
              while (_currents.Count > 60)
                  _currents.Dequeue();

              bool phaseA = false;
              bool phaseB = false;
              bool phaseC = false;

              if (_currents.Count >= 60)
              {
                  // assume single-phasing
                  phaseA = true;
                  phaseB = true;
                  phaseC = true;

                  foreach (Currents c in _currents)
                  {
                      // A phase stays flagged only if, in every sample, it is below 80 % of the
                      // mean of the other two; for example, 70 against 100 and 100 gives a limit
                      // of 80, so it stays flagged.
                      if (c.Ia >= ((c.Ib + c.Ic) / 2) * 0.8)
                          // Ia is not significantly lower than Ib + Ic, this is not single-phasing
                          phaseA = false;

                      if (c.Ib >= ((c.Ia + c.Ic) / 2) * 0.8)
                          // Ib is not significantly lower than Ia + Ic, this is not single-phasing
                          phaseB = false;

                      if (c.Ic >= ((c.Ia + c.Ib) / 2) * 0.8)
                          // Ic is not significantly lower than Ia + Ib, this is not single-phasing
                          phaseC = false;
                  }

              }

              // ProcessPhase must see the previous-call flag, so the _activeX fields are updated
              // only after these calls.
              ProcessPhase(phaseA, _activeA, ref _countA, ref _sPTimeA);
              ProcessPhase(phaseB, _activeB, ref _countB, ref _sPTimeB);
              ProcessPhase(phaseC, _activeC, ref _countC, ref _sPTimeC);

              _activeA = phaseA;
              _activeB = phaseB;
              _activeC = phaseC;
          }
          else
          {
              // While off, the flags clear without touching counts, so a new episode starts again
              // on the next detection.
              _activeA = false;
              _activeB = false;
              _activeC = false;
          }
      }

      /// <summary>
      /// Same window and bookkeeping as the other overload, but a phase is flagged only if its own
      /// on flag was true in all 60 samples.
      /// </summary>
      public void Process(bool isOn, float ia, float ib, float ic, bool iaIsOn, bool ibIsOn, bool icIsOn)
      {
          if (isOn)
          {
              _currents.Enqueue(new Currents(ia, ib, ic, iaIsOn, ibIsOn, icIsOn));

              while (_currents.Count > 60)
                  _currents.Dequeue();

              bool phaseA = false;
              bool phaseB = false;
              bool phaseC = false;

              if (_currents.Count >= 60)
              {
                  // assume single-phasing
                  phaseA = true;
                  phaseB = true;
                  phaseC = true;

                  foreach (Currents c in _currents)
                  {
                      if(!c.IaIsOn)
                          phaseA = false;

                      if(!c.IbIsOn)
                          phaseB = false;

                      if(!c.IcIsOn)
                          phaseC = false;
                  }

              }

              ProcessPhase(phaseA, _activeA, ref _countA, ref _sPTimeA);
              ProcessPhase(phaseB, _activeB, ref _countB, ref _sPTimeB);
              ProcessPhase(phaseC, _activeC, ref _countC, ref _sPTimeC);

              _activeA = phaseA;
              _activeB = phaseB;
              _activeC = phaseC;
          }
          else
          {
              _activeA = false;
              _activeB = false;
              _activeC = false;
          }
      }

      private struct SinglePhasingDC
      {
          public float Power;
          public float AvgCurrent;
          public float LowPower;
          public float HighCurrent;
          
          public SinglePhasingDC(float power, float avgCurrent, float lowPower, float highCurrent)
          {
              this.Power = power;
              this.AvgCurrent = avgCurrent;
              this.LowPower = lowPower;
              this.HighCurrent = highCurrent;
          }
      }

      /// <summary>
      /// Separate 60-sample window for DC samples; each sample carries its own thresholds.
      /// </summary>
      private Queue _singlePhasingDCQueue = new Queue();

      public void Process_DC(bool isOn, float power, float avgCurrent, float lowPower, float highCurrent)
      { 
          if (isOn)
          {
              _singlePhasingDCQueue.Enqueue(new SinglePhasingDC(power,avgCurrent,lowPower,highCurrent));

              while (_singlePhasingDCQueue.Count > 60)
                  _singlePhasingDCQueue.Dequeue();

              bool phaseA = false;
              
              if (_singlePhasingDCQueue.Count >= 60)
              {
                  // assume single-phasing
                  phaseA = true;
                  
                  foreach (SinglePhasingDC s in _singlePhasingDCQueue)
                  {
                      // Flagging needs every sample to have an average current above HighCurrent
                      // and a power below LowPower.
                      if (s.AvgCurrent <= s.HighCurrent || s.Power >= s.LowPower)
                          phaseA = false;
                  }
              }

              // The DC result is tracked only in the phase A counters and flag.
              ProcessPhase(phaseA, _activeA, ref _countA, ref _sPTimeA);

              _activeA = phaseA;
          }
          else
          {
              _activeA = false;
              _activeB = false;
              _activeC = false;
          }
      }

      /// <summary>
      /// On a rising edge, adds 60 to the duration (the window that led to detection) and 1 to the
      /// count; each later detected call adds 1. A phase detected on 61 consecutive calls therefore
      /// reaches 60 + 60 = 120.
      /// </summary>
      private void ProcessPhase(bool PhaseDetected, bool PhaseActive, ref int PhaseCounter, ref int PhaseTime)
      {
          if (PhaseDetected)
          {
              if (!PhaseActive)
              {
                  PhaseTime += 60;
                  PhaseCounter += 1;
              }
              else
                  PhaseTime += 1;
          }
      }

      /// <summary>
      /// Duration credit divided by 60; the 120 from the ProcessPhase example gives 2.0.
      /// </summary>
      public float SPTimeA
      {
          get { return ((float)_sPTimeA / 60.0f); }
      }

      public float SPTimeB
      {
          get { return ((float)_sPTimeB / 60.0f); }
      }

      public float SPTimeC
      {
          get { return ((float)_sPTimeC / 60.0f); }
      }

      public int CountA
      {
          get { return _countA; }
      }

      public int CountB
      {
          get { return _countB; }
      }

      public int CountC
      {
          get { return _countC; }
      }
  }
  #endregion

  #region Stages
  /// <summary>
  /// Assigns each frame a stage number from the energy used in the current charge. It emits a
  /// statistics summary for the stage just finished whenever the stage, the charge or end of heat
  /// changes things.
  /// </summary>
  public class ExecStages : IExecute
  {
      private int _lastCharge = -1;
      private int _lastStage = -1;
      private DBWriterEventHandler _dbWriterHandler;
      private ExecEoh _EOH;
      private ExecFurnace _furnace;
      private bool _stageStarted = false;
      private float _ChargeStartMWH = 0;
      private float[,] _StageStepMWH=null; // MWH step limits per charge, column 0 is always 0
      private Frame _stgFrame;
      private FrameStatistics StatStage;
      private bool _systemIsAlert = false;

      /// <summary>
      /// Builds the summary tag set and loads the per-charge MWH step table from the first table of
      /// heatStage.
      /// </summary>
      public ExecStages(DBWriterEventHandler dbWriterHandler, ExecEoh eoh, ExecFurnace furnace, DataSet heatStage, bool isLMF, bool systemIsAlert)
      {
          if (heatStage == null)
          {
              throw new ArgumentNullException("heatStage");
          }

          _dbWriterHandler = dbWriterHandler;
          _EOH = eoh;
          _furnace = furnace;
         
          // create a frame summary for this stage..
          ArrayList summaryList = new ArrayList();
          // Each tag maps a frame key to a summary key with an aggregation type; the same source
          // key can feed several aggregates, such as an average and a standard deviation.
          summaryList.Add(new OperationTag("TimeStarted", "TimeStarted", OType.TimeFirst, "System.DateTime"));
          summaryList.Add(new OperationTag("TimeFinished", "TimeFinished", OType.TimeLast, "System.DateTime"));
          summaryList.Add(new OperationTag("ChargeNumber", "ChargeNumber", OType.ReserveOnly, "System.Int32"));
          summaryList.Add(new OperationTag("Stage", "StageCode", OType.ReserveOnly, "System.Int32"));
          summaryList.Add(new OperationTag("PwrOn", "StagePwrOn", OType.Delta, "System.Single"));
          summaryList.Add(new OperationTag("TotalPwrOff", "StagePwrOff", OType.Delta, "System.Single"));
          summaryList.Add(new OperationTag("MWH", "StageMWH", OType.Delta, "System.Single"));
          summaryList.Add(new OperationTag("I2T", "StageI2T", OType.Delta, "System.Single"));
          summaryList.Add(new OperationTag("PriITHD", "StageAvgPriITHD", OType.AvgOn, "System.Single"));
          summaryList.Add(new OperationTag("OnLoadPriV", "StageAvgPriV", OType.AvgOn, "System.Single"));
          summaryList.Add(new OperationTag("OnLoadPriV", "StageSdevPriV", OType.StandardDeviationOn, "System.Single"));
          summaryList.Add(new OperationTag("SecIA", "StageAvgSecIA", OType.AvgOn, "System.Single"));
          summaryList.Add(new OperationTag("SecIB", "StageAvgSecIB", OType.AvgOn, "System.Single"));
          summaryList.Add(new OperationTag("SecIC", "StageAvgSecIC", OType.AvgOn, "System.Single"));
          summaryList.Add(new OperationTag("SecIA", "StageSdevSecIA", OType.StandardDeviationOn, "System.Single"));
          summaryList.Add(new OperationTag("SecIB", "StageSdevSecIB", OType.StandardDeviationOn, "System.Single"));
          summaryList.Add(new OperationTag("SecIC", "StageSdevSecIC", OType.StandardDeviationOn, "System.Single"));

          StatStage = new FrameStatistics(summaryList, isLMF);
          _stgFrame = new Frame();
          _stgFrame.Add(summaryList);

          // initialize the stage timers from database
          DataTable dt = heatStage.Tables[0];
          // Row i of the table serves charge number i + 1; with no rows the step table stays null
          // and every stage is 0.
          int numRows = dt.Rows.Count;
          if (numRows > 0)
          {
              _StageStepMWH = new float[numRows, 5];
              for (int i = 0; i < numRows; i++)
              {
                  DataRow dr = dt.Rows[i];
                  _StageStepMWH[i, 0] = 0; // MWH di inizio in 1° stage da sempre 0
                  for (int j = 1; j < 5; j++)
                  {
                      // Columns 1 to 4 take the first four columns of the row, read as
                      // invariant-culture numbers.
                      _StageStepMWH[i, j] = Convert.ToSingle(dr[j - 1], CultureInfo.InvariantCulture);
                  }
              }
          }

          _systemIsAlert = systemIsAlert;
      }

      /// <summary>
      /// Hands a clone of any produced summary to the database writer, tagged as a heat-stage
      /// frame.
      /// </summary>
      public void Execute(Frame frame)
      {
          if (_systemIsAlert)
              return;

          // while executing, the summary frame may be null, and therefor we must check
          Frame summary = StageFrame(frame, _EOH.IsEohActive);
          if (summary != null && _dbWriterHandler != null)
          {
              _dbWriterHandler((Frame)summary.Clone(), new DBEventArgs(FrameType.HeatStage));
          }
      }

      /// <summary>
      /// Adds "Stage" and "ChargeMWH" to the frame, feeds the statistics, and returns a summary
      /// only on a stage, charge or end-of-heat transition. It returns null otherwise and also
      /// after any error.
      /// </summary>
      public Frame StageFrame(Frame frame, bool eoh)
      {
          if (frame == null)
          {
              throw new ArgumentNullException("frame");
          }

          try
          {
              // we also add stage to the frame
              float MWH = Convert.ToSingle(frame["MWH"], CultureInfo.InvariantCulture);
              // A charge of zero or less is treated as unchanged and replaced by the last known
              // charge.
              int charge = Convert.ToInt32(frame["ChargeNumber"], CultureInfo.InvariantCulture);

              if (_furnace.IsON)
              {
                  // Stage count starts when the furnace is ON
                  _stageStarted = true;
              }

              if (charge <= 0)
              {
                  charge = _lastCharge;
              }

              // The first frame, and the first frame after end of heat, take this frame's MWH as
              // the baseline for the charge.
              if (_lastCharge == -1)
              {
                  ResetCharge(charge, MWH);
              }

              // calculate how much we have processed in this particular charge
              float chargeMWH = System.Math.Max(0, MWH - _ChargeStartMWH);
              // The stage is looked up with _lastCharge, so a frame announcing a new charge is
              // still staged against the previous charge's steps.
              int stage = GetStage(_lastCharge, chargeMWH);

              // make sure stage is 1 the first time we run
              if (_lastStage == -1)
              {
                  // After a reset the first stage seen becomes the reference, so it is not
                  // mistaken for a transition.
                  _lastStage = stage;
              }


              // add stage and chargeMWH to frame
              // since we use stages in another table
              // we must be carefull how we handle the data types
              // i.e. database-stages are strings, while internal are integers
              frame["Stage"] = stage;
              // Energy since the charge baseline, floored at 0 when the MWH reading is below the
              // baseline.
              frame["ChargeMWH"] = chargeMWH;

              // When we reach a new stage number, e.g. a stage is completed,
              // we want to store things in the database.
              // When we are in a new charge, we also want to store things in the database
              bool runsummary = false;
              // A summary needs both a transition and a stage period that saw the furnace on.
              // _stageStarted drops after each summary and returns only when the furnace is on
              // again.
              if (((stage != _lastStage || !(charge == _lastCharge)) | eoh) && _stageStarted) // at end of heat the stage doesn't advance, so the running stage summary is written as well
              {
                  runsummary = true;
              }

              // The current frame is added to the statistics before the summary is taken, so the
              // frame that caused the transition is included in the closing summary.
              if (_stageStarted)
              {
                  // generate a summary..
                  StatStage.Calculate(frame, _furnace.IsON);
              }

              // if new stage or charge, we must store DB-alarms
              Frame summary = null;
              if (runsummary)
              {
                  // The summary is labelled with the previous stage and charge, because it
                  // describes the period that has just ended.
                  _stgFrame = StatStage.GetSummary();
                  _stgFrame["StageCode"] = GetStageCode(_lastStage);
                  _stgFrame["ChargeNumber"] = _lastCharge;
                  summary = (Frame)_stgFrame.Clone();

                  // reset statistics
                  StatStage.Reset();

                  // With _stageStarted false, frames while the furnace is off are not accumulated
                  // and cannot start another summary.
                  _stageStarted = false;
              }

              // remember this state for the next time
              _lastStage = stage;

              // reset charge, this starts a new charge/heat
              if (charge != _lastCharge)
              {
                  // Resetting here sets _lastStage to -1, so the first frame of the new charge
                  // does not count as a stage change.
                  ResetCharge(charge, MWH);
              }

              // At end of heat the charge is cleared to -1, so the next frame re-establishes its
              // baseline through the _lastCharge == -1 branch.
              if (eoh)
              {
                  // if we are in eoh, just reset the stage stuff
                  ResetCharge(-1, 0);
              }

              return summary;
          }
          catch (ThreadInterruptedException)
          {
              // Rethrown so that an interrupted worker thread still stops; every other exception
              // is reported and yields no summary.
              throw;
          }
          catch (Exception exc)
          {
              Diagnostic.Send(new DiagnosticMsg(MsgType.Critical, "StageFrame: " + exc.Message, exc));
              return null;
          }

      }

      /// <summary>
      /// Starts a new charge with the given MWH baseline and clears the statistics; the caller can
      /// use it to force a charge change.
      /// </summary>
      public void ResetCharge(int newCharge, float newMWH)
      {
          _lastCharge = newCharge; 
          _ChargeStartMWH = newMWH;
          _lastStage = -1;

          StatStage.Reset();
      }

      /// <summary>
      /// Returns the first column index i (1 to 4) whose step is above MWH, 5 past the last step,
      /// and 0 with no table or an out-of-range charge. For steps 10, 20, 30 and 40, an MWH of 15
      /// gives 2 and an MWH of 45 gives 5.
      /// </summary>
      private int GetStage(int charge, float MWH)
      {
          if ((_StageStepMWH == null) ||
          (charge < 1 || charge > _StageStepMWH.GetLength(0)))
          {
              return 0;
          }

          for (int i = 1; i < _StageStepMWH.GetLength(1); i++)
          {
              float step = _StageStepMWH[charge - 1, i];
              if (MWH < step)
              {
                  return i;
              }
          }

          return 5;

      }

      private string GetStageCode(int stage)
      {
          //returns the string version of stage without removing the '-'
          return stage.ToString(CultureInfo.InvariantCulture);
      }

      /// <summary>
      /// Clears the statistics and zeroes the MWH baseline, but keeps _lastCharge and _lastStage.
      /// </summary>
      public void ResetEoh()
      {
          StatStage.Reset();
          _ChargeStartMWH = 0;
      }
  }
  #endregion

  #region TAP events
  /// <summary>
  /// Debounces raw tap readings so that ActiveTap changes only after a value has been stable.
  /// </summary>
  public class ExecTapEvents
  {
      private int _activeTap = -1;			// represents the current tap setting
      private int _transitTap = -1;		// represents the "new" tap setting
      private int _timeAtTransitTap = 0;	// seconds the "new" tap has been present

      public ExecTapEvents()
      { }

      /// <summary>
      /// Indicates the Active Tap. If no tap is present, -1 is returned.
      /// </summary>
      public int ActiveTap
      {
          get { return _activeTap; }
      }

      /// <summary>
      /// A reading equal to the previous one increments the counter, and any other reading restarts
      /// it at 0. A value therefore becomes active on its 16th consecutive call: the first call
      /// sets 0, and 15 more reach 15.
      /// </summary>
      public void Process(int tap)
      {
          if (_transitTap == tap)
          {
              _timeAtTransitTap++;
          }
          else
          {
              _transitTap = tap;
              _timeAtTransitTap = 0;
          }
          // the order is 1) Execute , 2) Databasewrite
          if (_timeAtTransitTap >= 15) // tap is stable
          {
              // Once stable, the tap keeps being reassigned on every further repeat; a changed
              // reading leaves the old active tap in place until the new one stabilizes.
              _activeTap = _transitTap;
          }
      }


  }
  #endregion

  #region Turnaround
  /// <summary>
  /// Measures turnaround time, which starts at end of heat and ends when power returns.
  /// </summary>
  public class ExecTurn
  {
      /// <summary>
      /// Starts true, so the turnaround is measured from the first call until power is first seen
      /// on.
      /// </summary>
      private bool _bTurnaround = true;
      private DateTime _timeStarted = DateTime.MinValue;
      private float _turnaroundSec = 0;

      public float TurnaroundMinutes
      {
          get { return (_turnaroundSec / 60); }
      }
      /// <summary>
      /// Call once per sample. _turnaroundSec is updated only while a turnaround is running, so
      /// after power returns it keeps the value from the last call before power.
      /// </summary>
      public void Process(bool eoh, bool powerOn, DateTime time)
      {
          // A new turnaround starts only if none is running, so repeated end-of-heat samples do
          // not move the start time.
          if (eoh && !_bTurnaround)
          {
              _bTurnaround = true;
              _timeStarted = time;
          }

          // Checked after the end-of-heat test, so a sample with both flags set ends the
          // turnaround at once without updating its duration.
          if (powerOn)
              _bTurnaround = false;

          if (_bTurnaround)
          {
              // Covers the initial turnaround, which has no end-of-heat time; it starts at the
              // first processed sample.
              if (_timeStarted == DateTime.MinValue)
                  _timeStarted = time;

              // Elapsed seconds from the start to this sample; TurnaroundMinutes divides the value
              // by 60.
              _turnaroundSec = (float)(time - _timeStarted).TotalSeconds;
          }

      }

  }
  #endregion



}

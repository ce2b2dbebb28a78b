/*
 * Decides, frame by frame, whether an end of heat has happened. Process compares the frame's
 * EndOfHeat, ExternalMWH, HeatNumber and, under LMF logic, LadleNumber with values remembered from
 * earlier frames, and it can also synthesize an EndOfHeat count from the Nexus digital inputs. A
 * detected change counts only after the furnace has built up enough on-time, which the caller
 * feeds in through SetFurnaceStatus and clears with Reset. The decision is exposed through
 * IsEohActive.
 */
using System;
using System.Globalization;

namespace Nexus
{
    /// <summary>
    /// End Of Heat descision maker
    /// </summary>
    public class ExecEoh : IExecute
    {
        #region Fields
        TimeSpan MinTimeOnForFurnaceActive
        {
            get
            {
                // The required on-time is 2 minutes with LMF logic and 10 minutes without, and
                // FurnaceActive needs strictly more than this.
                return _useLMFLogic ? TimeSpan.FromMinutes(2) : TimeSpan.FromMinutes(10);
            }
        }
        TimeSpan _timeFurnaceOn = new TimeSpan(0, 0, 0);
        TimeSpan _timeFurnaceOff = new TimeSpan(0, 0, 0);
        bool _nexusInputsEnaled;
        bool _useNexusEoh;
        int _lastEndOfHeat;
        float _lastExternalMWH;
        int _lastHeatNumber;
        int _lastLadleNumber;
        bool _lastNexusEoh;
        DateTime _lastFurnaceStatusSet = DateTime.MinValue;
        bool _useLMFLogic;
        private bool _systemIsAlert;
        bool _isEohActive;
        #endregion

        #region ctor

        public ExecEoh(bool useNexusEoh, bool nexusInputsEnabled, bool useLMFLogic, bool systemIsAlert)
        {
            this._useNexusEoh = useNexusEoh;
            this._nexusInputsEnaled = nexusInputsEnabled;
            this._useLMFLogic = useLMFLogic;
            this._systemIsAlert = systemIsAlert;
        }
        #endregion

        #region Methods
        public void Execute(Frame frame)
        {
            // Alert systems skip all processing, so IsEohActive keeps whatever value it last had.
            if (!this._systemIsAlert)
                Process(frame);
        }
        public bool IsEohActive
        {
            get { return this._isEohActive; }
            set { this._isEohActive = value; }
        }
        bool FurnaceActive
        {
            //this method calculates if the furnace has been on for more than the minimum on time
            get { return this._timeFurnaceOn > MinTimeOnForFurnaceActive; }
        }
        /// <summary>
        /// Must record on and off times for furnace status
        /// </summary>
        /// <param name="isOn">Status changed to ON</param>
        /// <param name="timeStamp">Sample time for this change</param>
        public void SetFurnaceStatus(bool isOn, DateTime timeStamp)
        {
            //must sum on and off times correctly for the eoh decision maker

            if (this._lastFurnaceStatusSet != DateTime.MinValue)
            {
                // The interval since the previous call is credited to the status passed now.
                // Example: calls at t=0 and t=5 min with isOn true add 5 minutes of on-time; the
                // first call after construction or Reset only records the time.
                if (isOn)
                {
                    this._timeFurnaceOn = this._timeFurnaceOn.Add(timeStamp - this._lastFurnaceStatusSet);
                }
                else
                {
                    this._timeFurnaceOff = this._timeFurnaceOff.Add(timeStamp - this._lastFurnaceStatusSet);
                }
            }

            this._lastFurnaceStatusSet = timeStamp;
        }

        public void Reset()
        {
            // Remembered heat, ladle, end-of-heat and MWh values are kept, so change detection
            // carries on across a reset.
            this._lastNexusEoh = false;
            this._lastFurnaceStatusSet = DateTime.MinValue;
            this._timeFurnaceOn = new TimeSpan(0, 0, 0);
            this._timeFurnaceOff = new TimeSpan(0, 0, 0);
        }
        #endregion

        #region Implemented methods
        void Process(Frame frame)
        {
            // When enabled and not PX1, a clear 256 bit in NexusInputs, with no accepted end of
            // heat on the previous frame, makes this code write the next EndOfHeat itself. The
            // count runs 1 to 100 and wraps: last 99 gives 100, last 100 gives 1. The written
            // value differs from the remembered one, so the check below sees a new end of heat.
            if (_useNexusEoh && !SharedSettings.Instance.ActiveSettingsModel.SystemIsPX1 && this._nexusInputsEnaled && frame["NexusInputs"] != null &&
                !((256 & Convert.ToUInt16(frame["NexusInputs"], CultureInfo.InvariantCulture)) > 0) && (!this._lastNexusEoh))
            {
                if (this._lastEndOfHeat < 100)
                {
                    frame["EndOfHeat"] = this._lastEndOfHeat + 1;
                }
                else
                {
                    frame["EndOfHeat"] = 1;
                }
            }
            bool externalMWHPresent = frame["ExternalMWH"] != null;
            // Convert.ToSingle of a missing value gives 0, so the presence flag keeps absence from
            // counting as a drop. A drop counts when this frame is below 3 and the remembered
            // value is above 6, for example 6.5 then 0.2.
            float externalMWH = Convert.ToSingle(frame["ExternalMWH"], CultureInfo.InvariantCulture);
            bool isExternalMWH = externalMWHPresent && externalMWH < 3.0f && _lastExternalMWH > 6.0f;
            if (externalMWHPresent)
                this._lastExternalMWH = externalMWH;
            bool endOfHeatPresent = frame["EndOfHeat"] != null;
            int endOfHeat = Convert.ToInt32(frame["EndOfHeat"], CultureInfo.InvariantCulture);
            bool isEndOfHeat = endOfHeatPresent && endOfHeat != this._lastEndOfHeat;
            if (endOfHeatPresent)
                this._lastEndOfHeat = endOfHeat;
            // HeatNumber is read before the LMF block but remembered only after it, so the ladle
            // check compares against the previous frame's heat number.
            int heatNumber = Convert.ToInt32(frame["HeatNumber"], CultureInfo.InvariantCulture);
            bool ladleHeatPresent = false;
            int ladleNumber = -1;
            bool isLadleHeatNumber = false;
            if (_useLMFLogic)
            {
                try
                {
                    ladleHeatPresent = frame["HeatNumber"] != null && frame["LadleNumber"] != null;
                    ladleNumber = Convert.ToInt32(frame["LadleNumber"], CultureInfo.InvariantCulture);
                    // Under LMF, both the heat number and the ladle number must change on the same
                    // frame.
                    isLadleHeatNumber = ladleHeatPresent && ((heatNumber != this._lastHeatNumber) && (!(ladleNumber == this._lastLadleNumber)));
                    this._lastLadleNumber = ladleNumber;
                }
                catch (Exception ex)
                {
                    Diagnostic.Send(new DiagnosticMsg(MsgType.Warning, "LMF - End of Heat error, summaries will not be generated", ex));
                }
            }
            bool heatNumberPresent = frame["HeatNumber"] != null;
            bool isHeatNumber = heatNumberPresent && heatNumber != this._lastHeatNumber;
            if (heatNumberPresent)
                this._lastHeatNumber = heatNumber;

            // Sent on every frame where none of the sources is present.
            if (!endOfHeatPresent && !heatNumberPresent && !ladleHeatPresent)
            {
                Diagnostic.Send(new DiagnosticMsg(MsgType.Warning, "End of Heat is not being received. Heat summaries won't be generated."));
            }
            // Any detected change counts only while the accumulated furnace on-time exceeds the
            // minimum.
            IsEohActive = this.FurnaceActive && (isEndOfHeat || isExternalMWH || isHeatNumber || isLadleHeatNumber);
            // The remembered Nexus flag mirrors the result, so the Nexus inputs cannot add another
            // EndOfHeat on the frame right after one was accepted.
            if (this._useNexusEoh)
            {
                if (this.IsEohActive)
                {
                    this._lastNexusEoh = true;
                }
                else
                {
                    this._lastNexusEoh = false;
                }                     
            }
        }
        #endregion
    }
}

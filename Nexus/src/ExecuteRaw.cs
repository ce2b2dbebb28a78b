/*
 * Turns each raw frame into a statistics summary and passes it to the database writer. The
 * constructor copies flags and the tap table from the settings model. Initialize must run before
 * Execute: it reads the variable list from an XML file chosen by mode, adds entries from an
 * optional CustomVariables.xml, builds FrameStatistics from them and loads tap settings into
 * _tapPair. On each frame, Execute stamps TappingPhase and derives the phase currents and on/off
 * state, unless the system is in alert mode. It then updates the statistics, sends a timestamped
 * clone of the summary as a Sample frame and resets the statistics.
 */
using System;
using System.Collections;
using System.Data;
using System.Globalization;
using System.IO;
using System.Reflection;
using System.Text;
using System.Xml;

namespace Nexus
{
    /// <summary>
    /// Processes raw frames and calculates statistics
    /// </summary>
    public class ExecuteRaw : IExecute
    {
        /// <summary>
        /// Its first table supplies one row per tap, which Initialize reads.
        /// </summary>
        private DataSet _tapRatiosConfig;
        /// <summary>
        /// Receives every summary frame built by Execute.
        /// </summary>
        private DBWriterEventHandler _dBWriterHandler;

        /// <summary>
        /// Contains the Tap information
        /// </summary>
        private Hashtable _tapPair = new Hashtable();

        /// <summary>
        /// Contains the information to calculates the statistics
        /// </summary>
        private FrameStatistics StatSummary;

        /// <summary>
        /// When false, Initialize drops the names listed in _flickerVariables from the main
        /// variable file.
        /// </summary>
        private bool _includeFlickerVariables;
        private bool _isLMF;
        /// <summary>
        /// When true, Execute skips TappingPhase and CalculateInternals; _isOn then keeps its last
        /// value, which starts as false.
        /// </summary>
        private bool _systemIsAlert;
        /// <summary>
        /// Phase currents, their average and the on/off flag are rebuilt by CalculateInternals on
        /// each frame; _isOn is what StatSummary.Calculate receives.
        /// </summary>
        private float _Ia;
        private float _Ib;
        private float _Ic;
        private float _Iavg;
        private bool _isOn;

        /// <summary>
        /// Comma-separated names; the filter in Initialize uses string.Contains, a substring test
        /// against this whole text.
        /// </summary>
        private string _flickerVariables = "FLK_Inst_Va,FLK_Inst_Vb,FLK_Inst_Vc,FLK_PST_Va,FLK_PST_Vb,FLK_PST_Vc,FLK_PLT_Va,FLK_PLT_Vb,FLK_PLT_Vc";

        /// <summary>
        /// Static, so one value is shared by every instance, and Execute copies it into each frame.
        /// </summary>
        private static float _TappingPhase;

        /// <summary>
        /// Initialize all the class variables, reads necessary data from the database model
        /// and saves it in memory
        /// </summary>
        /// <param name="model">
        /// Contains all required database data
        /// </param>
        /// <param name="handler">
        /// DB writer handler provided by the main application
        /// </param>
        public ExecuteRaw(SettingsModel model, DBWriterEventHandler handler)
        {
            // Settings are read only here; later changes to the model do not reach this instance.
            if (model == null)
                throw new ArgumentNullException("model");

            _dBWriterHandler = handler;
            _tapRatiosConfig = model.TapRatios;
            _includeFlickerVariables = model.EnableFlicker;
            _isLMF = model.LMFEnabled;
            _systemIsAlert = model.SystemIsAlert;
        }

        public static float TappingPhase
        {
            get
            {
                return _TappingPhase;
            }
            set
            {
                _TappingPhase = value;
            }
        }

        /// <summary>
        /// Based on the variable furnacetap
        /// returns the appropriate value for related to the Tap information
        /// </summary>
        private TapPair GetTapPair(Frame frame)
        {
            // The fallback result when FurnaceTap is null or the tap number has no entry.
            var t = new TapPair();

            if (frame["FurnaceTap"] != null)
            {
                // Convert.ToByte throws OverflowException for numbers outside 0 to 255, and the
                // exception leaves this method.
                byte tap = Convert.ToByte(frame["FurnaceTap"], System.Globalization.CultureInfo.InvariantCulture);

                if (_tapPair.ContainsKey((int)tap))
                {
                    try
                    {
                        // An entry that is not a TapPair falls to the general catch and yields a
                        // fresh TapPair. A thread interrupt is rethrown so it is not swallowed.
                        t = (TapPair)_tapPair[(int)tap];
                    }
                    catch (System.Threading.ThreadInterruptedException)
                    {
                        throw;
                    }
                    catch
                    {
                        t = new TapPair();
                    }
                }
            }

            return t;
        }

        /// <summary>
        /// Calculates internal state variable and averages
        /// </summary>
        /// <remarks>
        /// Calculation of interval values (Ia, Ib, Ic, Iavg, isOn).
        /// This calculations are needed to properly calculate the statistics.
        /// </remarks>
        private void CalculateInternals(Frame frame)
        {
            if (SharedSettings.Instance.ActiveSettingsModel.SystemIsPX1)
            {
                // In PX1 mode the secondary currents SecIA to SecIC stand in for the phase
                // currents.
                _Ia = Convert.ToSingle(frame["SecIA"], System.Globalization.CultureInfo.InvariantCulture);
                _Ib = Convert.ToSingle(frame["SecIB"], System.Globalization.CultureInfo.InvariantCulture);
                _Ic = Convert.ToSingle(frame["SecIC"], System.Globalization.CultureInfo.InvariantCulture);
            }
            else
            {
                _Ia = Convert.ToSingle(frame["Ia"], System.Globalization.CultureInfo.InvariantCulture);
                _Ib = Convert.ToSingle(frame["Ib"], System.Globalization.CultureInfo.InvariantCulture);
                _Ic = Convert.ToSingle(frame["Ic"], System.Globalization.CultureInfo.InvariantCulture);
            }


            // Wye-Delta
            if (GetTapPair(frame).WyeDelta)
                _Iavg = (float)Math.Sqrt((_Ia * _Ia + _Ib * _Ib + _Ic * _Ic) / 3);
            else
                _Iavg = (_Ia + _Ib + _Ic) / 3;

            // _Iavg is the RMS of the three currents for a wye-delta tap and their plain mean
            // otherwise; for example, 100, 200 and 200 give sqrt(90000 / 3) ≈ 173.2 versus 166.7.
            // Here it is used only to decide _isOn and is not written to the frame.
            if (DigitArcValidator.Instance.IsDigitArc)
            {
                // DigitArc mode uses a threshold of 5 instead of 100.
                _isOn = _Iavg >= 5;
            }
            else
            {
                if (SharedSettings.Instance.ActiveSettingsModel.SystemIsPX1)
                {
                    // PX1 takes the state from FurnaceZeroCurrent, inverted, instead of from a
                    // current threshold.
                    _isOn = !Convert.ToBoolean(frame["FurnaceZeroCurrent"], System.Globalization.CultureInfo.InvariantCulture);
                }
                else
                {
                    _isOn = _Iavg >= 100;
                }
            }
        }

        /// <summary>
        /// This method is executed after receiving a packet of raw data. 
        /// </summary>
        /// <remarks>
        /// Calls other private methods to accumulate/calcuate the statistics 
        /// of the variables defined in the configuration.
        /// </remarks>
        public void Execute(Frame frame)
        {
            if (!_systemIsAlert)
            {
                try
                {
                    // Any exception from this write is swallowed, so processing continues without
                    // TappingPhase.
                    frame["TappingPhase"] = _TappingPhase;
                }
                catch
                {
                }

                CalculateInternals(frame);
            }


            // StatSummary is created in Initialize, so Execute depends on Initialize having run
            // first.
            StatSummary.Calculate(frame, _isOn);

            // A clone is sent because the live summary is reset right after the handler call.
            var tosend = (Frame)StatSummary.GetSummary().Clone();
            // DateTime keeps the source frame's timestamp; UtcDateTime records when the summary
            // was built.
            tosend.DateTime = frame.DateTime;
            tosend.UtcDateTime = DateTime.UtcNow;

            // Send back frame and frame type
            _dBWriterHandler.Invoke(tosend, new DBEventArgs(FrameType.Sample));

            // Each call therefore sends statistics for exactly one frame.
            Reset();
        }

        /// <summary>
        /// Reset statistic module
        /// </summary>
        private void Reset()
        {
            StatSummary.Reset();
        }


        /// <summary>
        /// Builds the variable list, creates StatSummary and loads the tap table. A second call
        /// would add tap numbers already present, and Hashtable.Add throws on those.
        /// </summary>
        public void Initialize()
        {
            // Collects OperationTag entries from both XML files in file order, the main file
            // first.
            ArrayList arrayList = new ArrayList();
            XmlDocument _xmlDoc = new XmlDocument();

            // In case digitArc singleTap mode is activated the variable list changes
            string xmlFileName = Path.GetDirectoryName(Assembly.GetExecutingAssembly().Location) + "\\NexusVariables.xml";
            if (DigitArcValidator.Instance.IsDigitArc)
            {
                // The DigitArc file replaces the default name.
                xmlFileName = xmlFileName = Path.GetDirectoryName(Assembly.GetExecutingAssembly().Location) + "\\DigitArc_ NexusVariables.xml";
            }

            if (SharedSettings.Instance.ActiveSettingsModel.SystemIsPX1)
            {
                // Checked after DigitArc, so PX1 mode wins when both flags are set.
                xmlFileName = Path.GetDirectoryName(Assembly.GetExecutingAssembly().Location) + "\\VM1Map.xml";
            }

            XmlDocument customIMutxmlDoc = new XmlDocument();
            string path = Path.GetDirectoryName(Assembly.GetExecutingAssembly().Location);

            StringBuilder sb = new StringBuilder();
            sb.Append(path);
            sb.Append("\\..\\");
            // CustomVariables.xml is looked up one directory above the assembly's folder.
            sb.Append("CustomVariables.xml");

            string customIMuCsv = sb.ToString();

            // The format call has no arguments and returns the path unchanged when it contains no
            // braces.
            _xmlDoc.Load(string.Format(xmlFileName, Array.Empty<object>()));
            // Only the children of the first RawModel element are read.
            foreach (XmlNode curNode in _xmlDoc.GetElementsByTagName("RawModel")[0].ChildNodes)
            {
                // Attributes are matched by name, so their order in the XML does not matter.
                int iCount = curNode.Attributes.Count;
                string name = "";
                string output = "";
                string type = "";
                for (int x = 0; x < iCount; x++)
                {
                    switch (curNode.Attributes[x].Name)
                    {
                        case "Name":
                            name = curNode.Attributes[x].InnerText;
                            break;
                        case "OType":
                            switch (curNode.Attributes[x].InnerText.Trim())
                            {
                                case "OType.Average":
                                    {
                                        break;
                                    }

                                case "OType.AvgOff":
                                    {
                                        break;
                                    }

                                case "OType.AvgOn":
                                    {
                                        break;
                                    }

                                case "OType.Delta":
                                    {
                                        break;
                                    }

                                case "OType.ElapsedMinutes":
                                    {
                                        break;
                                    }

                                case "OType.First":
                                    {
                                        break;
                                    }

                                case "OType.IntegratorOn":
                                    {
                                        break;
                                    }

                                case "OType.Last":
                                    {
                                        break;
                                    }

                                case "OType.Last20PercentAvgOn":
                                    {
                                        break;
                                    }

                                case "OType.LastNotNull":
                                    {
                                        break;
                                    }

                                case "OType.LastNotZero":
                                    {
                                        break;
                                    }

                                case "OType.LastNotNegative":
                                    {
                                        break;
                                    }

                                case "OType.LastNotZeroBeforeReset":
                                    {
                                        break;
                                    }

                                case "OType.MaxOn":
                                    {
                                        break;
                                    }

                                case "OType.MinOn":
                                    {
                                        break;
                                    }

                                case "OType.Nothing":
                                    {
                                        break;
                                    }

                                case "OType.ReserveOnly":
                                    {
                                        break;
                                    }

                                case "OType.StandardDeviationOn":
                                    {
                                        break;
                                    }

                                case "OType.TimeFirst":
                                    {
                                        break;
                                    }

                                case "OType.TimeLast":
                                    {
                                        break;
                                    }
                            }


                            break;
                        case "Type":
                            type = curNode.Attributes[x].InnerText;
                            break;
                        case "Output":
                            output = curNode.Attributes[x].InnerText;
                            break;
                    }
                }
                // Flicker names are kept when flicker is enabled and skipped otherwise; the custom
                // file below has no such filter.
                if (_includeFlickerVariables || !_flickerVariables.Contains(name))
                {
                    // Only nodes with exactly four attributes become tags.
                    if (iCount == 4)
                    {
                        // Each tag is built with OType.Last, with the name, output and type read
                        // from its attributes.
                        arrayList.Add(new OperationTag(name, output, OType.Last, type));
                    }
                }
            }



            // Without the custom file, only the main list is used.
            if (File.Exists(customIMuCsv))
            {
                customIMutxmlDoc.Load(string.Format(customIMuCsv, Array.Empty<object>()));
                foreach (XmlNode curNode in customIMutxmlDoc.GetElementsByTagName("RawModel")[0].ChildNodes)
                {
                    int iCount = curNode.Attributes.Count;
                    string name = "";
                    string output = "";
                    string type = "";
                    for (int x = 0; x < iCount; x++)
                    {
                        switch (curNode.Attributes[x].Name)
                        {
                            case "Name":
                                name = curNode.Attributes[x].InnerText;
                                break;
                            case "OType":
                                switch (curNode.Attributes[x].InnerText.Trim())
                                {
                                    case "OType.Average":
                                        {
                                            break;
                                        }

                                    case "OType.AvgOff":
                                        {
                                            break;
                                        }

                                    case "OType.AvgOn":
                                        {
                                            break;
                                        }

                                    case "OType.Delta":
                                        {
                                            break;
                                        }

                                    case "OType.ElapsedMinutes":
                                        {
                                            break;
                                        }

                                    case "OType.First":
                                        {
                                            break;
                                        }

                                    case "OType.IntegratorOn":
                                        {
                                            break;
                                        }

                                    case "OType.Last":
                                        {
                                            break;
                                        }

                                    case "OType.Last20PercentAvgOn":
                                        {
                                            break;
                                        }

                                    case "OType.LastNotNull":
                                        {
                                            break;
                                        }

                                    case "OType.LastNotZero":
                                        {
                                            break;
                                        }

                                    case "OType.LastNotNegative":
                                        {
                                            break;
                                        }

                                    case "OType.LastNotZeroBeforeReset":
                                        {
                                            break;
                                        }

                                    case "OType.MaxOn":
                                        {
                                            break;
                                        }

                                    case "OType.MinOn":
                                        {
                                            break;
                                        }

                                    case "OType.Nothing":
                                        {
                                            break;
                                        }

                                    case "OType.ReserveOnly":
                                        {
                                            break;
                                        }

                                    case "OType.StandardDeviationOn":
                                        {
                                            break;
                                        }

                                    case "OType.TimeFirst":
                                        {
                                            break;
                                        }

                                    case "OType.TimeLast":
                                        {
                                            break;
                                        }
                                }


                                break;
                            case "Type":
                                type = curNode.Attributes[x].InnerText;
                                break;
                            case "Output":
                                output = curNode.Attributes[x].InnerText;
                                break;
                        }
                    }


                    // Same four-attribute rule as the main file.
                    if (iCount == 4)
                    {
                        arrayList.Add(new OperationTag(name, output, OType.Last, type));
                    }
                }
            }




            // The statistics object is built only after both lists are complete, so custom
            // variables share it.
            StatSummary = new FrameStatistics(arrayList, _isLMF);


            // Rows come from the first table of the TapRatios set captured by the constructor.
            DataTable tap = _tapRatiosConfig.Tables[0];
            int num = tap.Rows.Count;

            if (num > 0)
            {
                for (int x = 0; x < num; x++)
                {
                    DataRow _tempRow = tap.Rows[x];
                    // TapNumber must be stored as a byte, or the unboxing throws and Initialize
                    // fails.
                    byte tapNumber = (byte)_tempRow["TapNumber"];

                    // This local shadows the field; the field is reached through this._tapPair
                    // below.
                    var _tapPair = new TapPair();

                    // Each column is read in its own try, so a missing or mistyped Current, Ratio
                    // or WyeDelta leaves only that member at its default. Thread interrupts are
                    // still rethrown.
                    try
                    {
                        _tapPair.NominalCurrent = (float)_tempRow["Current"];
                    }
                    catch (System.Threading.ThreadInterruptedException)
                    {
                        throw;
                    }
                    catch
                    {
                    }
                    try
                    {
                        _tapPair.Ratio = (float)_tempRow["Ratio"];
                    }
                    catch (System.Threading.ThreadInterruptedException)
                    {
                        throw;
                    }
                    catch
                    {
                    }
                    try
                    {
                        _tapPair.WyeDelta = (bool)_tempRow["WyeDelta"];
                    }
                    catch (System.Threading.ThreadInterruptedException)
                    {
                        throw;
                    }
                    catch
                    {
                    }
                    // Keys are ints, matching the (int) lookups in GetTapPair.
                    this._tapPair.Add((int)tapNumber, _tapPair);
                }
            }
            // Reset StatSummary
            Reset();
        }
    }
}

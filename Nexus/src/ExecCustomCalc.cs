/*
 * Evaluates user-defined formulas against the current frame and writes each result back into the
 * frame. Execute copies every frame tag into a case-insensitive table of string values, then
 * parses each calculation in list order, storing its result both in that table and in the frame,
 * converted to the output tag's declared type.
 */
using System;
using System.Collections;
using System.Globalization;
using Nexus;
using Nexus.Parser;

namespace Nexus
{
    public class ExecCustomCalc : IExecute
    {
        private ArrayList _calculations;

        public ExecCustomCalc(ArrayList tagCalculations)
        {
            // The list is kept by reference and read on every Execute; an empty list makes Execute
            // do nothing.
            this._calculations = tagCalculations;
        }

        public void Execute(Frame frame)
        {
            if (frame == null) throw new ArgumentNullException("frame");

            if (this._calculations.Count > 0)
            {
                Hashtable variables = new Hashtable(new CaseInsensitiveHashCodeProvider(CultureInfo.InvariantCulture),
                                                    new CaseInsensitiveComparer(CultureInfo.CurrentCulture));                
                foreach (TagMetaData tag in frame)
                {
                    object value = frame[tag.Name];
                    //A TagMetaData always has a corresponding non-null value - using a Hashtable,
                    // be sure to always supply a non-null entry so all Formulas are calculated.
                    string stringValue = string.Empty;
                    if (value != null)
                        stringValue = value.ToString();
                    variables.Add(tag.Name, stringValue);
                }

                ExpressionParser parser = new ExpressionParser();
                foreach (TagCalculation calculation in this._calculations)
                {
                    try
                    {
                        double result = parser.Parse(calculation.Formula, variables);
                        // Writing the result back into the table lets a later formula use an
                        // earlier output. Example: with A = 3, Out1 = A*2 gives 6, then Out2 =
                        // Out1+1 sees "6" and gives 7.
                        variables[calculation.OutputVar] = result.ToString(CultureInfo.InvariantCulture);

                        string varDataType = frame.GetInputType(calculation.OutputVar).FullName;
                        // The double is narrowed to the output tag's input type; integer casts
                        // drop the fraction, so 6.7 stored to an Int32 tag becomes 6.
                        switch (varDataType)
                        {
                            case "System.Single":
                                frame[calculation.OutputVar] = (float)result;
                                break;
                            case "System.Double":
                                frame[calculation.OutputVar] = (double)result;
                                break;
                            case "System.Byte":
                                frame[calculation.OutputVar] = (byte)result;
                                break;
                            case "System.Int16":
                                frame[calculation.OutputVar] = (Int16)result;
                                break;
                            case "System.Int32":
                                frame[calculation.OutputVar] = (Int32)result;
                                break;
                            case "System.Int64":
                                frame[calculation.OutputVar] = (Int64)result;
                                break;
                            // Any other type, strings included, receives the double itself.
                            default: //System.String
                                frame[calculation.OutputVar] = result;
                                break;
                        }

                    }
                    catch (Exception ex)
                    {
                        // A failing formula is reported and skipped; its output keeps its earlier
                        // value in both the table and the frame, and later formulas still run.
                        Diagnostic.Send(
                            new DiagnosticMsg(MsgType.Warning,
                                string.Format(CultureInfo.InvariantCulture,
                                    "ExecCustomCalc.Execute: Could not evaluate: {0} = {1} ({2})",
                                    calculation.OutputVar,
                                    calculation.Formula,
                                    ex.Message),
                                ex));
                    }
                }
            }
        }
    }
}

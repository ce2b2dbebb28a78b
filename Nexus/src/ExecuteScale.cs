/*
 * Scales each frame value in place by position. Initialize stores clones of the tag metadata in
 * order, and Execute multiplies value i by the Scale of entry i and converts it to the type named
 * by that entry's OutType. Boolean and string values are converted without scaling. A cast or
 * overflow failure logs a warning and nulls that value. A runtime type not in the switch throws
 * NexusException, which is not caught here. ScaleTag is a separate name and scale pair.
 */
using System;
using System.Collections;
using System.Globalization;

namespace Nexus
{
    public class ExecuteScale : IExecute
    {
        /// <summary>
        /// Position i must describe frame value i, so Initialize has to receive the tags in the
        /// same order as the frame's ValueArray.
        /// </summary>
        private ArrayList _scale;

        public ExecuteScale()
        {
            _scale = new ArrayList();
        }

        /// <summary>
        /// Each call appends to the entries already stored, so calling it twice shifts the index
        /// mapping.
        /// </summary>
        public void Initialize(System.Collections.IEnumerable list)
        {
            if (list == null)
                throw new ArgumentNullException("list");

            foreach (TagMetaData taq in list)
            {
                // Clones are stored, so later edits to the caller's tags do not change scaling.
                _scale.Add(taq.Clone());
            }
        }

        public void Execute(Frame frame)
        {
            if (frame == null)
                throw new ArgumentNullException("frame");

            for (int i = 0; i < frame.ValueArray.Count; i++)
            {
                // Null values are skipped and stay null.
                if (frame.ValueArray[i] != null)
                {
                    try
                    {
                        // The switch is on the boxed value's runtime type, so each case can unbox
                        // to the exact type.
                        switch (Type.GetTypeCode(frame.ValueArray[i].GetType()))
                        {
                            case TypeCode.UInt16:
                                // For example, a UInt16 of 1234 with a Scale of 0.1 and an OutType
                                // of System.Single becomes 123.4.
                                frame.ValueArray[i] = Convert.ChangeType(((TagMetaData)_scale[i]).Scale * (UInt16)frame.ValueArray[i],
                                                                        System.Type.GetType(((TagMetaData)_scale[i]).OutType), System.Globalization.CultureInfo.InvariantCulture);
                                break;
                            case TypeCode.Int16:
                                frame.ValueArray[i] = Convert.ChangeType(((TagMetaData)_scale[i]).Scale * (Int16)frame.ValueArray[i],
                                                                        System.Type.GetType(((TagMetaData)_scale[i]).OutType), System.Globalization.CultureInfo.InvariantCulture);
                                break;

                            case TypeCode.UInt32:
                                frame.ValueArray[i] = Convert.ChangeType(((TagMetaData)_scale[i]).Scale * (UInt32)frame.ValueArray[i],
                                                                        System.Type.GetType(((TagMetaData)_scale[i]).OutType), System.Globalization.CultureInfo.InvariantCulture);
                                break;

                            case TypeCode.Int32:
                                frame.ValueArray[i] = Convert.ChangeType(((TagMetaData)_scale[i]).Scale * (Int32)frame.ValueArray[i],
                                                                        System.Type.GetType(((TagMetaData)_scale[i]).OutType), System.Globalization.CultureInfo.InvariantCulture);
                                break;

                            case TypeCode.UInt64:
                                frame.ValueArray[i] = Convert.ChangeType(((TagMetaData)_scale[i]).Scale * (UInt64)frame.ValueArray[i],
                                                                        System.Type.GetType(((TagMetaData)_scale[i]).OutType), System.Globalization.CultureInfo.InvariantCulture);
                                break;

                            case TypeCode.Single:
                                frame.ValueArray[i] = Convert.ChangeType(((TagMetaData)_scale[i]).Scale * (Single)frame.ValueArray[i],
                                                                        System.Type.GetType(((TagMetaData)_scale[i]).OutType), System.Globalization.CultureInfo.InvariantCulture);
                                break;

                            case TypeCode.Double:
                                frame.ValueArray[i] = Convert.ChangeType(((TagMetaData)_scale[i]).Scale * (Double)frame.ValueArray[i],
                                                                        System.Type.GetType(((TagMetaData)_scale[i]).OutType), System.Globalization.CultureInfo.InvariantCulture);
                                break;

                            case TypeCode.Byte:
                                frame.ValueArray[i] = Convert.ChangeType(((TagMetaData)_scale[i]).Scale * (Byte)frame.ValueArray[i],
                                                                        System.Type.GetType(((TagMetaData)_scale[i]).OutType), System.Globalization.CultureInfo.InvariantCulture);
                                break;


                            case TypeCode.SByte:
                                frame.ValueArray[i] = Convert.ChangeType(((TagMetaData)_scale[i]).Scale * (SByte)frame.ValueArray[i],
                                                                        System.Type.GetType(((TagMetaData)_scale[i]).OutType), System.Globalization.CultureInfo.InvariantCulture);
                                break;

                            // Booleans are converted to OutType without applying Scale.
                            case TypeCode.Boolean:
                                frame.ValueArray[i] = Convert.ChangeType((Boolean)frame.ValueArray[i],
                                                                        System.Type.GetType(((TagMetaData)_scale[i]).OutType), System.Globalization.CultureInfo.InvariantCulture);
                                break;

                            // Strings are parsed into OutType with the invariant culture and are
                            // not scaled.
                            case TypeCode.String:
                                frame.ValueArray[i] = Convert.ChangeType((String)frame.ValueArray[i],
                                                                        System.Type.GetType(((TagMetaData)_scale[i]).OutType), System.Globalization.CultureInfo.InvariantCulture);
                                break;

                            default:
                                // Other types, such as Char or Decimal, end processing of the
                                // whole frame because this exception is not one of the two caught
                                // below.
                                throw new NexusException("ExecuteScale: Unsupported type");
                        }
                    }
                    catch (System.InvalidCastException e)
                    {
                        // The warning records the original value before the slot is cleared.
                        Diagnostic.Send(new DiagnosticMsg(MsgType.Warning, "ExecuteScale: Invalid Cast " + frame.NameArray[i].ToString() + " = " + frame.ValueArray[i].ToString(), e));
                        // The failed value becomes null and the loop moves on to the next index.
                        frame.ValueArray[i] = null;
                    }
                    catch (System.OverflowException e)
                    {
                        Diagnostic.Send(new DiagnosticMsg(MsgType.Warning, "ExecuteScale: Overflow " + frame.NameArray[i].ToString() + " = " + frame.ValueArray[i].ToString(), e));
                        frame.ValueArray[i] = null;
                    }
                }
            }
        }

    }

    /// <summary>
    /// Simple name and scale pair with no behavior; as a struct, it is copied on assignment.
    /// </summary>
    public struct ScaleTag
    {
        private string _name;
        private float _scale;

        public ScaleTag(string name, float scale)
        {
            _name = name;
            _scale = scale;
        }

        public string Name
        {
            get
            {
                return _name;
            }

            set
            {
                _name = value;
            }
        }

        public float Scale
        {
            get
            {
                return _scale;
            }

            set
            {
                _scale = value;
            }
        }
    }
}

/*
 * Decodes a raw byte block into typed values, one per TagMetaData in the list given at
 * construction, reading the bytes strictly in list order through a single BinaryReader. Each tag's
 * Type string picks how many bytes are read, and its Transform picks how words are combined,
 * scaled or folded. Each result is written to output at the tag's index, so output must already
 * hold at least as many elements as there are tags. Values pass through Swap after reading, except
 * in the branches that read directly.
 */
using System;
using System.Collections;
using System.IO;

namespace Nexus
{
    /// Class to adapt read items
    public class ModbusReadAdapter
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="ModbusReadAdapter"/> class.
        /// </summary>
        /// <param name="dataTypes">The data types.</param>
        public ModbusReadAdapter(ArrayList dataTypes)
        {
            // The list is held by reference, so later changes to it change what Transform decodes.
            _dataTypes = dataTypes;
        }

        /// <summary>
        /// Transforms the specified input into the specified output format using this adapter.
        /// </summary>
        /// <param name="input">The input.</param>
        /// <param name="output">The output.</param>
        public void Transform(byte[] input, ArrayList output)
        {
            // Writing uses the indexer, which cannot grow the list, so output needs its slots
            // before the call.
            if (output == null)
            {
                throw new ArgumentNullException("output");
            }

            // A null input makes the MemoryStream constructor throw. Too few bytes make a read
            // throw EndOfStreamException, after entries for earlier tags have already been
            // written.
            using (var ms = new MemoryStream(input))
            {
                using (var br = new BinaryReader(ms))
                {
                    // The reader only moves forward, so every branch must consume exactly its
                    // tag's bytes, or all later tags shift.
                    for (var i = 0; i < _dataTypes.Count; i++)
                    {
                        var var = (TagMetaData) this._dataTypes[i];
                        switch (var.Type)
                        {
                            case "System.Int16": //short
                            {
                                output[i] = Swap.Int16(br.ReadInt16());
                                break;
                            }
                            case "System.UInt16": //ushort
                            {
                                switch (var.Transform)
                                {
                                    case Transformation.F8:
                                        var temp = Swap.UInt16(br.ReadUInt16());
                                        switch (temp)
                                        {
                                            // Folds the value back into 0..1000: 1500 and 2500
                                            // both give 500, and 3200 gives 800. A value of 4000
                                            // or more leaves output[i] unchanged.
                                            case var n when (n >= 0 && n <= 1000):
                                                output[i] = temp;
                                                break;
                                            case var n when (n > 1000 && n < 3000):
                                                output[i] = Convert.ToUInt16(Math.Abs(2000 - temp));
                                                break;
                                            case var n when (n >= 3000 && n < 4000):
                                                output[i] = Convert.ToUInt16(4000 - temp);
                                                break;
                                            default: // Invalid
                                                break;
                                        }
                                        break;
                                    case Transformation.DecodeEI_P:
                                    case Transformation.DecodeEI_V:
                                    {
                                        // Two bytes per register, and one register when ReadCount
                                        // is null; e.g. ReadCount 4 reads 8 bytes as ASCII.
                                        // Trailing NUL padding is trimmed.
                                        var bytes = br.ReadBytes(2 * (var.ReadCount ?? 1));
                                        output[i] = System.Text.Encoding.ASCII.GetString(bytes).TrimEnd((char) 0);
                                    }
                                        break;
                                    case Transformation.Dummy:
                                    {
                                        // Bytes are consumed only to keep later tags aligned;
                                        // output[i] keeps whatever it held.
                                        br.ReadBytes(2 * (var.ReadCount ?? 1));
                                    }
                                        break;
                                    default:
                                        output[i] = Swap.UInt16(br.ReadUInt16());
                                        break;
                                }
                                break;
                            }
                            case "System.UInt32": //uint
                            {
                                switch (var.Transform)
                                {
                                    case Transformation.F7:
                                        // Fixed point with 16 fraction bits: a swapped value of
                                        // 98304 becomes 1.5f. A float is stored, not a uint.
                                        output[i] = Swap.UInt32(br.ReadUInt32()) / 65536f;
                                        break;
                                    case Transformation.F3:
                                        var temp1 = br.ReadUInt16();
                                        var temp2 = br.ReadUInt16();
                                        // The second word read becomes the high half: swapped
                                        // words 0x0001 then 0x0002 give 0x00020001, which is
                                        // 131073. The shift makes the expression int, so an int is
                                        // stored.
                                        output[i] = (Swap.UInt16(temp2) << 16) | (Swap.UInt16(temp1));
                                        break;
                                    default:
                                        output[i] = Swap.UInt32(br.ReadUInt32());
                                        break;
                                }
                            }
                                break;
                            case "System.Int32": //int
                            {
                                if (var.Transform == Transformation.F7)
                                {
                                    output[i] = Swap.Int32(br.ReadInt32()) / 65536f;
                                }
                                else if (var.Transform == Transformation.F3)
                                {
                                    var temp1 = br.ReadInt16();
                                    var temp2 = br.ReadInt16();
                                    // The low word is cast to ushort so its sign does not spread
                                    // into the high half: high 1 and low -1 give 0x0001FFFF
                                    // (131071) rather than -1.
                                    output[i] = (Swap.Int16(temp2) << 16) | (ushort)(Swap.Int16(temp1));
                                }
                                else
                                {
                                    output[i] = Swap.Int32(br.ReadInt32());
                                }
                            }
                                break;
                            case "System.UInt64": //ulong
                            {
                                output[i] = Swap.UInt64(br.ReadUInt64());
                            }
                                break;
                            case "System.Single": //float
                            {
                                switch (var.Transform)
                                {
                                    case Transformation.F7:
                                        output[i] = Swap.Single(br.ReadSingle());
                                        break;
                                    case Transformation.F3:
                                    {
                                        var temp1 = br.ReadUInt16();
                                        // Same word order as the integer F3 case. The 32 bits are
                                        // then reinterpreted as a float by BitConverter in the
                                        // machine's byte order.
                                        var data = (Swap.UInt16(br.ReadUInt16()) << 16) | (Swap.UInt16(temp1));
                                        var singleBytes = BitConverter.GetBytes(data);
                                        output[i] = BitConverter.ToSingle(singleBytes, 0);
                                    }
                                        break;
                                    case Transformation.F1:
                                        // Only this exact model string in the active settings
                                        // takes the Swap path; any other model reads the float as
                                        // stored.
                                        if (SharedSettings.Instance.ActiveSettingsModel.PMMeterModel == "Acuvim II")
                                        {
                                            output[i] = Swap.Single(br.ReadSingle());
                                        }
                                        else
                                        {
                                            output[i] = br.ReadSingle();
                                        }
                                        break;
                                    default:
                                        // Types with no listed transform read the float in
                                        // BinaryReader's little-endian order without Swap.
                                        output[i] = br.ReadSingle();
                                        break;
                                }
                            }
                                break;
                            default:
                                // Any other Type stops the loop; entries for earlier tags are
                                // already written to output.
                                throw new InvalidCastException("Invalid data type");
                        }
                    }
                }
            }
        }

        /// the data types
        private readonly ArrayList _dataTypes;
    }
}

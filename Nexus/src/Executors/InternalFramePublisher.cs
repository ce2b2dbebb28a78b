using System;
using System.Collections.Generic;
using Nexus.Modbus;
using Nexus.Models;

namespace Nexus.Executors
{
    /// <summary>
    /// Publishes the variables of an acquired frame to the Modbus server registers.
    /// </summary>
    public class InternalFramePublisher : IExecute
    {
        /// <summary>
        /// Supplies the block layout; Execute returns at once when it is null.
        /// </summary>
        private readonly PublisherModel _model;
        /// <summary>
        /// Bound when the field is initialized, so this uses the ModbusServerManager instance that
        /// exists when the publisher is constructed.
        /// </summary>
        private readonly Action<ushort, byte[]> _modbusWriteAdapter = ModbusServerManager.Instance.WriteRegisters;

        /// <summary>
        /// Instantiates a new instance of <see cref="InternalFramePublisher" />
        /// </summary>
        /// <param name="publisherModel">
        /// The publisher model.
        /// </param>
        [CLSCompliant(false)]
        public InternalFramePublisher(PublisherModel publisherModel)
        {
            _model = publisherModel;
        }

        /// <summary>
        /// Executes the frame model.
        /// </summary>
        /// <param name="frame">
        /// The acquired frame.
        /// </param>
        public void Execute(Frame frame)
        {
            // if the model is null there is nothing to do
            if (_model == null || _model == null)
                return;

            // create an empty buffer to hold the packaged data for publishing
            var epb = new List<byte>();

            object value;

            // initial scale factor
            var scale = 1f;

            // iterate over the variable blocks defined for this publisher
            foreach (var variablesBlock in _model.VariablesBlocks)
            {
                // iterate over the variables within the current variables block
                foreach (var variable in variablesBlock.Variables)
                {
                    // get the value of the measurement from the frame
                    if (frame.NameArray.Contains(variable.Origin))
                    {
                        // A null value still takes up space: the else branch writes InBinarySize
                        // zero bytes so later variables stay at their register offsets.
                        value = frame[variable.Origin];
                        if (value != null)
                        {
                            // set the scale for the value
                            scale = variable.Scale != 0 ? variable.Scale : 1f;
                            // serialize the appropriate measurement
                            switch (variable.MappedType.FullName)
                            {
                                case "System.Int32":
                                    // Scaling is done in float and then rounded, for example 1.25
                                    // scaled by 10 gives 12.5, which becomes 12. Results out of
                                    // Int32 range throw OverflowException.
                                    value = Convert.ToInt32( Convert.ToSingle(value) * scale); 
                                    if (variable.Swap)
                                        value = Swap.Int32( Convert.ToInt32(value) );
                                    // BitConverter writes in machine byte order, and any Swap has
                                    // already been applied to the value.
                                    epb.AddRange(BitConverter.GetBytes( Convert.ToInt32(value)));                                    
                                    break;
                                case "System.Single":
                                    value = Convert.ToSingle(value) * scale;
                                    if (variable.Swap)
                                        value = Swap.Single( Convert.ToSingle(value) );
                                    epb.AddRange(BitConverter.GetBytes( Convert.ToSingle(value)));
                                    break;
                                case "System.Int16":
                                    // The value is converted to Int16 before scaling and rounded
                                    // again afterwards, for example 2.6 becomes 3, then 3 × 0.5
                                    // gives 1.5, which becomes 2.
                                    value = Convert.ToInt16(value) * scale;
                                    if (variable.Swap)
                                        value = Swap.Int16(Convert.ToInt16(value));
                                    epb.AddRange(BitConverter.GetBytes(Convert.ToInt16(value)));
                                    break;
                                case "System.UInt16":
                                    value = Convert.ToUInt16(value) * scale;
                                    // UInt16 values always go through Swap, whatever variable.Swap
                                    // is set to.
                                    epb.AddRange(BitConverter.GetBytes(Swap.UInt16( Convert.ToUInt16(value))));
                                    break;
                                case "System.Byte":
                                    value = Convert.ToByte(value) * scale;
                                    // Takes exactly one byte, and a scaled result above 255
                                    // throws.
                                    epb.Add(Convert.ToByte(value));
                                    break;
                            }
                        }
                        else // in case there's no frame data available the alloted binary size will be populated with zeroes
                        {
                            for (int i = 0; i < variable.InBinarySize; i++)
                            {
                                epb.Add(0);
                            }
                        }
                    }
                    else
                    {
                        for (int i = 0; i < variable.InBinarySize; i++)
                        {
                            epb.Add(0);
                        }
                    }
                }
                // Each block is written from its own StartingRegister. An empty buffer is still
                // passed on when no variable added bytes.
                _modbusWriteAdapter(variablesBlock.StartingRegister, epb.ToArray());
                // clear the buffer to prepare for the next variables block
                epb.Clear();
            }
        }
    }
}

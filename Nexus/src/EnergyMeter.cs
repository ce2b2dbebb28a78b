/*
 * Polls one power meter over Modbus and turns its raw registers into four numbers in
 * CurrentValues. On the first Read, DefineModbusReader picks the register blocks for MeterType,
 * records them as DriverModels and builds a ModBusReader for them; later calls reuse that reader
 * and reconnect it when needed. Each Read fills one byte buffer from the reader and hands it to
 * ReadSharkMeters or ReadNexusMeter, which decode fields in exactly the order the blocks were
 * listed. Read failures are reported through Diagnostic and become a false return, and Dispose
 * releases the reader.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Net;

namespace Nexus
{
    public class EnergyMeter : IDisposable
    {
        #region Public Properties

        public int Id { get; set; }
        public EnergyMeterType MeterType { get; set; }
        /// <summary>
        /// IPAddress and Port are copied into the reader only when DefineModbusReader first builds
        /// it, so a change after the first Read does not reach the connection.
        /// </summary>
        public IPAddress IPAddress { get; set; }
        public int Port { get; set; }
        /// <summary>
        /// Replaced with a fresh list on the first Read; its order fixes both the block order given
        /// to the reader and the field order the decoders expect in the buffer.
        /// </summary>
        public List<DriverModel> DriverModels { get; set; }
        /// <summary>
        /// After a successful decode this holds four doubles: active energy, reactive energy,
        /// active power and reactive power, in that order. It keeps its previous contents when a
        /// read fails.
        /// </summary>
        public object[] CurrentValues { get; set; }

        #endregion Public Properties

        #region Public Methods

        /// <summary>
        /// Returns true when the blocks were read and decoded, and false when connecting, reading
        /// or decoding threw. Reader setup and buffer allocation sit outside the try, so an
        /// exception there reaches the caller instead of becoming false.
        /// </summary>
        public bool Read()
        {
            if (_reader == null)
                DefineModbusReader();

            // The buffer is sized by the reader's Length and consumed field by field by the
            // decoders; a short buffer makes BinaryReader throw EndOfStreamException, which the
            // catch below handles.
            byte[] buffMaster = new byte[_reader.Length];
            try
            {
                // The connection is checked on every call, so a dropped connection is reopened on
                // the next Read.
                if (!_reader.Connected)
                {
                    _reader.Connect();
                }

                _reader.Read(buffMaster);

                using (MemoryStream stream = new MemoryStream(buffMaster))
                {
                    using (BinaryReader ber = new BinaryReader(stream))
                    {
                        // A MeterType outside these four cases decodes nothing, so CurrentValues
                        // keeps its previous contents while true is still returned.
                        switch (MeterType)
                        {
                            case EnergyMeterType.Shark200:
                            case EnergyMeterType.Shark100S:
                                ReadSharkMeters(ber);
                                break;

                            case EnergyMeterType.Nexus1250:
                            case EnergyMeterType.Nexus1450:
                                ReadNexusMeter(ber);
                                break;
                        }
                    }
                }
                return true;
            }
            catch (Exception ex)
            {
                // The message names the device family and IP address, and the exception itself is
                // passed along so Diagnostic gets the full details.
                switch (MeterType)
                {
                    case EnergyMeterType.Shark200:
                        Diagnostic.Send(new DiagnosticMsg(string.Format("Shark 200 Energy Device at IP: {0} could not be read. Error: {1}", this.IPAddress, ex.Message), ex));
                        break;

                    case EnergyMeterType.Shark100S:
                        Diagnostic.Send(new DiagnosticMsg(string.Format("Shark 100S Energy Device at IP: {0} could not be read. Error: {1}", this.IPAddress, ex.Message), ex));
                        break;

                    case EnergyMeterType.Nexus1250:
                    case EnergyMeterType.Nexus1450:
                        Diagnostic.Send(new DiagnosticMsg(string.Format("Nexus Energy Device at IP: {0} could not be read. Error: {1}", this.IPAddress, ex.Message), ex));
                        break;
                }
            }
            return false;
        }

        #endregion Public Methods

        #region Private Methods

        /// <summary>
        /// Decodes the Nexus block layout in order: two unsigned 64-bit energy counters, the CT and
        /// PT ratio numerator and denominator pairs, then signed 32-bit watts and VARs.
        /// </summary>
        private void ReadNexusMeter(BinaryReader reader)
        {
            UInt64 activeValue = 0;
            UInt64 reactiveValue = 0;
            double activePower = 0.0;
            double reactivePower = 0.0;
            double pt = 0.0;
            double ct = 0.0;
            double ptDen = 0.0;
            double ctDen = 0.0;
            double ptScale = 1.0;
            double ctScale = 1.0;

            // BinaryReader decodes little-endian, so each field goes through the matching Swap
            // method before use. The read order must stay in step with the block order in
            // DefineModbusReader, or fields are decoded from the wrong bytes.
            activeValue = Swap.UInt64(reader.ReadUInt64());
            reactiveValue = Swap.UInt64(reader.ReadUInt64());
            ct = Convert.ToDouble(Swap.Int32(reader.ReadInt32())); //CT Ratio Numerator
            ctDen = Convert.ToDouble(Swap.Int32(reader.ReadInt32())); // CT Ratio Denumerator
            pt = Convert.ToDouble(Swap.Int32(reader.ReadInt32()));  // PT Ratio NUmerator
            ptDen = Convert.ToDouble(Swap.Int32(reader.ReadInt32()));  // PT Ratio Denumerator
            // Power values are fixed point with 16 fraction bits: a raw 196608 becomes 196608 /
            // 65536 = 3.0.
            activePower = Convert.ToDouble(Swap.Int32(reader.ReadInt32())) / 65536;
            reactivePower = Convert.ToDouble(Swap.Int32(reader.ReadInt32())) / 65536;

            // A zero denominator leaves the scale at 1.0 instead of dividing by zero. For example,
            // a CT ratio of 200/5 gives ctScale 40.
            if (ctDen != 0)
                ctScale = ct / ctDen;

            if (ptDen != 0)
                ptScale = pt / ptDen;

            // Multiplying by 1.0 turns the UInt64 counters into doubles, so the division by 1000
            // keeps its fraction. Energy gets no ratio scaling. Power is divided by 1000 and
            // multiplied by both ratios: power 3.0 with ctScale 40 and ptScale 1 gives 0.003 * 40
            // = 0.12.
            CurrentValues = new object[] { (activeValue * 1.0) /1000, (reactiveValue * 1.0) / 1000, (((activePower) /1000) * ctScale * ptScale), (((reactivePower) /1000) * ctScale * ptScale) };
        }

        /// <summary>
        /// Decodes the Shark block layout in order: signed 32-bit energy counters, a 16-bit format
        /// word, then 32-bit floats for watts and VARs.
        /// </summary>
        private void ReadSharkMeters(BinaryReader reader)
        {
            int activeValue = 0;
            int reactiveValue = 0;
            UInt16 tempEnergyAndPowerFormat = 0;
            float activePower = 0.0f;
            float reactivePower = 0.0f;
            double div = 0.0;

            activeValue = Swap.Int32(reader.ReadInt32());
            reactiveValue = Swap.Int32(reader.ReadInt32());
            // The format word sets the energy divisor below; the power values do not use it.
            tempEnergyAndPowerFormat = Swap.UInt16(reader.ReadUInt16());
            activePower = Swap.Single(reader.ReadSingle());
            reactivePower = Swap.Single(reader.ReadSingle());

            // Takes the lowest three bits of the format word through its 16-digit binary text. For
            // example, 0x0003 gives "0000000000000011", characters 13 to 15 are "011", and format
            // becomes 3.
            int format = Convert.ToInt32(Convert.ToString((int)tempEnergyAndPowerFormat, 2).PadLeft(16, '0').Substring(13, 3), 2);

            // Formats 0 to 6 map to divisors 10^0 to 10^6, and 7 falls back to 1. With format 3, a
            // raw energy of 123456 becomes 123.456.
            switch (format)
            {
                case 0: div = 1; break;
                case 1: div = 10; break;
                case 2: div = 100; break;
                case 3: div = 1000; break;
                case 4: div = 10000; break;
                case 5: div = 100000; break;
                case 6: div = 1000000; break;
                default: div = 1; break;
            }

            // Power is already floating point and is only divided by 1000, while energy is divided
            // by the format divisor.
            CurrentValues = new object[] { Convert.ToDouble(activeValue) * 1.0 / div, Convert.ToDouble(reactiveValue) * 1.0 / div, Convert.ToDouble(activePower/1000.0), Convert.ToDouble(reactivePower/1000.0) };
        }

        /// <summary>
        /// Builds the register map for MeterType and the reader that fetches it; it runs only from
        /// the first Read. Each DriverModel is one contiguous block starting at Reference, with its
        /// tags laid out back to back inside it.
        /// </summary>
        private void DefineModbusReader()
        {
            DriverModels = new List<DriverModel>();
            DriverModel driverModel = new DriverModel();

            switch (MeterType)
            {
                case EnergyMeterType.Shark200:
                    {
                        // Each Shark block holds one tag except the last, which packs watts and
                        // VARs into one block.
                        driverModel.Reference = 1503;
                        driverModel.AddTag(new TagMetaData("kWh", "Wh per energy format",
                        "System.Int32", "System.Single", 1.0f, Transformation.None));

                        DriverModels.Add(driverModel);

                        driverModel = new DriverModel();
                        driverModel.Reference = 1511;
                        driverModel.AddTag(new TagMetaData("kVARh", "VARh per energy format",
                        "System.Int32", "System.Single", 1.0f, Transformation.None));

                        DriverModels.Add(driverModel);

                        driverModel = new DriverModel();
                        // Both Shark types read the format word from the same register.
                        driverModel.Reference = 30005;
                        driverModel.AddTag(new TagMetaData("PowerAndEnergyFormat", "PowerAndEnergyFormat",
                        "System.UInt16", "System.UInt16", 1.0f, Transformation.None));

                        DriverModels.Add(driverModel);

                        driverModel = new DriverModel();
                        driverModel.Reference = 1017;
                        driverModel.AddTag(new TagMetaData("W", "Watts",
                        "System.Single", "Sytem.Single", 1.0f, Transformation.None));
                        driverModel.AddTag(new TagMetaData("VAR", "VAR",
                        "System.Single", "Sytem.Single", 1.0f, Transformation.None));

                        DriverModels.Add(driverModel);
                        break;
                    }
                case EnergyMeterType.Shark100S:
                    {
                        driverModel.Reference = 1103;
                        driverModel.AddTag(new TagMetaData("kWh", "Wh per energy format",
                        "System.Int32", "System.Single", 1.0f, Transformation.None));

                        DriverModels.Add(driverModel);

                        driverModel = new DriverModel();
                        driverModel.Reference = 1111;
                        driverModel.AddTag(new TagMetaData("kVARh", "VARh per energy format",
                        "System.Int32", "System.Single", 1.0f, Transformation.None));

                        DriverModels.Add(driverModel);

                        driverModel = new DriverModel();
                        driverModel.Reference = 30005;
                        driverModel.AddTag(new TagMetaData("PowerAndEnergyFormat", "PowerAndEnergyFormat",
                        "System.UInt16", "System.UInt16", 1.0f, Transformation.None));

                        DriverModels.Add(driverModel);

                        driverModel = new DriverModel();
                        driverModel.Reference = 1017;
                        driverModel.AddTag(new TagMetaData("W", "Watts",
                        "System.Single", "Sytem.Single", 1.0f, Transformation.None));
                        driverModel.AddTag(new TagMetaData("VAR", "VAR",
                        "System.Single", "Sytem.Single", 1.0f, Transformation.None));

                        DriverModels.Add(driverModel);
                        break;
                    }
                case EnergyMeterType.Nexus1250:
                    {
                        // The Nexus 1250 and 1450 maps differ only in where the energy counters
                        // start; the ratio and power blocks use the same references.
                        driverModel.Reference = 2885;
                        driverModel.AddTag(new TagMetaData("kWh", "Positive Watthour",
                        "System.UInt64", "System.UInt64", 1.0f, Transformation.None));
                        driverModel.AddTag(new TagMetaData("kVARh", "Positive VARhour",
                        "System.UInt64", "System.UInt64", 1.0f, Transformation.None));

                        DriverModels.Add(driverModel);

                        driverModel = new DriverModel();
                        driverModel.Reference = 45908;
                        driverModel.AddTag(new TagMetaData("CTRatioNum", "Phase Current CT Ratio Numerator",
                        "System.Int32", "System.Int32", 1.0f, Transformation.None));
                        driverModel.AddTag(new TagMetaData("CTRatioDen", "Phase Current CT Ratio Denominator",
                        "System.Int32", "System.Int32", 1.0f, Transformation.None));

                        DriverModels.Add(driverModel);

                        driverModel = new DriverModel();
                        driverModel.Reference = 45916;
                        driverModel.AddTag(new TagMetaData("PTRatioNum", "Phase Voltage PT Ratio Numerator",
                        "System.Int32", "System.Int32", 1.0f, Transformation.None));
                        driverModel.AddTag(new TagMetaData("PTRatioDen", "Phase Voltage PT Ratio Denominator",
                        "System.Int32", "System.Int32", 1.0f, Transformation.None));

                        DriverModels.Add(driverModel);

                        driverModel = new DriverModel();
                        // Watts and VARs are separate blocks. They are listed with watts first,
                        // which is the order ReadNexusMeter reads them, even though the VAR
                        // register number is lower.
                        driverModel.Reference = 225;
                        driverModel.AddTag(new TagMetaData("W", "Watts",
                        "System.Int32", "System.Int32", 1.0f, Transformation.None));
                        DriverModels.Add(driverModel);

                        driverModel = new DriverModel();
                        driverModel.Reference = 217;
                        driverModel.AddTag(new TagMetaData("VAR", "VAR",
                        "System.Int32", "System.Int32", 1.0f, Transformation.None));
                        DriverModels.Add(driverModel);

                        break;
                    }
                case EnergyMeterType.Nexus1450:
                    {
                        driverModel.Reference = 6917;
                        driverModel.AddTag(new TagMetaData("kWh", "Positive Watthour",
                        "System.UInt64", "System.UInt64", 1.0f, Transformation.None));
                        driverModel.AddTag(new TagMetaData("kVARh", "Positive VARhour",
                        "System.UInt64", "System.UInt64", 1.0f, Transformation.None));

                        DriverModels.Add(driverModel);

                        driverModel = new DriverModel();
                        driverModel.Reference = 45908;
                        driverModel.AddTag(new TagMetaData("CTRatioNum", "Phase Current CT Ratio Numerator",
                        "System.Int32", "System.Int32", 1.0f, Transformation.None));
                        driverModel.AddTag(new TagMetaData("CTRatioDen", "Phase Current CT Ratio Denominator",
                        "System.Int32", "System.Int32", 1.0f, Transformation.None));

                        DriverModels.Add(driverModel);

                        driverModel = new DriverModel();
                        driverModel.Reference = 45916;
                        driverModel.AddTag(new TagMetaData("PTRatioNum", "Phase Voltage PT Ratio Numerator",
                        "System.Int32", "System.Int32", 1.0f, Transformation.None));
                        driverModel.AddTag(new TagMetaData("PTRatioDen", "Phase Voltage PT Ratio Denominator",
                        "System.Int32", "System.Int32", 1.0f, Transformation.None));

                        DriverModels.Add(driverModel);

                        driverModel = new DriverModel();
                        driverModel.Reference = 225;
                        driverModel.AddTag(new TagMetaData("W", "Watts",
                        "System.Int32", "System.Int32", 1.0f, Transformation.None));
                        DriverModels.Add(driverModel);

                        driverModel = new DriverModel();
                        driverModel.Reference = 217;
                        driverModel.AddTag(new TagMetaData("VAR", "VAR",
                        "System.Int32", "System.Int32", 1.0f, Transformation.None));
                        DriverModels.Add(driverModel);

                        break;
                    }
            }

            // Builds one ModBusBlock per DriverModel, in list order, with its length taken from
            // the model's binary size.
            ModBusBlock[] blocks = new ModBusBlock[DriverModels.Count];
            int count = 0;
            foreach (DriverModel model in DriverModels)
            {
                blocks[count].Length = (ushort)model.InBinarySize;
                blocks[count].Reference = model.Reference;
                count++;
            }

            _reader = new ModBusReader();
            _reader.IPAddress = this.IPAddress;
            _reader.Port = this.Port;
            // The Modbus unit number is fixed at 1 for every meter type.
            _reader.Unit = 1;
            _reader.SetReadBlock(blocks);
        }

        #endregion Private Methods

        #region Variables

        /// <summary>
        /// Null until the first Read, when DefineModbusReader creates it; it is then kept for the
        /// object's lifetime.
        /// </summary>
        private ModBusReader _reader;

        #endregion Variables

        public void Dispose()
        {
            Dispose(true);
        }

        /// <summary>
        /// Only the reader needs releasing. With false nothing is done, and a reader that was never
        /// created is skipped.
        /// </summary>
        private void Dispose(bool dispossing)
        {
            if (dispossing)
            {
                if (_reader != null)
                    _reader.Dispose();
            }
        }
    }
}

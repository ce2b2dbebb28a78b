/*
 * Holds every setting of one installation as auto-properties with initial values, plus a private
 * factory that builds the empty stage table. No setter checks its value, so any range rule has to
 * be kept by whoever writes the model. The initializers run only when a model is built with new.
 * BinaryFormatter restores a saved model without running them, so the values below describe a
 * fresh installation, not a loaded one. Reference-typed members such as the IPAddress, the shift
 * array, the DataSet and the table objects belong to each instance as created, and nothing here
 * copies them.
 */
using System;
using System.Data;
using System.Net;

namespace Nexus
{
    /// <summary>
    /// All configuration values of one installation. Written by the Settings form, read by the
    /// engines and executors, and saved with the model by BinaryFormatter. The initial values are
    /// those of a new installation.
    /// </summary>
    [Serializable]
    public class SettingsModel
    {
        #region System

        public bool AutoStart { get; set; }
        public string WebServicesServerName { get; set; } = "http://127.0.0.1/";
        public string DBConnectionString { get; set; } = "";
        public bool UseOPC { get; set; }
        /// <summary>
        /// Every new model draws a fresh GUID, so two installations started from defaults get
        /// different ids. A model restored from its saved file keeps the id it was saved with,
        /// because the initializer is not run again.
        /// </summary>
        public Guid FurnaceIdGUID { get; set; } = Guid.NewGuid();
        public int InstanceNumber { get; set; } = 1;
        public bool NexusInputsEnabled { get; set; }
        public bool NexusHarmonicsBlock { get; set; } = true;
        public bool SystemIsAlert { get; set; }
        public bool SystemIsPX1 { get; set; }
        public bool DebugMode { get; set; }

        #endregion

        #region Proxy

        public bool UseExplorerSettings { get; set; } = true;
        public string ProxyURI { get; set; } = "";
        public string UserName { get; set; } = "";

        /// <summary>
        /// The proxy password, 3DES-encrypted (see Settings.okBtn_Click and ProxyHelper).
        /// </summary>
        public string Password { get; set; } = "";
        public string Domain { get; set; } = "";

        #endregion

        #region Power measurement

        /// <summary>
        /// Starts at the loopback address, a valid literal, so this Parse cannot fail; the
        /// auto-property setter itself accepts any IPAddress, including null.
        /// </summary>
        public IPAddress PMIPAddress { get; set; } = IPAddress.Parse("127.0.0.1");
        /// <summary>
        /// 502 is the standard Modbus TCP port; InternalModbusPort starts at the same number, and
        /// nothing here keeps the two apart.
        /// </summary>
        public int PMPort { get; set; } = 502;
        public byte PMMBStationAddress { get; set; } = 1;

        /// <summary>
        /// Id of the meter model in the meter catalogue (Helper.MeterList).
        /// </summary>
        public string PMMeterModel { get; set; } = "1252";
        public bool EnableFlicker { get; set; }
        public int InternalModbusPort { get; set; } = 502;

        #endregion

        #region Calibration

        public bool EnableCalibration { get; set; }
        public float FactorIa { get; set; } = 1f;
        public float FactorIb { get; set; } = 1f;
        public float FactorIc { get; set; } = 1f;
        public float FactorVlna { get; set; } = 1f;
        public float FactorVlnb { get; set; } = 1f;
        public float FactorVlnc { get; set; } = 1f;
        /// <summary>
        /// Nullable so that a phase can have no expected value; all six start at null, while the
        /// six factors above start at 1.
        /// </summary>
        public float? ExpectedIa { get; set; }
        public float? ExpectedIb { get; set; }
        public float? ExpectedIc { get; set; }
        public float? ExpectedVlna { get; set; }
        public float? ExpectedVlnb { get; set; }
        public float? ExpectedVlnc { get; set; }

        #endregion

        #region Furnace

        /// <summary>
        /// NoShifts starts at 3, matching the three start hours in Shift, but the two are separate
        /// properties and nothing here keeps the array length in step with the count. Example:
        /// start hours 7, 15 and 23 give three eight-hour shifts, the last running from 23 over
        /// midnight to 7.
        /// </summary>
        public byte NoShifts { get; set; } = 3;

        /// <summary>
        /// Start hour of shifts 1 to 3.
        /// </summary>
        public float[] Shift { get; set; } = { 7f, 15f, 23f };
        public float LanceO2 { get; set; } = 100f;
        public float BurnerGas { get; set; } = 100f;

        /// <summary>
        /// Short circuit resistance in milliohm.
        /// </summary>
        public float ShortCircuitRes { get; set; } = 2f;
        public float ArmDistance { get; set; } = 100f;
        public float OverCurrentPercent { get; set; } = 10f;
        public int OverCurrentTime { get; set; } = 3;
        public float OverloadPercent { get; set; } = 10f;

        /// <summary>
        /// Percent over the tap's nominal current for the short circuit event. The Settings form
        /// has no field for it.
        /// </summary>
        public float ShortCircuitPercent { get; set; } = 50f;
        public int Pressure { get; set; } = 1000;
        public bool IsConSteel { get; set; }
        public bool UseNexusEOH { get; set; }
        public bool NegateClamps { get; set; }
        public bool InternalWatchdog { get; set; }
        public bool TwinShellFurnace { get; set; }
        /// <summary>
        /// ShellId starts at 0 and TwinShellFurnace at false; nothing here limits ShellId to a
        /// particular range.
        /// </summary>
        public int ShellId { get; set; }
        public bool LMFEnabled { get; set; }

        /// <summary>
        /// The secondary current ratio starts at 1 and the four DC event thresholds start at 0, the
        /// default for float.
        /// </summary>
        public bool IsDCFurnace { get; set; }
        public float SecIACtoDCRatio { get; set; } = 1f;
        public float DCCaveInHighCurrent { get; set; }
        public float DCCaveInHighMVAR { get; set; }
        public float DCSinglePhasingHighCurrent { get; set; }
        public float DCSinglePhasingLowPower { get; set; }

        #endregion

        #region Tables

        /// <summary>
        /// Each new model builds its own TapRatioConfig, sensor variable set and EnergyMeters, so
        /// two models share one of these objects only if a setter assigns the same instance to
        /// both.
        /// </summary>
        public TapRatioConfig TapRatios { get; set; } = new TapRatioConfig();

        /// <summary>
        /// Table "Stages": one row per charge, its four columns the cumulative MWH at which
        /// stages 1 to 4 end (read by position in ExecStages).
        /// </summary>
        public DataSet HeatStage { get; set; } = NewHeatStage();
        public AM_TemperatureSensor_VariablesDS SensorVariables { get; set; } = new AM_TemperatureSensor_VariablesDS();
        public EnergyMeters EnergyMeters { get; set; } = new EnergyMeters();

        #endregion

        #region RPH upload

        public bool AutoSync { get; set; }
        public string Path1 { get; set; } = "";
        public string Path2 { get; set; } = "";
        public string Path3 { get; set; } = "";
        public string Path4 { get; set; } = "";
        public string Path5 { get; set; } = "";
        public string Ext1 { get; set; } = "";
        public string Ext2 { get; set; } = "";
        public string Ext3 { get; set; } = "";
        public string Ext4 { get; set; } = "";
        public string Ext5 { get; set; } = "";
        public int TypeFsw1 { get; set; }
        public int TypeFsw2 { get; set; }
        public int TypeFsw3 { get; set; }
        public int TypeFsw4 { get; set; }
        public int TypeFsw5 { get; set; }
        /// <summary>
        /// The intervals start at 1, while the five TypeFsw values start at 0 and every path and
        /// extension starts empty, so none of the five upload slots is filled in a new
        /// installation.
        /// </summary>
        public int FSWInterval1 { get; set; } = 1;
        public int FSWInterval2 { get; set; } = 1;
        public int FSWInterval3 { get; set; } = 1;
        public int FSWInterval4 { get; set; } = 1;
        public int FSWInterval5 { get; set; } = 1;

        #endregion

        #region RMDS, RabbitMQ and energy meters

        public bool RMDS_Enabled { get; set; }

        /// <summary>
        /// Minutes between Level 2 web service runs.
        /// </summary>
        public float Level2IntervalTimer { get; set; } = 180f;
        /// <summary>
        /// Auto_DownDayMinutes starts at 180, the same span as the 180-minute Level 2 interval
        /// above, that is three hours.
        /// </summary>
        public bool Auto_DownDay { get; set; }
        public int Auto_DownDayMinutes { get; set; } = 180;
        public bool RabbitEnabled { get; set; }
        public string RabbitIPAddress { get; set; } = "127.0.0.1";
        /// <summary>
        /// 5672 is the standard AMQP port used by RabbitMQ, paired with the loopback address above.
        /// </summary>
        public int RabbitPort { get; set; } = 5672;
        /// <summary>
        /// With the initial EnergyMetersInterval of 30 seconds, the meters are read 120 times per
        /// hour.
        /// </summary>
        public bool EnergyMetersEnabled { get; set; }

        /// <summary>
        /// Seconds between energy meter reads.
        /// </summary>
        public int EnergyMetersInterval { get; set; } = 30;

        #endregion

        #region CSV output

        /// <summary>
        /// The folder starts empty and all three output switches start false, so CSV output is off
        /// in a new installation.
        /// </summary>
        public string CSVOutputFolder { get; set; } = "";
        public bool EnableRawOutput { get; set; }
        public bool EnableEventOutput { get; set; }
        public bool EnableHeatOutput { get; set; }

        /// <summary>
        /// ";" or ",".
        /// </summary>
        public string OutputDelimiter { get; set; } = ",";

        #endregion

        #region Mail

        public bool MailDataSentEnabled { get; set; }
        public int MailProtocol { get; set; }
        public string MailServerAddress { get; set; } = "127.0.0.1";
        /// <summary>
        /// Port 25 is the standard SMTP port; because MailEncryptationType starts at 0, the initial
        /// mail setup is unencrypted SMTP to the loopback address.
        /// </summary>
        public int MailServerPort { get; set; } = 25;

        /// <summary>
        /// 0 none, 1 SSL, 2 TLS.
        /// </summary>
        public int MailEncryptationType { get; set; }
        public bool MailRequireAuthentication { get; set; }
        public string MailUsername { get; set; } = "";
        public string MailPassword { get; set; } = "";
        public bool MailRequireSecurePasswordAuthentication { get; set; }
        public string MailSenderName { get; set; } = "";
        public string MailFurnaceEmailAddress { get; set; } = "";

        /// <summary>
        /// 0 every heat, 1 to 5 every 0.5, 1, 2, 4 and 6 hours.
        /// </summary>
        public int MailFrequency { get; set; }

        /// <summary>
        /// Largest mail in MB.
        /// </summary>
        public double MailMaxSize { get; set; } = 10;
        public string MailReceiptAddress { get; set; } = "";
        public bool MailSaveEmails { get; set; }
        public string MailDeliveryPath { get; set; } = "";

        #endregion

        #region Camera photos

        /// <summary>
        /// All five folders start empty. The scan interval starts at 60 seconds and the folder
        /// space limit at 100 MB, both as float, so fractional values are accepted.
        /// </summary>
        public bool CamaraUploadEnabled { get; set; }
        public string CamaraPath1 { get; set; } = "";
        public string CamaraPath2 { get; set; } = "";
        public string CamaraPath3 { get; set; } = "";
        public string CamaraPath4 { get; set; } = "";
        public string CamaraPath5 { get; set; } = "";
        public float CamaraScanFolderIntervalSeconds { get; set; } = 60f;
        public float CamaraMaxSpaceInFolderMB { get; set; } = 100f;

        #endregion

        /// <summary>
        /// Builds the empty schema for HeatStage: a DataSet named HeatStage holding a table Stages
        /// with four float columns in stage order and no rows. Column order matters because rows
        /// are read by position, so inserting a column before Stage4 would shift what each position
        /// means. Example: a row 10, 20, 30, 40 ends stage 1 at 10 MWH and stage 4 at 40 MWH. Each
        /// call returns a new DataSet, so every new model gets its own table.
        /// </summary>
        private static DataSet NewHeatStage()
        {
            DataSet heatStage = new DataSet("HeatStage");
            DataTable stages = heatStage.Tables.Add("Stages");
            stages.Columns.Add("Stage1", typeof(float));
            stages.Columns.Add("Stage2", typeof(float));
            stages.Columns.Add("Stage3", typeof(float));
            stages.Columns.Add("Stage4", typeof(float));
            return heatStage;
        }
    }
}

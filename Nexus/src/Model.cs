using System;
using System.Collections;
using System.IO;
using System.Reflection;
using System.Runtime.Serialization.Formatters.Binary;

namespace Nexus
{
    /// <summary>
    /// The domain context handed to the engines: the settings, the OPC variable selection and the
    /// internal Modbus blocks a user added are saved; the meter, internal Modbus and publisher
    /// layouts are built from the data files beside Nexus.exe.
    /// </summary>
    [Serializable]
    public class Model
    {
        private static readonly string FileName = Path.Combine(Path.GetDirectoryName(Assembly.GetExecutingAssembly().Location), "Nexus.model");

        [NonSerialized]
        private ArrayList _internalModbusModelList;

        public SettingsModel Settings { get; set; } = new SettingsModel();

        public SelectVariablesModel SelectVariables { get; set; } = new SelectVariablesModel();

        /// <summary>
        /// The meter blocks of the meter map the settings name, built anew on each read so that an
        /// engine started after a settings change reads the new meter.
        /// </summary>
        public ArrayList DriverModelList => Builder.BuildNexus(Settings.NexusInputsEnabled, Settings.NexusHarmonicsBlock, Settings.EnableFlicker, Settings.PMMeterModel);

        /// <summary>
        /// The tags of DriverModelList in block order, as the meter reader delivers them.
        /// </summary>
        public DriverModel DriverModel => Flatten(DriverModelList);

        /// <summary>
        /// The internal Modbus blocks of NexusVariables.xml followed by the editable blocks a user added.
        /// </summary>
        public ArrayList InternalModbusModelList
        {
            get
            {
                if (_internalModbusModelList == null)
                {
                    _internalModbusModelList = Builder.BuildInternalModbusModel();
                    _internalModbusModelList.AddRange(UserBlocks);
                }
                return _internalModbusModelList;
            }
            set
            {
                _internalModbusModelList = value;
                UserBlocks = new ArrayList();
                foreach (DriverModel block in value)
                {
                    if (block.Editable)
                    {
                        UserBlocks.Add(block);
                    }
                }
            }
        }

        public DriverModel InternalModbusModel => Flatten(InternalModbusModelList);

        public Models.PublisherModel PublisherModel => Builder.BuildPublisherModel();

        private ArrayList UserBlocks { get; set; } = new ArrayList();

        private static DriverModel Flatten(ArrayList blocks)
        {
            DriverModel model = new DriverModel();
            foreach (DriverModel block in blocks)
            {
                foreach (TagMetaData tag in block)
                {
                    model.AddTag(tag);
                }
            }
            return model;
        }

        /// <summary>
        /// Loads the saved model, or a new one with default settings when there is none. The
        /// settings are read and made active first, because the variable selection checks itself
        /// against the OPC model, which reads the active settings.
        /// </summary>
        public static Model Load()
        {
            Model model = new Model();
            SharedSettings.Instance.ActiveSettingsModel = model.Settings;
            if (!File.Exists(FileName))
            {
                model.SelectVariables.Initialize();
                return model;
            }
            using (FileStream stream = File.OpenRead(FileName))
            {
                BinaryFormatter formatter = new BinaryFormatter();
                model.Settings = (SettingsModel)formatter.Deserialize(stream);
                SharedSettings.Instance.ActiveSettingsModel = model.Settings;
                model.SelectVariables = (SelectVariablesModel)formatter.Deserialize(stream);
                model.UserBlocks = (ArrayList)formatter.Deserialize(stream);
            }
            return model;
        }

        public void Save()
        {
            using (FileStream stream = File.Create(FileName))
            {
                BinaryFormatter formatter = new BinaryFormatter();
                formatter.Serialize(stream, Settings);
                formatter.Serialize(stream, SelectVariables);
                formatter.Serialize(stream, UserBlocks);
            }
        }
    }
}

using System;
using System.Collections;
using System.Collections.Generic;
using System.Net;
using System.Security.Permissions;

namespace Nexus
{
    /// <summary>
    /// Construct the frame service objects based on the model and its settings.
    /// </summary>
    public class ModelBuilder
    {
        /// <summary>
        /// Set once in the constructor; every Build method reads its lists and settings.
        /// </summary>
        private Model _model = null;

        ///<summary>
        ///Constructor for class
        ///</summary>
        ///<param name="model">Defines which model type is used in the application</param>
        public ModelBuilder(Model model)
        {
            _model = model;
        }

        ///<summary>
        ///Builds the FrameExecute object using the FrameArrange object created by BuildFrameArrange()
        ///</summary>
        ///<param name="frameArrange">The FrameArrange object that has been built</param>
        ///<returns>FrameExecute object</returns>
        ///<exception cref="System.ArgumentNullException">argument is null</exception>
        public FrameExecute BuildFrameExecute(IFrameArrange frameArrange)
        {
            // Nothing has been created yet when this throws.
            if (frameArrange == null)
                throw new ArgumentNullException("frameArrange");

            FrameExecute fe = new FrameExecute();
            // The arranger is wired to the executor's handler, so frames it assembles go to this
            // FrameExecute.
            frameArrange.Initialize(fe.Handler);
            return fe;
        }

        ///<summary>
        ///Builds a FrameArrange object based on the model and inputs model objects to instantiate a new FrameArrange object
        ///</summary>
        ///<returns>FrameArrange object</returns>
        public FrameArrange BuildFrameArrange()
        {
            // BuildOPCTags is evaluated again here, so this list and the one in BuildOPCReader are
            // separate lists with the same selection.
            return new FrameArrange(new ArrayList() { _model.DriverModel, BuildOPCTags(), Builder.BuildInternalModel(), _model.InternalModbusModel });
        }

        ///<summary>
        ///Builds an InternalModbusScheduler object using the FrameArrange object created by BuildFrameArrange()
        ///</summary>
        ///<param name="frameArrange">The FrameArrange object that has been built</param>
        ///<returns>InternalModbusScheduler object</returns>
        ///<exception cref="System.ArgumentNullException">argument is null</exception>
        public InternalModbusScheduler BuildInternalModbusScheduler(FrameArrange frameArrange)
        {
            if (frameArrange == null)
                throw new ArgumentNullException("frameArrange");

            InternalModbusScheduler scheduler = new InternalModbusScheduler();

            int index = 0;
            // One read block per internal Modbus driver model, in list order.
            ModBusBlock[] blocks = new ModBusBlock[_model.InternalModbusModelList.Count];
            foreach (DriverModel dm in _model.InternalModbusModelList)
            {
                // The cast to ushort is unchecked, so an InBinarySize above 65535 wraps instead of
                // throwing.
                blocks[index].Length = (ushort)dm.InBinarySize;
                blocks[index].Reference = dm.Reference;
                index++;
            }

            ModBusReader mb = new ModBusReader();
            // The internal Modbus source is always read over loopback. Only the port comes from
            // settings.
            mb.IPAddress = IPAddress.Parse("127.0.0.1");
            mb.Port = _model.Settings.InternalModbusPort;
            mb.Unit = 1;
            mb.Name = "Internal";
            mb.SetReadBlock(blocks);

            scheduler.Initialize(mb, frameArrange.Handler, _model.InternalModbusModel);
            return scheduler;
        }

        ///<summary>
        ///Builds a Scheduler object using the FrameArrange object created by BuildFrameArrange()
        ///</summary>
        ///<param name="frameArrange">The FrameArrange object that has been built</param>
        ///<returns>Scheduler object</returns>
        ///<exception cref="System.ArgumentNullException">argument is null</exception>
        [EnvironmentPermission(SecurityAction.LinkDemand, Unrestricted = true)]
        public Scheduler BuildScheduler(FrameArrange frameArrange)
        {
            if (frameArrange == null)
                throw new ArgumentNullException("frameArrange");

            Scheduler scheduler = new Scheduler();

            // One read block per meter driver model, in list order, as in the internal scheduler.
            ModBusBlock[] blocks = new ModBusBlock[_model.DriverModelList.Count];
            int index = 0;
            foreach (DriverModel dm in _model.DriverModelList)
            {
                blocks[index].Length = (ushort)dm.InBinarySize;
                blocks[index].Reference = dm.Reference;
                index++;
            }

            ModBusReader mb = new ModBusReader();
            // Unlike the internal reader, the meter address and port both come from settings. Unit
            // 1 is fixed for both.
            mb.IPAddress = _model.Settings.PMIPAddress;
            mb.Port = _model.Settings.PMPort;
            mb.Unit = 1;
            mb.Name = "Meter";
            mb.SetReadBlock(blocks);

            // The alert flag is passed only to the meter scheduler.
            scheduler.Initialize(mb, frameArrange.Handler, _model.DriverModel, _model.Settings.SystemIsAlert);

            return scheduler;
        }

        ///<summary>
        ///Combines the TagMetaData with the MatcherTag object
        ///</summary>
        ///<returns>An ArrayList instance that builds the OPCTags</returns>     
        public ArrayList BuildOPCTags()
        {
            ArrayList arrayList = new ArrayList();
            List<TagMetaData> intModel = new List<TagMetaData>();

            // The names of internal Modbus tags act as an exclusion list for the OPC tags below.
            foreach (TagMetaData tmd in _model.InternalModbusModel)
            {
                intModel.Add(tmd);
            }

            foreach (MatcherTag matcher in _model.SelectVariables.MatcherTags)
            {
                // A matcher whose LocalName equals an internal tag Name is skipped, so that name
                // is read only through internal Modbus. The match is ordinal and case-sensitive.
                if (!intModel.Exists((i) => i.Name.Equals(matcher.LocalName)))
                {
                    arrayList.Add(matcher);
                }
            }

            // Customized variables are filtered only against the internal model, not against the
            // selected matchers, so a name in both lists is added twice.
            foreach (MatcherTag matcher in Builder.BuildCustomizedVarsModel())
            {
                if (!intModel.Exists((i) => i.Name.Equals(matcher.LocalName)))
                {
                    arrayList.Add(matcher);
                }
            }

            return arrayList;
        }

        ///<summary>
        ///Builds OPCReader object using the FrameArrange object created by BuildFrameArrange()
        ///</summary>
        ///<param name="frameArrange">The FrameArrange object that has been built</param>
        ///<returns>OPCReader object</returns>
        ///<exception cref="System.ArgumentNullException">argument is null</exception>
        public OPCReader BuildOPCReader(FrameArrange frameArrange)
        {
            if (frameArrange == null)
                throw new ArgumentNullException("frameArrange");

            OPCReader reader = new OPCReader();

            // Only ConfigException is handled here. Any other exception from Initialize or
            // AddItems reaches the caller.
            try
            {
                reader.Initialize(_model.SelectVariables.ServerId, _model.SelectVariables.OPCServerComputerName, frameArrange.Handler);
                reader.AddItems(BuildOPCTags());
            }
            catch (ConfigException ex)
            {
                Diagnostic.Send(new DiagnosticMsg(MsgType.Warning, "OPC ConfigException: " + ex.Message, ex));
                Diagnostic.Send(new DiagnosticMsg(MsgType.Informative, "OPC Is not running", null));
                reader.RemoveItems();
                reader.Dispose();
                // Callers get null when OPC configuration fails and must treat OPC as not running.
                reader = null;
            }

            return reader;
        }

        ///<summary>
        ///Builds the DBWriter
        ///</summary>
        ///<returns>DBWriter object</returns>
        public DBWriter BuildDBWriter()
        {
            DBWriter dbWriter = new DBWriter();
            RemoteWriter remoteWriter = new RemoteWriter();
            SettingsModel settings = _model.Settings;
            // The same account credentials are used for the proxy and for the web service.
            remoteWriter.SecureProxy = ProxyHelper.GetWebProxy(settings.UseExplorerSettings, settings.ProxyURI, true, settings.UserName, settings.Password, settings.Domain);
            // UseSecureProxy is set only when a proxy is returned. Otherwise it keeps the writer's
            // default.
            if (remoteWriter.SecureProxy != null)
            {
                remoteWriter.UseSecureProxy = true;
            }
            // new Uri throws on a null, relative or malformed server name, and no writer is
            // returned.
            remoteWriter.Url = new Uri(_model.Settings.WebServicesServerName);
            remoteWriter.FurnaceIdGUID = _model.Settings.FurnaceIdGUID;
            remoteWriter.UserName = _model.Settings.UserName;
            remoteWriter.Password = _model.Settings.Password;
            remoteWriter.Domain = _model.Settings.Domain;

            dbWriter.AddSaver(remoteWriter);
            return dbWriter;
        }

        /// <summary>
        /// Delay-Enabled Variant of BuildDBWriter.
        ///        Provides functional equivalence, but requires a specific delay in seconds between data transmissions to the remote endpoint.
        ///        If the delay period has not elapsed after the last transmission, then the scans will be skipped/omitted/dropped.
        /// </summary>
        /// <param name="delaySecondsBetweenTransmissions">Time in seconds between transmissions to remote endpoint. (e.g. minCloudDelay) </param>
        /// <returns>DBWriter object</returns>
        public DBWriter BuildDBWriterRaw(int delaySecondsBetweenTransmissions)
        {
            // The setup matches BuildDBWriter. Only the writer type and its transmission delay
            // differ.
            DBWriter dbWriter = new DBWriter();
            RemoteWriterRaw remoteWriter = new RemoteWriterRaw(delaySecondsBetweenTransmissions);
            SettingsModel settings = _model.Settings;
            remoteWriter.SecureProxy = ProxyHelper.GetWebProxy(settings.UseExplorerSettings, settings.ProxyURI, true, settings.UserName, settings.Password, settings.Domain);
            if (remoteWriter.SecureProxy != null)
            {
                remoteWriter.UseSecureProxy = true;
            }
            remoteWriter.Url = new Uri(_model.Settings.WebServicesServerName);
            remoteWriter.FurnaceIdGUID = _model.Settings.FurnaceIdGUID;
            remoteWriter.UserName = _model.Settings.UserName;
            remoteWriter.Password = _model.Settings.Password;
            remoteWriter.Domain = _model.Settings.Domain;

            dbWriter.AddSaver(remoteWriter);
            return dbWriter;
        }
    }
}

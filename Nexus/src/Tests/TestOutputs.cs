/*
 * Drives the program's output paths against local services and MSMQ queues. Heat summaries and raw
 * samples go through DBWriter to a HeatLogService that writes files, LocalStorageCSV produces a
 * zipped CSV, and ExecuteCalc sends an end-of-heat call to a Level2Service. A sensor reading
 * travels through AM_TemperatureSensor_DataManager into a frame. SetUp gives each test a fresh
 * Model with instance number 901, made the active settings, plus a temp folder; TearDown restores
 * the settings and deletes the folder. Queue names end in the instance number, so the tests build
 * queue paths from Instance.
 */
using System;
using System.Collections;
using System.Data;
using System.IO;
using System.Linq;
using System.Messaging;
using System.Net;
using System.Net.Sockets;
using System.Threading;
using ICSharpCode.SharpZipLib.Zip;
using NUnit.Framework;
using Stubs;

namespace Nexus.Tests
{
    /// <summary>
    /// The outputs, against the stand-ins of stubs/ on free ports of 127.0.0.1 and the
    /// MSMQ queues of Mono's System.Messaging on the local rabbitmq-server.
    /// </summary>
    [TestFixture]
    public class TestOutputs
    {
        /// <summary>
        /// Suffix of every queue name the tests recreate and delete, and the instance number SetUp
        /// assigns.
        /// </summary>
        private const int Instance = 901;
        private SettingsModel _active;
        private Model _model;
        private string _folder;

        [SetUp]
        public void SetUp()
        {
            // Saved first so TearDown can put the previous active settings back even when a test
            // fails.
            _active = SharedSettings.Instance.ActiveSettingsModel;
            _model = new Model();
            _model.Settings.InstanceNumber = Instance;
            SharedSettings.Instance.ActiveSettingsModel = _model.Settings;
            // A GUID keeps each run's folder separate, so file counts start at zero.
            _folder = Path.Combine(Path.GetTempPath(), "nexus-outputs-" + Guid.NewGuid().ToString("N"));
            Directory.CreateDirectory(_folder);
        }

        [TearDown]
        public void TearDown()
        {
            SharedSettings.Instance.ActiveSettingsModel = _active;
            Directory.Delete(_folder, true);
        }

        private static bool WaitFor(Func<bool> done)
        {
            // Polls every 100 ms for up to 20 seconds, then returns the condition's final value so
            // that a success on the last check still counts.
            DateTime limit = DateTime.UtcNow.AddSeconds(20);
            while (!done() && DateTime.UtcNow < limit)
            {
                Thread.Sleep(100);
            }
            return done();
        }

        /// <summary>
        /// An empty queue, as on an installation where the writer made it before (under Mono,
        /// MessageQueue.Exists only knows the queues of its own process).
        /// </summary>
        private static MessageQueue Recreate(string path)
        {
            // Delete then Create, so Peek sees only the messages this test sends.
            MessageQueue.Delete(path);
            return MessageQueue.Create(path);
        }

        private static Frame Summary(int heatNumber, float mwh)
        {
            var frame = new Frame();
            // The three typed tags are declared before values are assigned to them by name.
            frame.Add(new[]
            {
                new TagMetaData("HeatNumber", "", "System.Int32", null, 1f),
                new TagMetaData("TimeFinished", "", "System.DateTime", null, 1f),
                new TagMetaData("MWH", "", "System.Single", null, 1f)
            });
            frame["HeatNumber"] = heatNumber;
            frame["TimeFinished"] = new DateTime(2024, 5, 9, 10, 30, 0);
            frame["MWH"] = mwh;
            return frame;
        }

        /// <summary>
        /// The frame the engine assembles, with every OPC variable of NexusVariables.xml linked.
        /// </summary>
        private Frame EngineFrame()
        {
            // The frame layout comes from the driver, OPC, built internal and internal Modbus
            // models in this order, and a clone of it is returned.
            return new FrameArrange(new ArrayList { _model.DriverModel, new OPCModel(), Builder.BuildInternalModel(), _model.InternalModbusModel }).CloneFrame();
        }

        [Test]
        public void HeatSummaryStaysQueuedUntilTheHeatLogServiceAnswers()
        {
            // Nothing listens on this port yet, so the first summary cannot be delivered and has
            // to stay in the queue.
            int port = TestRelay.FreePort();
            _model.Settings.WebServicesServerName = "http://127.0.0.1:" + port + "/HeatMsgs/Log.asmx";
            MessageQueue queue = Recreate(@".\Private$\FMSPrivateQueue" + Instance);
            DBWriter writer = new ModelBuilder(_model).BuildDBWriter();
            writer.Initialize();
            writer.Start();
            var service = new HeatLogService(_folder);
            try
            {
                writer.Handler(Summary(4711, 42.5f), new DBEventArgs(FrameType.HeatSummary));
                // Two seconds gives the writer time to try and fail before Peek checks that the
                // message is still queued under its label.
                Thread.Sleep(2000);
                Assert.AreEqual("Heat Summary Message", queue.Peek(TimeSpan.FromSeconds(5)).Label);

                // Once the service listens, both the queued 4711 and the new 4712 are delivered,
                // giving two files.
                service.Start(port);
                writer.Handler(Summary(4712, 43f), new DBEventArgs(FrameType.HeatSummary));
                Assert.IsTrue(WaitFor(() => Directory.GetFiles(_folder).Length == 2));
            }
            finally
            {
                writer.Stop();
                service.Stop();
                MessageQueue.Delete(queue.Path);
            }
            // Sorted by name, the first file must hold 4711 and the second 4712 for the asserts to
            // pass.
            string[] files = Directory.GetFiles(_folder).OrderBy(f => f).ToArray();
            // Values are written as elements with a Type attribute, and 42.5 keeps its decimal
            // form.
            StringAssert.Contains("<HeatNumber Type=\"Int32\">4711</HeatNumber>", File.ReadAllText(files[0]));
            StringAssert.Contains("<MWH Type=\"Single\">42.5</MWH>", File.ReadAllText(files[0]));
            StringAssert.Contains("<HeatNumber Type=\"Int32\">4712</HeatNumber>", File.ReadAllText(files[1]));
        }

        [Test]
        public void RawSamplesArriveInABatchOf300()
        {
            int port = TestRelay.FreePort();
            _model.Settings.WebServicesServerName = "http://127.0.0.1:" + port + "/HeatMsgs/Log.asmx";
            MessageQueue queue = Recreate(@".\Private$\FMSPrivateQueueUploadRaw" + Instance);
            var service = new HeatLogService(_folder);
            service.Start(port);
            // ExecuteRaw hands each frame to writer.Handler, and both are initialized before the
            // writer starts.
            DBWriter writer = new ModelBuilder(_model).BuildDBWriterRaw(1);
            writer.Initialize();
            var raw = new ExecuteRaw(_model.Settings, writer.Handler);
            raw.Initialize();
            writer.Start();
            string file;
            try
            {
                // Sends 300 frames with Ia set to 1000+i, so the last sample carries Ia 1299 and
                // HeatNumber 77.
                for (int i = 0; i < 300; i++)
                {
                    Frame frame = EngineFrame();
                    frame["Ia"] = 1000f + i;
                    frame["HeatNumber"] = 77;
                    raw.Execute(frame);
                }
                // Exactly one file must appear, so all 300 samples travel as a single batch.
                Assert.IsTrue(WaitFor(() => Directory.GetFiles(_folder).Length == 1));
                file = TestRelay.WaitForFile(_folder, "*");
            }
            finally
            {
                writer.Stop();
                service.Stop();
                MessageQueue.Delete(queue.Path);
            }
            var set = new DataSet();
            set.ReadXml(file);
            DataRowCollection rows = set.Tables["Data"].Rows;
            Assert.AreEqual(300, rows.Count);
            // Each row's s column holds one frame as XML, which Helper turns back into a frame.
            Frame last = Helper.GenerateFrameFromXML((string)rows[299]["s"]).Frame;
            Assert.AreEqual(77, last["HeatNumber"]);
            Assert.AreEqual(1299f, last["Ia"]);
        }

        [Test]
        public void HeatSummaryIsWrittenAsAZippedCsv()
        {
            var file = new CSVStorageFile
            {
                PathToStore = _folder,
                SummaryFrame = Summary(4711, 42.5f),
                CSVStorageFileType = CSVStorageFileTypeEnum.Heat
            };
            LocalStorageCSV.Instance.SendToCSV(file);

            // The folder path follows the year, month and day of the summary's TimeFinished.
            string day = Path.Combine(_folder, "2024", "05", "09");
            Assert.IsTrue(WaitFor(() => Directory.Exists(day) && Directory.GetFiles(day, "Heat-*.zip").Length == 1));
            string csv;
            using (var zip = new ZipFile(TestRelay.WaitForFile(day, "*")))
            using (var reader = new StreamReader(zip.GetInputStream(zip[0])))
            {
                csv = reader.ReadToEnd();
            }
            // Splitting on either line ending and dropping blanks makes the check indifferent to
            // the writer's newline.
            string[] lines = csv.Split(new[] { "\r\n", "\n" }, StringSplitOptions.RemoveEmptyEntries);
            // The header row lists the tags in the order Summary declared them.
            Assert.AreEqual("HeatNumber,TimeFinished,MWH", lines[0]);
            StringAssert.StartsWith("4711,", lines[1]);
            StringAssert.EndsWith(",42.5", lines[1]);
        }

        [Test]
        public void EndOfHeatIsAddedToTheLevel2Service()
        {
            string record = Path.Combine(_folder, "level2.txt");
            var service = new Level2Service(record);
            int port = TestRelay.FreePort();
            service.Start(port);
            // The service URL lives in the default instance of Nexus.Properties.Settings, which is
            // reached by reflection and overwritten to point at the local port.
            var settings = (System.Configuration.SettingsBase)typeof(ExecuteCalc).Assembly.GetType("Nexus.Properties.Settings").GetProperty("Default").GetValue(null);
            settings["Nexus_RMDS_L2_WS_RMDS_L2_WS"] = "http://127.0.0.1:" + port + "/RMDS_L2_WS/RMDS_L2_WS.asmx";
            _model.Settings.RMDS_Enabled = true;
            _model.Settings.Level2IntervalTimer = 0;
            var calc = new ExecuteCalc(_model.Settings, (frame, e) => { }, null, false);
            DateTime start = new DateTime(2024, 5, 9, 8, 0, 0, DateTimeKind.Utc);
            try
            {
                // Thirteen frames a minute apart: EndOfHeat is 1 for minutes 0 to 11 and 2 at
                // minute 12, ending heat 4711.
                for (int minute = 0; minute <= 12; minute++)
                {
                    Frame frame = EngineFrame();
                    frame.DateTime = start.AddMinutes(minute);
                    frame["Ia"] = frame["Ib"] = frame["Ic"] = 1000f;
                    frame["HeatNumber"] = 4711;
                    frame["EndOfHeat"] = minute < 12 ? 1 : 2;
                    calc.Execute(frame);
                }
                Assert.IsTrue(WaitFor(() => File.Exists(record) && File.ReadAllText(record).Contains("Add_Heat")));
            }
            finally
            {
                service.Stop();
            }
            string[] lines = File.ReadAllLines(record);
            Assert.IsTrue(lines.Any(l => l.Contains("\tProcess_Pending_Heats")));
            string added = lines.Single(l => l.Contains("\tAdd_Heat\t"));
            // The recorded line ends with the heat number and the first and last frame times, tab
            // separated and in local time.
            StringAssert.EndsWith("\tAdd_Heat\t4711\t" + start.ToLocalTime().ToString("yyyy-MM-dd HH:mm:ss") + "\t" + start.AddMinutes(12).ToLocalTime().ToString("yyyy-MM-dd HH:mm:ss"), added);
        }

        [Test]
        public void PublishedTemperatureReachesItsFrameVariable()
        {
            // The row maps sensor 9 to the frame variable FinalTemp.
            _model.Settings.SensorVariables.Tables["AM_TemperatureSensor_Variables"].Rows.Add((short)9, "FinalTemp");
            AM_TemperatureSensor_DataManager manager = AM_TemperatureSensor_DataManager.Instance;
            manager.Configure(_model);
            manager.Start();
            try
            {
                string readings = Path.Combine(_folder, "sensors.txt");
                File.WriteAllText(readings, "9,1587\n");
                // The file holds one reading, sensor 9 at 1587, and Publish must report 1.
                Assert.AreEqual(1, SensorPublisher.Publish(readings, _model.Settings.RabbitPort));
                // Waiting on CurrentRead[9] ensures the manager holds the value before ExecuteCalc
                // runs.
                Assert.IsTrue(WaitFor(() => manager.CurrentRead[9] == 1587));

                Frame frame = EngineFrame();
                new ExecuteCalc(_model.Settings, (f, e) => { }, null, false).Execute(frame);
                // After Execute, the mapped variable holds the sensor value as a float.
                Assert.AreEqual(1587f, frame["FinalTemp"]);
            }
            finally
            {
                manager.Stop();
                // The manager is a shared instance, so its mapping is cleared to keep sensor 9 out
                // of later tests.
                manager.VariablesMapping.Clear();
            }
        }
    }
}

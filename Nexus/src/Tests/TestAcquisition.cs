/*
 * Tests the acquisition components wired together as ModelBuilder builds them, each on a free
 * local port. A Meter started from a map file and a file of "name = value" lines feeds a
 * Scheduler, whose FrameArrange callback keeps the latest cloned frame in _published. An
 * InternalFramePublisher writes into the internal Modbus slave, and an InternalModbusScheduler
 * reads the same registers back. An OPCReader follows an XML server file named by the
 * OPC_STUB_FILE variable, and the EnergyMonitoringModule singleton adds its values to a frame on
 * request. Every test polls through WaitFor with a 10 s limit, and TearDown disposes the meters
 * and deletes the per-test temporary folder.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Threading;
using Nexus.Executors;
using Nexus.Modbus;
using NUnit.Framework;
using PowerMeter;

namespace Nexus.Tests
{
    /// <summary>
    /// The acquisition parts as the engine joins them, against the stand-ins (stubs/PowerMeter,
    /// stubs/OPC, the internal slave on stubs/Modbus) on free ports of 127.0.0.1.
    /// </summary>
    [TestFixture]
    public class TestAcquisition
    {
        /// <summary>
        /// Holds every meter StartMeter starts; TearDown disposes each one and empties the list, so
        /// no meter outlives its test.
        /// </summary>
        private readonly List<IDisposable> _meters = new List<IDisposable>();
        private string _dir;
        /// <summary>
        /// Written by the arrange callback on the scheduler's thread and polled by the test thread.
        /// Volatile, so the polling loop sees the new reference.
        /// </summary>
        private volatile Frame _published;
        /// <summary>
        /// Counts the OPC file writes, so each write gets a later time stamp than the one before.
        /// </summary>
        private int _opcWrites;

        [SetUp]
        public void SetUp()
        {
            // As Nexus.exe is started: from its folder (the meter catalogue, the slave's AppDomain).
            Environment.CurrentDirectory = TestContext.CurrentContext.TestDirectory;
            // A random folder under the temporary path for each test, which holds the meter value
            // files and the OPC file; TearDown deletes it recursively.
            _dir = Path.Combine(Path.GetTempPath(), Path.GetRandomFileName());
            Directory.CreateDirectory(_dir);
            // NUnit reuses the fixture instance, so without this reset a wait for "a frame" could
            // pass on the previous test's frame.
            _published = null;
        }

        [TearDown]
        public void TearDown()
        {
            _meters.ForEach(m => m.Dispose());
            _meters.Clear();
            // Cleared so that an OPC reader built in a later test does not pick up this test's
            // file.
            Environment.SetEnvironmentVariable("OPC_STUB_FILE", null);
            Directory.Delete(_dir, true);
        }

        /// <summary>
        /// The shipped meter map's two blocks (100, 200) decoded into the frame.
        /// </summary>
        [Test]
        public void MeterFrameHoldsTheDecodedValues()
        {
            Model model = new Model();
            // The returned port becomes PMPort, so the scheduler built from this model reads from
            // this meter.
            model.Settings.PMPort = StartMeter("Nexus1252Map.xml", "Vlna = 120.5", "Device = Nexus 1252", "CTRatioNum = 600", "RWattHour = 987654321");
            Scheduler scheduler = StartScheduler(model);
            try
            {
                // The first published frame is enough, because every value is fixed in the meter's
                // file.
                WaitFor(() => _published != null, "a frame");
            }
            finally
            {
                // Stopped in finally, so a timed-out wait does not leave the scheduler polling a
                // meter that TearDown disposes.
                scheduler.Stop();
            }
            // Vlna is a byte-swapped float (F7).
            Assert.AreEqual(120.5f, _published["Vlna"]);
            Assert.AreEqual("Nexus 1252", _published["Device"]);
            Assert.AreEqual(600, _published["CTRatioNum"]);
            Assert.AreEqual(987654321UL, _published["RWattHour"]);
        }

        /// <summary>
        /// A meter that goes away gets the fault bit (bit 0) of UDFDriver1 set in the next frame.
        /// </summary>
        [Test]
        public void LostMeterSetsTheFaultBit()
        {
            Model model = new Model();
            // 4 has bit 0 clear, so the fault bit becomes visible as the change from 4 to 5.
            model.Settings.PMPort = StartMeter("Nexus1252Map.xml", "UDFDriver1 = 4");
            Scheduler scheduler = StartScheduler(model);
            try
            {
                WaitFor(() => _published != null, "a frame");
                Assert.AreEqual((ushort)4, _published["UDFDriver1"]);
                // Disposes the only meter, so the scheduler's next read fails.
                _meters[0].Dispose();
                // 5 is 4 with bit 0 set. The cast unboxes, so the frame must keep UDFDriver1 as a
                // ushort.
                WaitFor(() => (ushort)5 == (ushort)_published["UDFDriver1"], "the fault bit");
            }
            finally
            {
                scheduler.Stop();
            }
        }

        /// <summary>
        /// The publisher's block in the internal slave, read back by the internal scheduler
        /// from its StartingRegister.
        /// </summary>
        [TestCase(true)]
        [TestCase(false)]
        public void PublishedValuesAreReadBackAtTheStartingRegister(bool withAvgSecI)
        {
            Model model = new Model();
            // The slave, the publisher and the reading scheduler all use this one port from the
            // model settings.
            model.Settings.InternalModbusPort = TestRelay.FreePort();
            Models.PublisherModel publisher = model.PublisherModel;
            // The reading block starts at the publisher's first StartingRegister, so each read tag
            // lines up with the register its variable is written to.
            DriverModel block = new DriverModel { Reference = publisher.VariablesBlocks[0].StartingRegister, Editable = true };
            Frame frame = new Frame();
            foreach (Models.PublishVariable variable in publisher.VariablesBlocks[0].Variables)
            {
                // When withAvgSecI is false, the frame has no AvgSecI tag, but the block still
                // reads its register.
                if (withAvgSecI || variable.Origin != "AvgSecI")
                    frame.Add(new[] { new TagMetaData(variable.Origin, "", variable.DataType, null, 1f) });
                bool isFloat = variable.DataType == "System.Single";
                // Each variable gets a "Read"-prefixed tag. Single values are decoded with F7;
                // every other type is read as a UInt16 register.
                block.AddTag(new TagMetaData("Read" + variable.Origin, "", isFloat ? "System.Single" : "System.UInt16", null, 1f, isFloat ? Transformation.F7 : Transformation.None));
            }
            model.InternalModbusModelList = new ArrayList { block };
            frame["kWtot"] = 540000f;
            if (withAvgSecI)
                frame["AvgSecI"] = 42.5f;
            frame["MWH"] = 12.25f;
            // Set as a byte, but read back as a UInt16 register.
            frame["FurnaceTap"] = (byte)7;

            ModbusServerManager.Instance.Start(model.Settings.InternalModbusPort);
            // Three empty lists come before the internal Modbus model, so the arranged frame holds
            // only the block's Read tags.
            FrameArrange arrange = new FrameArrange(new ArrayList { new ArrayList(), new ArrayList(), new ArrayList(), model.InternalModbusModel });
            // The callback does nothing; the test looks at the arranged frame through CloneFrame
            // instead.
            arrange.Initialize(a => { });
            InternalModbusScheduler scheduler = new ModelBuilder(model).BuildInternalModbusScheduler(arrange);
            try
            {
                // Waits until the slave accepts TCP connections, because the publisher writes into
                // it.
                WaitFor(() => Connects(model.Settings.InternalModbusPort), "the internal slave");
                // The values are published before the scheduler starts, so its first read already
                // finds them.
                new InternalFramePublisher(publisher).Execute(frame);
                scheduler.Start();
                // A non-null ReadFurnaceTap shows that at least one read of the block has reached
                // the frame.
                WaitFor(() => arrange.CloneFrame()["ReadFurnaceTap"] != null, "a read");
            }
            finally
            {
                // The scheduler stops before the server it reads from.
                scheduler.Stop();
                ModbusServerManager.Instance.Stop();
            }
            Frame read = arrange.CloneFrame();
            Assert.AreEqual(540000f, read["ReadkWtot"]);
            // Without AvgSecI in the frame, its register reads back as 0.
            Assert.AreEqual(withAvgSecI ? 42.5f : 0f, read["ReadAvgSecI"]);
            Assert.AreEqual(12.25f, read["ReadMWH"]);
            Assert.AreEqual((ushort)7, read["ReadFurnaceTap"]);
        }

        /// <summary>
        /// A linked OPC item's value, and its change in the server file, reach the frame, also
        /// after the reconnect the watchdog asks for.
        /// </summary>
        [Test]
        public void ChangedOpcValueReachesTheFrame()
        {
            string file = Path.Combine(_dir, "opc.xml");
            // The file is written before the environment variable points to it and before the
            // reader is built.
            WriteOpcFile(file, "1550.5");
            Environment.SetEnvironmentVariable("OPC_STUB_FILE", file);
            Model model = new Model();
            model.SelectVariables.Initialize();
            // Matches the ProgID that WriteOpcFile puts in the server file.
            model.SelectVariables.ServerId = "Test.Server.1";
            foreach (MatcherTag tag in model.SelectVariables.MatcherTags)
            {
                if (tag.LocalName == "FinalTemp")
                {
                    // Links FinalTemp to the item Temp under the branch Furnace in the server
                    // file.
                    tag.RemoteVariable = "Furnace.Temp";
                }
            }
            ModelBuilder builder = new ModelBuilder(model);
            // An empty list comes first, and the OPC tags fill the second place.
            FrameArrange arrange = new FrameArrange(new ArrayList { new ArrayList(), builder.BuildOPCTags() });
            arrange.Initialize(a => { });
            // There is no Start call: the test expects values to arrive once the reader is built.
            OPCReader reader = builder.BuildOPCReader(arrange);
            try
            {
                // float.Equals(object) is true only for a boxed float, so this also checks that
                // the R4 item arrives as a Single.
                WaitFor(() => 1550.5f.Equals(arrange.CloneFrame()["FinalTemp"]), "the first value");
                WriteOpcFile(file, "1600.25");
                WaitFor(() => 1600.25f.Equals(arrange.CloneFrame()["FinalTemp"]), "the changed value");
                // After the reconnect, the next file change must still reach the frame.
                reader.DoReconnect();
                WriteOpcFile(file, "1620");
                WaitFor(() => 1620f.Equals(arrange.CloneFrame()["FinalTemp"]), "a value after the reconnect");
            }
            finally
            {
                // The items are removed before the reader is disposed.
                reader.RemoveItems();
                reader.Dispose();
            }
        }

        /// <summary>
        /// One Nexus 1250 energy meter's energy and power in the frame's EMM_Nexus_* variables.
        /// </summary>
        [Test]
        public void EnergyMeterValuesReachTheFrame()
        {
            // The frame gets a thousandth of the file's energy values: 1234567000 becomes 1234567.
            // CT 600:5 gives a ratio of 120.
            int port = StartMeter("EnergyMeter1250Map.xml", "kWh = 1234567000", "kVARh = 456789000",
                "CTRatioNum = 600", "CTRatioDen = 5", "PTRatioNum = 1", "PTRatioDen = 1", "W = 1250.5");
            EnergyMeters meters = new EnergyMeters();
            meters.Tables[0].Rows.Add(1, "127.0.0.1", port, null, null);
            Frame frame = new Frame();
            // Gives the frame the internal model's tags, which include the EMM_Nexus_* variables
            // that AddCurrentValues fills.
            frame.Add(Builder.BuildInternalModel());

            EnergyMonitoringModule.Instance.Configure(meters.Tables[0], 1);
            EnergyMonitoringModule.Instance.Start();
            try
            {
                // Each poll copies the module's current values into the frame and waits for the
                // first meter's kWh.
                WaitFor(() =>
                {
                    EnergyMonitoringModule.Instance.AddCurrentValues(ref frame);
                    return frame["EMM_Nexus_kWh1"] != null;
                }, "the energy meter's values");
            }
            finally
            {
                // The singleton is stopped in finally, so its polling does not carry over into
                // other tests.
                EnergyMonitoringModule.Instance.Stop();
            }
            Assert.AreEqual(1234567UL, frame["EMM_Nexus_kWh1"]);
            Assert.AreEqual(456789UL, frame["EMM_Nexus_kVARh1"]);
            // 1250.5 W secondary times the CT ratio 120.
            Assert.AreEqual(150.06, (double)frame["EMM_Nexus_kW1"], 1e-9);
        }

        /// <summary>
        /// Starts the meter stand-in with the map beside the tests and these values; returns its port.
        /// </summary>
        private int StartMeter(string map, params string[] values)
        {
            // A random name, so several meters in one test do not share a value file.
            string file = Path.Combine(_dir, Path.GetRandomFileName());
            File.WriteAllLines(file, values);
            // The map is resolved against the current directory that SetUp sets to the test
            // folder.
            Meter meter = new Meter(map, file);
            // The meter is started with port 0, and its actual port is read back from Port.
            meter.Start(0);
            _meters.Add(meter);
            return meter.Port;
        }

        private Scheduler StartScheduler(Model model)
        {
            // Arranges the frame from the meter's driver model only.
            FrameArrange arrange = new FrameArrange(new ArrayList { model.DriverModel });
            // Each time the arrangement changes, the callback stores a clone, so the test never
            // reads a frame that is still being filled.
            arrange.Initialize(a => _published = a.CloneFrame());
            Scheduler scheduler = new ModelBuilder(model).BuildScheduler(arrange);
            scheduler.Start();
            return scheduler;
        }

        private void WriteOpcFile(string file, string temp)
        {
            // ProgID, Branch and Item names give the server Test.Server.1 and the item
            // Furnace.Temp. Type R4 makes the value a Single.
            File.WriteAllText(file, "<OpcServers><Server ProgID='Test.Server.1' Name='Test'><Branch Name='Furnace'>"
                + "<Item Name='Temp' Value='" + temp + "' Type='R4'/></Branch></Server></OpcServers>");
            // A new time stamp for each write, however coarse the file system's clock.
            File.SetLastWriteTimeUtc(file, new DateTime(2020, 1, 1).AddMinutes(++_opcWrites));
        }

        private static bool Connects(int port)
        {
            try
            {
                // A connection that succeeds is closed again right away; only the connect itself
                // matters.
                using (new TcpClient("127.0.0.1", port))
                {
                    return true;
                }
            }
            catch (SocketException)
            {
                // A refused connection returns false, so WaitFor tries again 100 ms later.
                return false;
            }
        }

        private static void WaitFor(Func<bool> condition, string what)
        {
            // The condition is checked before the deadline, so a condition that already holds
            // returns without sleeping.
            DateTime end = DateTime.UtcNow.AddSeconds(10);
            while (!condition())
            {
                if (DateTime.UtcNow > end)
                {
                    Assert.Fail("No " + what + " within 10 s.");
                }
                Thread.Sleep(100);
            }
        }
    }
}

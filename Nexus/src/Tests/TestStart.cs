/*
 * Drives MainForm without a user. NewModel makes a model's settings the process-wide active
 * settings, Field reads private fields by reflection, and WaitFor pumps the message loop while
 * polling. The tests start and stop the engine and check its worker threads, serve remote read and
 * update calls through the Remoting channel, check that closing the window frees its ports, and
 * check that the relay model is refused without a key. Server, DataUpdate and SharedSettings are
 * singletons, so each test unregisters, flushes or restores what it changed. STA is required by
 * WinForms.
 */
using System;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Reflection;
using System.Runtime.Remoting.Channels;
using System.Threading;
using System.Windows.Forms;
using NUnit.Framework;

namespace Nexus.Tests
{
    /// <summary>
    /// The main window runs the engine, serves remote clients and keeps the
    /// relay services behind the licence check.
    /// </summary>
    [TestFixture, Apartment(ApartmentState.STA)]
    public class TestStart
    {
        /// <summary>
        /// The shared active settings are pointed at this model's settings before
        /// SelectVariables.Initialize runs, and each call replaces whatever a previous test left
        /// there.
        /// </summary>
        internal static Model NewModel()
        {
            var model = new Model();
            SharedSettings.Instance.ActiveSettingsModel = model.Settings;
            model.SelectVariables.Initialize();
            return model;
        }

        /// <summary>
        /// GetField returns null for an unknown name, so a mistyped or renamed field fails the test
        /// with a NullReferenceException at GetValue.
        /// </summary>
        private static object Field(object owner, string name)
        {
            return owner.GetType().GetField(name, BindingFlags.NonPublic | BindingFlags.Instance).GetValue(owner);
        }

        /// <summary>
        /// Checks the condition every 50 ms for up to 20 seconds. DoEvents lets work marshalled to
        /// the UI thread run meanwhile. A timeout returns silently, so callers assert the condition
        /// again afterwards.
        /// </summary>
        private static void WaitFor(Func<bool> condition)
        {
            DateTime limit = DateTime.UtcNow.AddSeconds(20);
            while (!condition() && DateTime.UtcNow < limit)
            {
                Application.DoEvents();
                Thread.Sleep(50);
            }
        }

        [Test]
        public void EngineReportsTheMissingMeterAndStopsItsThreads()
        {
            Model model = NewModel();
            // PMPort gets the port that TestRelay.FreePort returns. The test then waits for a
            // critical diagnostic whose text contains "meter".
            model.Settings.PMPort = TestRelay.FreePort();

            using (var form = new MainForm(model))
            {
                var list = (ListBox)Field(form, "lstDiagnostics");
                // Reading Handle creates the list box's window although the form is never shown,
                // so calls marshalled to it from other threads have a window to reach.
                Assert.AreNotEqual(IntPtr.Zero, list.Handle);

                form.StartEngine();
                Assert.IsTrue(form.EngineRunning);
                // The engine is fetched while it is running because its parts are inspected after
                // StopEngine.
                object engine = Field(form, "_engine");
                WaitFor(() => list.Items.Cast<DiagnosticMsg>().Any(m => m.Type == MsgType.Critical && m.Message.Contains("meter")));
                Assert.IsTrue(list.Items.Cast<DiagnosticMsg>().Any(m => m.Type == MsgType.Critical && m.Message.Contains("meter")));

                form.StopEngine();
                Assert.IsFalse(form.EngineRunning);
                // Each listed part keeps its worker in a private _thread field. Null (never
                // started) and not alive both count as stopped.
                foreach (string part in new[] { "_scheduler", "_internalModbusScheduler", "_frameExecute", "_dBWriter", "_dBWriterRaw" })
                {
                    var thread = (Thread)Field(Field(engine, part), "_thread");
                    Assert.IsTrue(thread == null || !thread.IsAlive, part + " still runs");
                }
            }
        }

        [Test]
        public void RemoteClientsReadTheFrameAndUpdateAHeat()
        {
            using (var form = new MainForm(NewModel()))
            {
                // RegisterRemoting is private, so it is invoked by reflection and the form never
                // has to be shown. The client calls below reach it on 8085, and the finally block
                // unregisters the "Nexus" channel so later tests can bind that port.
                typeof(MainForm).GetMethod("RegisterRemoting", BindingFlags.NonPublic | BindingFlags.Instance).Invoke(form, null);
                try
                {
                    var frame = new Frame();
                    // Heat 4711 with grade A36 becomes the current server frame and a summary
                    // frame. The DB writer handler is replaced by one that does nothing before the
                    // summary push.
                    frame.Add(new[] { new TagMetaData("HeatNumber", "", "System.Int32", null, 1f), new TagMetaData("Grade", "", "System.String", null, 1f) });
                    frame["HeatNumber"] = 4711;
                    frame["Grade"] = "A36";
                    Server.Instance.PushFrame(frame);
                    DataUpdate.Instance.SetDBWriterHandler((f, e) => { });
                    DataUpdate.Instance.PushSummaryFrame(frame);

                    Assert.Throws<ApplicationException>(() => new NexusClient.Client().Read());

                    var client = new NexusClient.Client();
                    client.Config("127.0.0.1", 8085);
                    string read = client.Read();
                    StringAssert.Contains("HeatNumber:4711", read);
                    StringAssert.Contains("Grade:A36", read);

                    var update = new NexusClient.UpdateProxy();
                    update.Config("127.0.0.1", 8085);
                    // Heat 4711 was pushed as a summary frame and accepts the update. Heat 1 never
                    // was, so the same call returns an error text instead of throwing.
                    Assert.AreEqual("Ok", update.SetValues(4711, "<?xml version=\"1.0\"?><HeatSummary><Frame><Grade Type=\"String\">S355</Grade></Frame></HeatSummary>"));
                    Assert.AreEqual("Error: Heat 1 is not available for update.", update.SetValues(1, "<?xml version=\"1.0\"?><HeatSummary><Frame/></HeatSummary>"));
                }
                finally
                {
                    ChannelServices.UnregisterChannel(ChannelServices.GetChannel("Nexus"));
                    // Summary frames stay in the DataUpdate singleton, so they are flushed here
                    // for later tests.
                    DataUpdate.Instance.FlushSummaryFrames();
                }
            }
        }

        /// <summary>
        /// The main window as Program.Main builds it, shown and then closed as a user closes it,
        /// stops what it started (the mail relay among them, never started without MailDataSentEnabled)
        /// and frees the internal Modbus and Remoting ports.
        /// </summary>
        [Test]
        public void ClosingTheMainWindowStopsItsServices()
        {
            // ModelLoaded is process-wide, so its value is saved here, set to true for this test,
            // and restored in finally.
            bool loaded = SharedSettings.Instance.ModelLoaded;
            Model model = Model.Load();
            SharedSettings.Instance.ModelLoaded = true;
            // Mono hands what Load and FormClosing raise to Application.ThreadException, or with no handler
            // calls Application.Exit, which closes the form as if nothing had failed.
            Exception raised = null;
            // Only the first exception is kept, so a follow-on failure during Close cannot hide
            // the cause.
            ThreadExceptionEventHandler record = (sender, e) => raised = raised ?? e.Exception;
            Application.ThreadException += record;
            try
            {
                var form = new MainForm(model);
                form.Show();
                Application.DoEvents();
                form.Close();
                // The exception's full text is the assertion message, so a failure shows where it
                // was raised.
                Assert.IsNull(raised, raised?.ToString());
                // TcpListener.Start throws SocketException while another listener still holds the
                // port. Each probe listener is stopped at once so that it frees the port again.
                foreach (int port in new[] { model.Settings.InternalModbusPort, 8085 })
                {
                    var listener = new TcpListener(IPAddress.Loopback, port);
                    Assert.DoesNotThrow(listener.Start, "port " + port + " still held");
                    listener.Stop();
                }
            }
            finally
            {
                Application.ThreadException -= record;
                SharedSettings.Instance.ModelLoaded = loaded;
            }
        }

        /// <summary>
        /// With no dongle and no SpecialConfiguration.xml a key is required: the relay model is
        /// refused after the two minutes the key is waited for.
        /// </summary>
        [Test]
        public void RelayModelIsRefusedWithoutTheKey()
        {
            // The key must be required in the test environment, and BuildRelayModel must then
            // throw NexusException rather than return a model.
            Assert.IsTrue(RMDSValidator.Instance.RequireKey);
            Assert.Throws<NexusException>(() => RelayServerHelper.BuildRelayModel(NewModel().Settings));
        }
    }
}

/*
 * Drives the configuration screens through their private event handlers, reached by reflection,
 * and checks what each screen writes back to its model. A handler that opens a modal dialog blocks
 * until that dialog closes, so each test arms WhenShown before calling such a handler. Frame
 * notices are raised from a thread-pool task and polled for, since the helper may drop a notice
 * while a listener is busy. Some tests change process-wide state (an environment variable, the
 * shared active settings, a model file beside the assembly) and restore it in finally blocks.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Threading;
using System.Windows.Forms;
using NUnit.Framework;

namespace Nexus.Tests
{
    /// <summary>
    /// The configuration screens, driven through their own handlers (needs a display: xvfb-run).
    /// </summary>
    [TestFixture, Apartment(ApartmentState.STA)]
    public class TestScreens
    {
        /// <summary>
        /// Designer fields and event handlers are private instance members, so Get and Call need
        /// these flags. A misspelt name makes GetField or GetMethod return null, and the call then
        /// fails with a null reference.
        /// </summary>
        private const BindingFlags Private = BindingFlags.Instance | BindingFlags.NonPublic;

        private static T Get<T>(object form, string field) => (T)form.GetType().GetField(field, Private).GetValue(form);

        /// <summary>
        /// The form itself is passed as the sender. Exceptions thrown inside the handler arrive
        /// wrapped in a TargetInvocationException.
        /// </summary>
        private static void Call(object form, string handler, EventArgs e) => form.GetType().GetMethod(handler, Private).Invoke(form, new[] { form, e });

        /// <summary>
        /// Raises a frame as the engine does, from a thread with no synchronization context.
        /// </summary>
        private static void Alert(Frame frame) => System.Threading.Tasks.Task.Run(() => FrameReadHelper.Instance.AlertFrameRead(frame)).Wait();

        /// <summary>
        /// Runs act on the first visible form that matches once a modal loop has shown it; after
        /// 10 s every modal form is closed instead, so a test fails rather than hangs.
        /// </summary>
        private static void WhenShown(Func<Form, bool> match, Action<Form> act)
        {
            // A Windows Forms timer ticks on the UI thread, including inside the modal loop the
            // tested handler starts, so it can poll while Call is still blocked. 50 ms times 200
            // ticks gives the 10 s limit.
            var timer = new System.Windows.Forms.Timer { Interval = 50 };
            int ticks = 0;
            timer.Tick += (s, e) =>
            {
                var form = Application.OpenForms.Cast<Form>().FirstOrDefault(f => f.Visible && match(f));
                // ticks is only incremented when no form matched, so it counts failed polls; on
                // the 200th miss the code falls through to the cleanup branch.
                if (form == null && ++ticks < 200)
                    return;
                // Stopping before act keeps a later tick from running act again while act's own
                // dialog work pumps messages.
                timer.Stop();
                if (form != null)
                    act(form);
                else
                    foreach (var modal in Application.OpenForms.Cast<Form>().Where(f => f.Modal).ToList())
                        modal.Close();
            };
            timer.Start();
        }

        /// <summary>
        /// The first pass shows OK saving a ticked box and also storing "1252" as the meter model,
        /// which the test never sets.
        /// </summary>
        [Test]
        public void SettingsOkSavesAControlAndMismatchedProxyPasswordKeepsTheDialogOpen()
        {
            var model = new SettingsModel();
            using (var form = new Settings { Model = model })
            {
                form.Show();
                Assert.IsFalse(Get<CheckBox>(form, "useOPCCheckBox").Checked);
                Get<CheckBox>(form, "useOPCCheckBox").Checked = true;
                Call(form, "okBtn_Click", EventArgs.Empty);
                Assert.AreEqual(DialogResult.OK, form.DialogResult);
                Assert.IsTrue(model.UseOPC);
                Assert.AreEqual("1252", model.PMMeterModel);
            }

            // The second pass turns UseExplorerSettings off and enters confirmation text that
            // differs by one character. OK must then refuse to close or save.
            model = new SettingsModel { UseExplorerSettings = false };
            using (var form = new Settings { Model = model })
            {
                form.Show();
                Get<CheckBox>(form, "useOPCCheckBox").Checked = true;
                Get<TextBox>(form, "proxyPasswordTextBox").Text = "secret";
                Get<TextBox>(form, "proxyConfirmPasswordTextBox").Text = "secrets";
                // The message box raised by the mismatch is the first visible form other than the
                // settings form; closing it lets okBtn_Click return.
                WhenShown(f => f != form, box => box.Close());
                Call(form, "okBtn_Click", EventArgs.Empty);
                Assert.AreEqual(DialogResult.None, form.DialogResult);
                Assert.IsTrue(form.Visible);
                // On the mismatch the dialog switches to the proxy tab, and nothing reaches the
                // model: UseOPC stays false and Password stays empty.
                Assert.AreSame(Get<TabPage>(form, "proxyTabPage"), Get<TabControl>(form, "tabControl").SelectedTab);
                Assert.IsFalse(model.UseOPC);
                Assert.AreEqual("", model.Password);
            }
        }

        [Test]
        public void ScaleEditedInEditDialogIsWrittenBackToTheTagList()
        {
            // A single tag with scale 1, so the asserts below can tell an unsaved edit from a
            // saved one.
            var tags = new ArrayList { new TagMetaData("Ia", "Current A", "System.Single", null, 1f) };
            using (var form = new Scale { TagMetaData = tags, ModelCategories = new Dictionary<string, bool>() })
            {
                form.Show();
                WhenShown(f => f is Edit, edit =>
                {
                    ((Edit)edit).ScaleValue = 2.5f;
                    edit.AcceptButton.PerformClick();
                });
                Call(form, "listViewCtrl_DoubleClick", EventArgs.Empty);
                // The edit dialog's OK changes only the form's working copy; the tag list changes
                // only after the form's own OK.
                Assert.AreEqual(1f, ((TagMetaData)tags[0]).Scale, "only OK writes to the list");
                Call(form, "okBtn_Click", EventArgs.Empty);
                Assert.AreEqual(2.5f, ((TagMetaData)tags[0]).Scale);
            }
        }

        [Test]
        public void OpcVariableAssignedToAnEditableBlockIsSavedOnOk()
        {
            // An editable block at reference 40. The final asserts check that both the reference
            // and the assigned tag come back.
            var block = new DriverModel { Reference = 40, Editable = true };
            var opc = new SelectVariablesModel { Elements = new ArrayList { new MatcherTag("Ia", "Current A", "System.Single", null) } };
            using (var form = new OPCVarInternalModbusRelationForm())
            {
                form.Initialize(new ArrayList { block }, opc);
                form.Show();
                var map = Get<TreeView>(form, "tvModbusMap");
                var select = map.GetType().GetMethod("OnNodeMouseDoubleClick", Private);
                // OnNodeMouseDoubleClick is protected on TreeView, so it is invoked on the tree
                // itself with a two-click event on the first child of the first node.
                select.Invoke(map, new object[] { new TreeNodeMouseClickEventArgs(map.Nodes[0].Nodes[0], MouseButtons.Left, 2, 0, 0) });
                Get<ListBox>(form, "lbOPCVars").SelectedIndex = 0;
                // The tag metadata dialog opened by the assign handler is accepted unchanged.
                WhenShown(f => f is EditTagMetadataDialog, dialog => dialog.AcceptButton.PerformClick());
                Call(form, "btnAssign_Click", EventArgs.Empty);
                Call(form, "btnOk_Click", EventArgs.Empty);

                Assert.AreEqual(DialogResult.OK, form.DialogResult);
                // Single fails on zero or several blocks, so this also checks that the assignment
                // did not add a duplicate block.
                var saved = form.InternalModbusModel.Cast<DriverModel>().Single();
                Assert.AreEqual(40u, saved.Reference);
                Assert.AreEqual("Ia", saved.Cast<TagMetaData>().Single().Name);
            }
        }

        [Test]
        public void VariableLinkedToAnItemOfThePickedServersTreeIsInTheModel()
        {
            // The previous value is kept for the finally block; setting null there removes the
            // variable again if it was unset.
            string stubFile = Environment.GetEnvironmentVariable("OPC_STUB_FILE");
            // Server browsing reads this XML stub, found by going up six levels from the test
            // output directory.
            Environment.SetEnvironmentVariable("OPC_STUB_FILE", Path.Combine(TestContext.CurrentContext.TestDirectory, "../../../../../../stubs/OPC/OpcServers.xml"));
            var model = new SelectVariablesModel { Elements = new ArrayList { new MatcherTag("FinalTemp", "Final temperature", "System.Single", null) } };
            try
            {
                using (var form = new SelectVariables { Model = model, InternalModbusModel = new DriverModel() })
                {
                    form.Show();
                    string listed = null;
                    WhenShown(f => f is SelectServer, picker =>
                    {
                        // The picker's first row, second column, must list the stub's server
                        // before it is selected.
                        listed = Get<ListView>(picker, "listViewCtl").Items[0].SubItems[1].Text;
                        Call(picker, "selectBtn_Click", EventArgs.Empty);
                    });
                    Call(form, "browse_Click", EventArgs.Empty);
                    Assert.AreEqual("Sim.Server.1", listed);
                    Assert.AreEqual("Sim.Server.1", form.ServerName);

                    var tree = Get<TreeView>(form, "browseTreeCtrl");
                    // A third-level node: the first item under the first branch of the first
                    // server.
                    tree.SelectedNode = tree.Nodes[0].Nodes[0].Nodes[0];
                    Call(form, "browseTreeCtrl_DoubleClick", EventArgs.Empty);
                    // LabelEditEventArgs(0) carries a null Label, which stands for an edit with no
                    // new text.
                    Call(form, "listViewCtl_AfterLabelEdit", new LabelEditEventArgs(0));
                    Assert.AreEqual("Furnace.Thermal.Temp", ((MatcherTag)Get<ListView>(form, "listViewCtl").Items[0].Tag).RemoteVariable, "an edit without a new label keeps the link");
                    Assert.IsNull(((MatcherTag)model.MatcherTags[0]).RemoteVariable, "only OK writes to the model");
                    Call(form, "okBtn_Click", EventArgs.Empty);

                    Assert.AreEqual(DialogResult.OK, form.DialogResult);
                    Assert.AreEqual("Furnace.Thermal.Temp", ((MatcherTag)model.MatcherTags[0]).RemoteVariable);
                    Assert.AreEqual("Sim.Server.1", model.ServerId);
                }
            }
            finally
            {
                Environment.SetEnvironmentVariable("OPC_STUB_FILE", stubFile);
            }
        }

        [Test]
        public void FrameRaisedThroughFrameReadHelperIsListed()
        {
            // One tag, Ia, set to 42.
            var frame = new Frame();
            frame.Add(new ArrayList { new TagMetaData("Ia", "Current A", "System.Single", null, 1f) });
            frame["Ia"] = 42f;
            var form = new FrmActualRead();
            form.Show();
            try
            {
                var grid = Get<DataGridView>(form, "grdAllValues");
                Func<DataGridViewRow> row = () => grid.Rows.Cast<DataGridViewRow>().FirstOrDefault(r => "Ia".Equals(r.Cells[0].Value));
                // Up to 200 rounds of 50 ms. The frame is raised again each round because a notice
                // can be dropped while the form is busy, and DoEvents lets the form handle updates
                // posted to this UI thread.
                for (int i = 0; i < 200 && row() == null; i++)
                {
                    Alert(frame);
                    Thread.Sleep(50);
                    Application.DoEvents();
                }
                Assert.IsNotNull(row(), "no row for Ia");
                Assert.AreEqual("42", row().Cells[1].Value);
            }
            finally
            {
                form.Close();
            }
        }

        /// <summary>
        /// Frames that come while a listener still runs are dropped, not handed to a second worker.
        /// </summary>
        [Test]
        public void FrameReadHelperRunsOneNoticeAtATime()
        {
            // The lock on seen also guards running and most.
            var seen = new List<Frame>();
            int running = 0, most = 0;
            var release = new ManualResetEvent(false);
            FrameReadEventHandler listener = (sender, args) =>
            {
                lock (seen)
                {
                    // most keeps the highest number of listeners that ran at the same time.
                    most = Math.Max(most, ++running);
                    seen.Add(args.ItemRead);
                }
                // Holding the listener here, for at most 5 s, keeps the helper busy while the test
                // raises more frames.
                release.WaitOne(5000);
                lock (seen) running--;
            };
            FrameReadHelper.Instance.OnFrameRead += listener;
            try
            {
                Frame first = new Frame(), busy = new Frame(), next = new Frame();
                Alert(first);
                // Waits up to 2 s for the first notice to reach the listener.
                for (int i = 0; i < 100 && seen.Count == 0; i++) Thread.Sleep(20);
                for (int i = 0; i < 3; i++)
                {
                    // Three frames raised 100 ms apart while the first listener is still held;
                    // each one should be dropped.
                    Alert(busy);
                    Thread.Sleep(100);
                }
                Assert.AreEqual(1, most, "two listeners ran at once");

                release.Set();
                for (int i = 0; i < 100 && !seen.Contains(next); i++)
                {
                    Thread.Sleep(50);
                    // A frame is raised only when no listener is running, because a frame raised
                    // while the previous listener is still finishing would also be dropped. This
                    // retries for up to 5 s.
                    lock (seen) if (running == 0) Alert(next);
                }
                // Distinct removes repeats of next if it was delivered more than once. The
                // expected order proves that no busy frame was ever delivered.
                CollectionAssert.AreEqual(new[] { first, next }, seen.Distinct());
            }
            finally
            {
                // Setting the event again frees a listener that is still blocked after an early
                // failure, before the listener is unsubscribed.
                release.Set();
                FrameReadHelper.Instance.OnFrameRead -= listener;
            }
        }

        [Test]
        public void FactorsOkSavesTheMainWindowsModel()
        {
            // The model file beside the assembly is deleted before and after, so Model.Load can
            // only read what this test saved.
            string file = Path.Combine(Path.GetDirectoryName(typeof(Model).Assembly.Location), "Nexus.model");
            // The shared active settings are swapped for the new model's settings and put back in
            // finally.
            SettingsModel active = SharedSettings.Instance.ActiveSettingsModel;
            var model = new Model();
            SharedSettings.Instance.ActiveSettingsModel = model.Settings;
            model.SelectVariables.Initialize();
            try
            {
                File.Delete(file);
                using (var main = new MainForm(model))
                using (var read = new FrmActualRead { Owner = main })
                {
                    read.Show();
                    // In the factors dialog, the Ia factor is set to 2 and OK is pressed.
                    WhenShown(f => f is FrmFactors, factors =>
                    {
                        Get<TextBox>(factors, "txtFactorIa").Text = "2";
                        Call(factors, "btnFactorOk_Click", EventArgs.Empty);
                    });
                    Call(read, "btnFactors_Click", EventArgs.Empty);
                    read.Close();
                }
                // The factor must be updated both in the model in memory and in the model reloaded
                // from the file.
                Assert.AreEqual(2f, model.Settings.FactorIa);
                Assert.AreEqual(2f, Model.Load().Settings.FactorIa);
            }
            finally
            {
                File.Delete(file);
                SharedSettings.Instance.ActiveSettingsModel = active;
            }
        }
    }
}

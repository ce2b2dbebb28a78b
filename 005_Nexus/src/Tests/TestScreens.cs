using System;
using System.Collections;
using System.Collections.Generic;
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
        private const BindingFlags Private = BindingFlags.Instance | BindingFlags.NonPublic;

        private static T Get<T>(object form, string field) => (T)form.GetType().GetField(field, Private).GetValue(form);

        private static void Call(object form, string handler, EventArgs e) => form.GetType().GetMethod(handler, Private).Invoke(form, new[] { form, e });

        /// <summary>
        /// Runs act on the first visible form that matches once a modal loop has shown it; after
        /// 10 s every modal form is closed instead, so a test fails rather than hangs.
        /// </summary>
        private static void WhenShown(Func<Form, bool> match, Action<Form> act)
        {
            var timer = new System.Windows.Forms.Timer { Interval = 50 };
            int ticks = 0;
            timer.Tick += (s, e) =>
            {
                var form = Application.OpenForms.Cast<Form>().FirstOrDefault(f => f.Visible && match(f));
                if (form == null && ++ticks < 200)
                    return;
                timer.Stop();
                if (form != null)
                    act(form);
                else
                    foreach (var modal in Application.OpenForms.Cast<Form>().Where(f => f.Modal).ToList())
                        modal.Close();
            };
            timer.Start();
        }

        [Test]
        public void J2_SettingsOkSavesAControlAndMismatchedProxyPasswordKeepsTheDialogOpen()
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

            model = new SettingsModel { UseExplorerSettings = false };
            using (var form = new Settings { Model = model })
            {
                form.Show();
                Get<CheckBox>(form, "useOPCCheckBox").Checked = true;
                Get<TextBox>(form, "proxyPasswordTextBox").Text = "secret";
                Get<TextBox>(form, "proxyConfirmPasswordTextBox").Text = "secrets";
                WhenShown(f => f != form, box => box.Close());
                Call(form, "okBtn_Click", EventArgs.Empty);
                Assert.AreEqual(DialogResult.None, form.DialogResult);
                Assert.IsTrue(form.Visible);
                Assert.AreSame(Get<TabPage>(form, "proxyTabPage"), Get<TabControl>(form, "tabControl").SelectedTab);
                Assert.IsFalse(model.UseOPC);
                Assert.AreEqual("", model.Password);
            }
        }

        [Test]
        public void J6_ScaleEditedInEditDialogIsWrittenBackToTheTagList()
        {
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
                Assert.AreEqual(1f, ((TagMetaData)tags[0]).Scale, "only OK writes to the list");
                Call(form, "okBtn_Click", EventArgs.Empty);
                Assert.AreEqual(2.5f, ((TagMetaData)tags[0]).Scale);
            }
        }

        [Test]
        public void J5_OpcVariableAssignedToAnEditableBlockIsSavedOnOk()
        {
            var block = new DriverModel { Reference = 40, Editable = true };
            var opc = new SelectVariablesModel { Elements = new ArrayList { new MatcherTag("Ia", "Current A", "System.Single", null) } };
            using (var form = new OPCVarInternalModbusRelationForm())
            {
                form.Initialize(new ArrayList { block }, opc);
                form.Show();
                var map = Get<TreeView>(form, "tvModbusMap");
                var select = map.GetType().GetMethod("OnNodeMouseDoubleClick", Private);
                select.Invoke(map, new object[] { new TreeNodeMouseClickEventArgs(map.Nodes[0].Nodes[0], MouseButtons.Left, 2, 0, 0) });
                Get<ListBox>(form, "lbOPCVars").SelectedIndex = 0;
                WhenShown(f => f is EditTagMetadataDialog, dialog => dialog.AcceptButton.PerformClick());
                Call(form, "btnAssign_Click", EventArgs.Empty);
                Call(form, "btnOk_Click", EventArgs.Empty);

                Assert.AreEqual(DialogResult.OK, form.DialogResult);
                var saved = form.InternalModbusModel.Cast<DriverModel>().Single();
                Assert.AreEqual(40u, saved.Reference);
                Assert.AreEqual("Ia", saved.Cast<TagMetaData>().Single().Name);
            }
        }
    }
}

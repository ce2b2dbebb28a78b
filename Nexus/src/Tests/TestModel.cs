/*
 * Round-trips Model through the Nexus.model file next to the assembly. It deletes the file so that
 * Model.Load starts from defaults, then changes settings, a tap-ratio row, the OPC server id and
 * one matcher tag's remote variable, and appends an editable user block. It saves, loads again and
 * compares the two models. The finally block removes the file and restores SharedSettings' active
 * settings, which Load replaces, so that later tests see the state they started with.
 */
using System.IO;
using System.Linq;
using System.Net;
using NUnit.Framework;

namespace Nexus.Tests
{
    /// <summary>
    /// The model saved beside the assembly and loaded back keeps its settings, variable
    /// selection and user blocks.
    /// </summary>
    [TestFixture]
    public class TestModel
    {
        [Test]
        public void SavedModelLoadsBackWithSettingsSelectionAndUserBlocks()
        {
            string file = Path.Combine(Path.GetDirectoryName(typeof(Model).Assembly.Location), "Nexus.model");
            SettingsModel active = SharedSettings.Instance.ActiveSettingsModel;
            try
            {
                // Deleting first makes Load start from defaults whatever an earlier run saved, and
                // 502 is the default port asserted.
                File.Delete(file);
                Model model = Model.Load();
                Assert.AreEqual(502, model.Settings.PMPort);
                model.Settings.PMIPAddress = IPAddress.Parse("127.0.0.1");
                model.Settings.PMPort = 1502;
                model.Settings.UseOPC = true;
                // Row values are a byte key, two floats and a bool, and the row is found again by
                // key 3 with Ratio 40.
                model.Settings.TapRatios.Tables[0].Rows.Add((byte)3, 50000f, 40f, false);
                model.SelectVariables.ServerId = "Stub.OPC.1";
                MatcherTag heat = (MatcherTag)model.SelectVariables.MatcherTags.ToArray()
                    .Single(m => ((MatcherTag)m).LocalName == "HeatNumber");
                heat.RemoteVariable = "Furnace.HeatNumber";
                var block = new DriverModel { Reference = 40, Editable = true };
                block.AddTag(new TagMetaData("LadleTemp", "", "System.Single", null, 1f));
                // The list is read, extended and assigned back through the setter before Save.
                var blocks = model.InternalModbusModelList;
                blocks.Add(block);
                model.InternalModbusModelList = blocks;
                model.Save();

                Model loaded = Model.Load();

                // Load installs its settings as SharedSettings' active model.
                Assert.AreSame(loaded.Settings, SharedSettings.Instance.ActiveSettingsModel);
                Assert.AreEqual(1502, loaded.Settings.PMPort);
                Assert.IsTrue(loaded.Settings.UseOPC);
                Assert.AreEqual(model.Settings.FurnaceIdGUID, loaded.Settings.FurnaceIdGUID);
                Assert.AreEqual(40f, loaded.Settings.TapRatios.Tables[0].Rows.Find((byte)3)["Ratio"]);
                Assert.AreEqual("Stub.OPC.1", loaded.SelectVariables.ServerId);
                Assert.AreEqual(model.SelectVariables.MatcherTags.Count, loaded.SelectVariables.MatcherTags.Count);
                MatcherTag loadedHeat = (MatcherTag)loaded.SelectVariables.MatcherTags.ToArray()
                    .Single(m => ((MatcherTag)m).LocalName == "HeatNumber");
                Assert.AreEqual("Furnace.HeatNumber", loadedHeat.RemoteVariable);
                DriverModel last = (DriverModel)loaded.InternalModbusModelList[loaded.InternalModbusModelList.Count - 1];
                Assert.IsTrue(last.Editable);
                Assert.AreEqual(40, last.Reference);
                // The loaded InternalModbusModel has as many tags as the saved one, and LadleTemp
                // from the user block is among them.
                Assert.AreEqual(loaded.InternalModbusModel.Count, model.InternalModbusModel.Count);
                Assert.IsTrue(loaded.InternalModbusModel.Cast<TagMetaData>().Any(t => t.Name == "LadleTemp"));
            }
            finally
            {
                File.Delete(file);
                SharedSettings.Instance.ActiveSettingsModel = active;
            }
        }
    }
}

/*
 * Builds the variable models used by the drivers from XML maps kept beside the assembly. Each
 * Build method picks a map file and fetches it through a cache of parsed documents. The file is a
 * meter-specific map, NexusVariables.xml, DigitArc_NexusVariables.xml or VM1Map.xml, depending on
 * the method and on the DigitArc and PX1 settings. Elements become tag metadata through
 * Helper.GetTagMetaData, added either straight to an ArrayList or grouped under DriverModel
 * blocks. BuildPublisherModel fills a PublisherModel of variable blocks instead.
 */
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Reflection;
using System.Xml;

namespace Nexus
{
    public sealed class Builder
    {
        /// <summary>
        /// Directory of the executing assembly, resolved once in the static constructor; every map
        /// path is built from it.
        /// </summary>
        static readonly string AssemblyPath;

        static Builder()
        {
            Builder.AssemblyPath = Path.GetDirectoryName(Assembly.GetExecutingAssembly().Location);
        }

        /// <summary>
        /// Parsed documents keyed by path. A file is read only on its first request, so later edits
        /// to it are not seen while the process runs.
        /// </summary>
        static Dictionary<string, XmlDocument> Documents { get; set; } = new Dictionary<string, XmlDocument>();

        private static XmlDocument GetDocument(string filePath)
        {
            XmlDocument doc = null;
            // A missing file gives null rather than an exception, and nothing is cached for it, so
            // a file created later is picked up by a later call.
            if (File.Exists(filePath))
            {
                if (!Builder.Documents.ContainsKey(filePath))
                {
                    var document = new XmlDocument();
                    document.Load(string.Format(filePath));
                    Builder.Documents.Add(filePath, document);
                }
                doc = Builder.Documents[filePath];
            }
            return doc;
        }

        /// <summary>
        /// Adds tags for one block of the driver model, or for a whole named model when drvModel is
        /// null. With a driver model the tags go into drvModel, which is then appended to model;
        /// otherwise each tag is appended to model directly.
        /// </summary>
        private static void ReadVariables(string modelName, ref ArrayList model, DriverModel drvModel, string blockToRead, string meterModel)
        {
            bool useDriverModel = drvModel != null;
            if (model == null)
            {
                model = new ArrayList();
            }
            // Later checks override earlier ones: PX1 wins over DigitArc, which wins over the
            // meter-specific map.
            string fileFullName = Builder.AssemblyPath + "\\" + Helper.GetMeterMapFilename(meterModel);
            if (DigitArcValidator.Instance.IsDigitArc)
            {
                fileFullName = Builder.AssemblyPath + "\\DigitArc_NexusVariables.xml";
            }
            if (SharedSettings.Instance.ActiveSettingsModel.SystemIsPX1)
            {
                fileFullName = Builder.AssemblyPath + "\\VM1Map.xml";
            }
            var doc = Builder.GetDocument(fileFullName);
            if (doc != null)
            {
                XmlNodeList internalModelNodes;
                if (useDriverModel)
                {
                    internalModelNodes = doc.SelectNodes("//DriverModel/Block");
                    if (internalModelNodes != null)
                    {
                        XmlNodeList blockNodes = internalModelNodes;
                        foreach (XmlNode node in internalModelNodes)
                        {
                            // The block is matched on the text of its Number attribute. So
                            // Number="0042" does not match the "42" that BuildNexus passes after
                            // parsing the number.
                            if (node.Attributes != null && node.Attributes["Number"].InnerText == blockToRead)
                            {
                                // If no block matches, internalModelNodes becomes an empty list
                                // below, and no tags are added.
                                internalModelNodes = node.ChildNodes;
                                break;
                            }
                        }
                        if (internalModelNodes == blockNodes)
                        {
                            internalModelNodes = doc.CreateElement("Block").ChildNodes;
                        }
                    }
                }
                else
                {
                    // If the document has no element named modelName, the list indexer returns
                    // null and this line throws NullReferenceException.
                    internalModelNodes = doc.GetElementsByTagName(modelName)[0].ChildNodes;
                }

                Builder.ProcessModelNodes(ref model, ref drvModel, useDriverModel, internalModelNodes);

                if (useDriverModel)
                {
                    // The driver model is added even when no tags were found, so an unmatched
                    // block still appears in the result, empty.
                    model.Add(drvModel);
                }
            }
        }

        /// <summary>
        /// Every child node, comments and text included, is passed to Helper.GetTagMetaData.
        /// drvModel is used only when useDriverModel is true.
        /// </summary>
        private static void ProcessModelNodes(ref ArrayList model, ref DriverModel drvModel, bool useDriverModel, XmlNodeList internalModelNodes)
        {
            foreach (object o in internalModelNodes)
            {
                var tagMetaData = Helper.GetTagMetaData((XmlNode)o);
                if (useDriverModel)
                {
                    drvModel.AddTag(tagMetaData);
                }
                else
                {
                    model.Add(tagMetaData);
                }
            }
        }

        /// <summary>
        /// Reads a named model from the general variables file; unlike the overload above it never
        /// uses the meter-specific map.
        /// </summary>
        private static void ReadVariables(string modelName, ref ArrayList model)
        {
            if (model == null)
            {
                model = new ArrayList();
            }
            string fileFullName = Builder.AssemblyPath + "\\NexusVariables.xml";
            if (DigitArcValidator.Instance.IsDigitArc)
            {
                fileFullName = Builder.AssemblyPath + "\\DigitArc_NexusVariables.xml";
            }
            if (SharedSettings.Instance.ActiveSettingsModel.SystemIsPX1)
            {
                fileFullName = Builder.AssemblyPath + "\\VM1Map.xml";
            }
            var doc = Builder.GetDocument(fileFullName);
            if (doc != null)
            {
                foreach (XmlNode item in doc.GetElementsByTagName(modelName)[0].ChildNodes)
                {
                    model.Add(Helper.GetTagMetaData(item));
                }
            }
        }

        /// <summary>
        /// Optional additions from CustomVariables.xml, one directory above the assembly. A missing
        /// file or a missing model element leaves model unchanged.
        /// </summary>
        private static void ReadCustomVariables(string modelName, ref ArrayList model)
        {
            if (model == null)
            {
                model = new ArrayList();
            }
            string fileFullName = Path.Combine(Builder.AssemblyPath + "\\..\\CustomVariables.xml");
            var doc = Builder.GetDocument(fileFullName);
            if (doc != null && doc.GetElementsByTagName(modelName).Count > 0)
            {
                foreach (XmlNode node in doc.GetElementsByTagName(modelName)[0].ChildNodes)
                {
                    model.Add(Helper.GetTagMetaData(node));
                }
            }
        }


        public static ArrayList BuildInternalModel()
        {
            var model = new ArrayList();
            // Standard variables are read first and custom ones are appended, so custom entries
            // always follow them in the list.
            Builder.ReadVariables("InternalModel", ref model);
            Builder.ReadCustomVariables("InternalModel", ref model);
            return model;
        }
        /// <summary>
        /// Copies the tags loaded by CustomizedVarsModel into an ArrayList in enumeration order.
        /// </summary>
        public static ArrayList BuildCustomizedVarsModel()
        {
            var model = new ArrayList();
            var matcherModel = new CustomizedVarsModel();
            matcherModel.LoadTags();
            foreach (MatcherTag item in matcherModel)
            {
                model.Add(item);
            }
            return model;
        }

        /// <summary>
        /// Copies the calculations loaded by CustomizedCalculationsModel into an ArrayList in
        /// enumeration order.
        /// </summary>
        public static ArrayList BuildCustomizedCalculationsModel()
        {
            var model = new ArrayList();
            var calculationModel = new CustomizedCalculationsModel();
            calculationModel.LoadTags();
            foreach (TagCalculation item in calculationModel)
            {
                model.Add(item);
            }
            return model;
        }


        /// <summary>
        /// Creates one DriverModel per Block element of the map, in document order, and fills each
        /// with its tags. The block list ignores the DigitArc setting, but ReadVariables honours
        /// it. On DigitArc systems the tags are therefore looked up in DigitArc_NexusVariables.xml
        /// under block numbers taken from the meter map.
        /// </summary>
        public static ArrayList BuildNexus(bool enableNexusInputs, bool enableHarmonicsBlock, bool enableFlicker, string meterModel)
        {
            string fileFullName = Builder.AssemblyPath + "\\" + Helper.GetMeterMapFilename(meterModel);
            if (SharedSettings.Instance.ActiveSettingsModel.SystemIsPX1)
            {
                fileFullName = Builder.AssemblyPath + "\\VM1Map.xml";
            }

            var model = new ArrayList();
            var blocks = Builder.GetDocument(fileFullName)?.SelectNodes("//DriverModel/Block");
            if (blocks != null)
            {
                foreach (XmlNode block in blocks)
                {
                    if (block.Attributes == null)
                    {
                        continue;
                    }

                    uint blockNumber = System.Convert.ToUInt32(block.Attributes["Number"].InnerText);
                    // ScanRate stays 1 when the attribute is absent.
                    uint scanRate = 1;
                    if (block.Attributes["ScanRate"] != null)
                    {
                        scanRate = System.Convert.ToUInt32(block.Attributes["ScanRate"].InnerText);
                    }

                    if (blockNumber == 2772 && !enableNexusInputs)
                    {
                        //Do not include Nexus Inputs
                        continue;
                    }

                    // For example, with enableFlicker false, block 6130 is skipped for meterModel
                    // "1500" but kept for "1450".
                    if (blockNumber == 6130 && !enableFlicker && meterModel != "1450")
                    {
                        //Do not include flicker block unless it is explicitly required or 1450 nexus
                        continue;
                    }

                    var driverModel = new DriverModel
                    {
                        Reference = blockNumber,
                        ScanRate = scanRate,
                    };
                    // ReadVariables appends driverModel to model itself, so nothing is added here.
                    Builder.ReadVariables("DriverModel", ref model, driverModel, blockNumber.ToString(), meterModel);
                }
            }

            return model;
        }

        /// <summary>
        /// Reads only the first InternalModbusModel element. Each child element becomes a
        /// DriverModel whose Reference is its Number attribute, taken as a start register. The PX1
        /// setting switches the file; DigitArc does not.
        /// </summary>
        public static ArrayList BuildInternalModbusModel()
        {
            string fileFullName = Builder.AssemblyPath + "\\NexusVariables.xml";
            if (SharedSettings.Instance.ActiveSettingsModel.SystemIsPX1)
            {
                fileFullName = Builder.AssemblyPath + "\\VM1Map.xml";
            }

            var intModbusModelNodes = Builder.GetDocument(fileFullName)?.SelectNodes("//InternalModbusModel");
            ArrayList model = new ArrayList();
            if (intModbusModelNodes != null && intModbusModelNodes.Count > 0)
            {
                foreach (XmlNode block in intModbusModelNodes[0].ChildNodes)
                {
                    // Comment and text nodes have no attributes and are skipped.
                    if (block.Attributes == null)
                    {
                        continue;
                    }

                    // Numbers above 65535 throw OverflowException.
                    ushort startRegister = System.Convert.ToUInt16(block.Attributes["Number"].InnerText);
                    DriverModel drvModel = new DriverModel
                    {
                        Reference = startRegister
                    };

                    Builder.ProcessModelNodes(ref model, ref drvModel, true, block.ChildNodes);
                    model.Add(drvModel);
                }
            }

            return model;
        }
        /// <summary>
        /// Always reads NexusVariables.xml, whatever the PX1 and DigitArc settings. The root
        /// element must be Model for the path to match; otherwise an empty PublisherModel is
        /// returned.
        /// </summary>
        public static Models.PublisherModel BuildPublisherModel()
        {
            var publisherModel = new Models.PublisherModel();
            XmlNodeList blocks = Builder.GetDocument(Path.Combine(Builder.AssemblyPath, "NexusVariables.xml"))?.SelectSingleNode("Model/InternalPublisher")?.SelectNodes("PublisherBlock");
            if (blocks != null)
            {
                foreach (XmlNode block in blocks)
                {
                    if (block.Attributes != null)
                    {
                        var varBlock = new Models.PublishVariablesBlock
                        {
                            BlockName = block.Attributes["BlockName"].Value,
                            StartingRegister = System.Convert.ToUInt16(block.Attributes["StartingRegister"].Value),
                        };
                        foreach (XmlNode variableComment in block.ChildNodes)
                        {
                            // Comment children are skipped, and every other element must carry
                            // Origin and DataType.
                            if (variableComment.NodeType != XmlNodeType.Comment && variableComment.Attributes != null)
                            {
                                var variable = new Models.PublishVariable
                                {
                                    Origin = variableComment.Attributes["Origin"].Value,
                                    DataType = variableComment.Attributes["DataType"].Value
                                };
                                var varScale = variableComment.Attributes.GetNamedItem("Scale");
                                // A Scale that does not parse as a float in the current culture
                                // leaves the variable's default scale.
                                if (varScale != null && float.TryParse(varScale.Value, out var scale))
                                {
                                    variable.Scale = scale;
                                }
                                var varSwap = variableComment.Attributes.GetNamedItem("Swap");
                                if (varSwap != null)
                                {
                                    // A Swap value that does not parse yields false.
                                    bool.TryParse(varSwap.Value, out bool swap);
                                    variable.Swap = swap;
                                }
                                varBlock.AddVariable(variable);
                            }
                        }
                        publisherModel.AddVariablesBlock(varBlock);
                    }
                }
            }
            return publisherModel;
        }
    }
}

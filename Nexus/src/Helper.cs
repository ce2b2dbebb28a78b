/*
 * Provides static helpers shared across the program: meter model lookup backed by a JSON
 * configuration, a code-to-message table, parsing of tag metadata and of frame XML, a WinForms
 * numeric validator, and IComparer sorters for tags. The static constructor fills the message
 * table, loads MeterList from disk and derives HookupDeviceList from it, so every member that
 * reads those collections depends on that step having succeeded. GetMeterMapFilename relies on
 * GetMeterModel, which searches MeterList. GenerateFrameFromXML builds TagMetaData entries and a
 * FrameContainer from one XML string, while GetTagMetaData builds a single TagMetaData from one
 * element's attributes.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.ComponentModel;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Runtime.InteropServices;
using System.Runtime.Remoting;
using System.Runtime.Remoting.Channels;
using System.Runtime.Remoting.Channels.Tcp;
using System.Runtime.Remoting.Messaging;
using System.ServiceProcess;
using System.Text;
using System.Web.Services;
using System.Web.Services.Protocols;
using System.Windows.Forms;
using System.Xml;
using Nexus.Models;
using Newtonsoft.Json;
using Settings = Nexus.SharedSettings;

namespace Nexus
{
    /// <summary>
    /// Static, so all state lives in static fields shared across the process and set up once by the
    /// static constructor.
    /// </summary>
    public static class Helper
    {
        /// <summary>
        /// Maps boxed int codes to message strings; filled once by Init and read by Item. Hashtable
        /// compares keys by value, so Item(-2) finds the entry added as -2.
        /// </summary>
        private static Hashtable _hashTable;

        // dictionary for device specific hookup options
        public static Dictionary<string, Dictionary<short, string>> HookupDeviceList { get; set; } =
            new Dictionary<string, Dictionary<short, string>>();
        /// <summary>
        /// A code-to-label map shared by reference with every model of its provider, so a change
        /// here shows for all those models in HookupDeviceList.
        /// </summary>
        public static Dictionary<short, string> HookupListAccuEnergy = new Dictionary<short, string>
        {
            {0, "3LN"}, {1, "1LN"}, {2, "2LL"}, {3, "3LL"}, {4, "1LL"}
        };

        /// <summary>
        /// Same shape as the map above, with keys 0 to 4 each picking a label, used for models of
        /// the other recognized provider Id.
        /// </summary>
        public static Dictionary<short, string> HookupListElectroInd = new Dictionary<short, string>
        {
            {0, "4-Wire Wye"}, {1, "3-Wire Delta 3 CT"}, {2, "3-Wire Delta 2 CT"}, {3, "4-Wire Wye 2.5 Element"}, {4, "4-Wire Delta Ground"}
        };

        /// <summary>
        /// Getter-only, so it can be assigned only in the static constructor. It is null if the
        /// JSON text deserializes to null, and GetMeterModel reads it without a null check.
        /// </summary>
        public static List<MeterProviderModel> MeterList { get; }

        /// <summary>
        /// Runs once before the first use of any Helper member. Any exception here, such as a
        /// missing configuration file or invalid JSON, surfaces as TypeInitializationException and
        /// leaves Helper unusable for the rest of the process.
        /// </summary>
        static Helper()
        {
            // The message table is built first so Item works once initialization finishes.
            // MeterList is then read from MeterConfig\MeterConfiguration.json, a path relative to
            // the current working directory.
            Init();

            // Load meter model definitions
            MeterList = JsonConvert.DeserializeObject<List<MeterProviderModel>>(File.ReadAllText("MeterConfig\\MeterConfiguration.json"));

            // A null deserialization result skips the hookup setup and leaves HookupDeviceList
            // empty.
            if (MeterList != null)
            {
                foreach (var provider in MeterList)
                {
                    foreach (var model in provider.Models)
                    {
                        // Each model Id is keyed to its provider's hookup map. Providers with any
                        // other Id add nothing, so lookups for their models miss. Dictionary.Add
                        // throws on a duplicate model Id, which would abort initialization.
                        switch (provider.Provider.Id)
                        {
                            case "ElectroInd":
                                HookupDeviceList.Add(model.Id, HookupListElectroInd);
                                break;

                            case "AccuEnergy":
                                HookupDeviceList.Add(model.Id, HookupListAccuEnergy);
                                break;
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Returns the map file name of the model that supports the given name. It returns null
        /// when no model matches, and also when the matched model's MapFilename is itself null.
        /// </summary>
        public static string GetMeterMapFilename(string meterModel)
        {
            string r = null;
            var modelDetails = GetMeterModel(meterModel);

            if (modelDetails != null)
            {
                r = modelDetails.MapFilename;
            }

            return r;
        }

        /// <summary>
        /// Works in two passes. The first finds the first provider holding any model whose
        /// SupportedModels contains the name, and the second picks that provider's first such
        /// model. If two providers list the same name, the earlier one in MeterList wins. With no
        /// match, provider?. short-circuits and the result is null.
        /// </summary>
        public static MeterModel GetMeterModel(string meterModel)
        {
            var provider = MeterList.FirstOrDefault(x => x.Models.Exists(y => y.SupportedModels.Contains(meterModel)));

            return provider?.Models.FirstOrDefault(x => x.SupportedModels.Contains(meterModel));
        }

        /// <summary>
        /// Forwards to Diagnostic only when the active settings have DebugMode on; otherwise the
        /// call does nothing. The text is the context, one space, then the message: "Poller" and
        /// "started" give "Poller started".
        /// </summary>
        public static void SendDebugMessage(string messageContext, string message, MsgType msgType = MsgType.Informative)
        {
            if (SharedSettings.Instance.ActiveSettingsModel.DebugMode)
            {
                Diagnostic.Send(new DiagnosticMsg(msgType, messageContext + " " + message));
            }
        }

        /// <summary>
        /// The null check makes repeat calls keep the first table instead of rebuilding it.
        /// </summary>
        private static void Init()
        {
            //	Define constants errors
            if (_hashTable == null)
            {
                // Keys are negative and positive int codes. Some messages repeat under different
                // codes, so the same text can come back for more than one code.
                _hashTable = new Hashtable
                {
                    {-999, "Invalid service"},
                    {-121, "Cannot free DOS Memory"},
                    {-120, "Cannot allocate DOS Memory"},
                    {-112, "Cannot close the HASP Device Driver"},
                    {-111, "Cannot read the HASP Device Driver"},
                    {-110, "Cannot open the HASP Device Driver"},
                    {-103, "HASP Device Driver error"},
                    {-102, "Cannot close the HASP Device Driver"},
                    {-101, "Cannot read the HASP Device Driver"},
                    {-100, "Cannot open HASP Device Driver"},
                    {-29, "A HASP was found but it is not a HASP4 Time"},
                    {-28, "A HASP with specified passwords was not found"},
                    {-27, "Time Out - Unsuccessful Write operation"},
                    {-26, "Invalid address - Address is not in 0 - 15"},
                    {-25, "Invalid hours"},
                    {-24, "Invalid minutes"},
                    {-23, "Invalid seconds"},
                    {-22, "Invalid year"},
                    {-21, "Invalid month"},
                    {-20, "Invalid day"},
                    {-13, "Driver version mismatch"},
                    {-12, "Invalid parameter"},
                    {-11, "Terminal Server with SP3 was found"},
                    {-10, "Terminal Server was found"},
                    {-9, "Buffer pointer is invalid"},
                    {-8, "Not a HASP4 plug"},
                    {-7, "Encode/Decode data is too short"},
                    {-6, "Parallel port busy"},
                    {-5, "Unsuccessful Write operation"},
                    {-4, "A HASP was found but it does not have a memory"},
                    {-3, "A HASP with specified passwords was not found"},
                    {-2, "Address out of range"},
                    {-1, "Time Out - Unsuccessful Write operation"},
                    {1, "IPX, NetBIOS or TCP/IP have not been installed properly"},
                    {2, "IPX, TCP/IP: Communication error - Unable to get socket number"},
                    {3, "IPX, TCP/IP: Communication error"},
                    {4, "No NetHASP License Manager was found"},
                    {5, "Cannot open NetHASP License Manager address file"},
                    {6, "Cannot close NetHASP License Manager address file"},
                    {7, "IPX, NetBIOS: Communication error - failed to send packet"},
                    {8, "No answer from NetHASP License Manager"},
                    {10, "Service requested without LOGIN"},
                    {11, "NetBIOS: Communication error - adapter error"},
                    {15, "No active NetHASP Licence Manager was found"},
                    {18, "Cannot perform LOGIN - SetServerByName failed"},
                    {19, "NetHASP configuration file syntax error"},
                    {20, "Error handling NetHASP configuration file"},
                    {21, "Memory allocation error"},
                    {22, "Memory release error"},
                    {23, "Invalid NetHASP memory address"},
                    {24, "Invalid NetHASP service"},
                    {25, "TCP/IP: failed to load WINSOCK.DLL"},
                    {26, "TCP/IP: failed to unload WINSOCK.DLL"},
                    {28, "TCP/IP: WINSOCK.DLL startup error"},
                    {30, "TCP/IP: Failed to close socket. Please contact HASP Tech Support"},
                    {33, "SetProtocol service requested without performing LOGOUT"},
                    {34, "Terminal Server with SP3 was found"},
                    {40, "NetHASP services are not supported"},
                    {129, "NetHASP key is not connected to the NetHASP Licence Manager"},
                    {130, "Program Number is not in the Program List of the NetHASP memory"},
                    {131, "Error reading NetHASP memory"},
                    {132, "Error writing NetHASP memory"},
                    {133, "Number of stations exceeded"},
                    {134, "Number of activations exceeded"},
                    {135, "LOGOUT called without LOGIN"},
                    {136, "NetHASP Licence Manager is busy"},
                    {137, "No space in NetHASP Log Table"},
                    {138, "NetHASP Internal error"},
                    {139, "NetHASP Licence Manager crashed and reactivated"},
                    {140, "NetHASP Licence Manager does not support the station's network"},
                    {141, "Invalid Service"},
                    {142, "Invalid NetHASP Licence Manager name in configuration file"},
                    {150, "Invalid NetHASP Licence Manager name in 'SetServerByName'"},
                    {151, "NetHASP Licence Manager with assigned name already exists"},
                    {152, "Encryption has failed"},
                    {153, "Decryption has failed"},
                    {155, "NetHASP License Manager is prior to v6.1"}
                };
            }
        }

        /// <summary>
        /// Looks up the message for an error code. An unknown code gives null rather than an
        /// exception, because Hashtable returns null for a missing key and casting null to string
        /// succeeds.
        /// </summary>
        public static string Item(int error)
        {
            return (string) _hashTable[error];
        }

        /// <summary>
        /// Reads the attributes of one tag element into a TagMetaData. Missing attributes keep the
        /// defaults declared below: empty strings, null scale, null categories, null read count and
        /// Transformation.None. Unknown attribute names are ignored, and a repeated name keeps its
        /// last value. A null node, or one whose Attributes is null because it is not an element,
        /// throws.
        /// </summary>
        public static TagMetaData GetTagMetaData(XmlNode nodeVariable)
        {
            // variable parameters
            string tagName = "";
            string description = "";
            string typeIn = "";
            string typeOut = "";
            float? scale = null;
            Transformation transformation = Transformation.None;
            List<string> categories = null;
            byte? bcdReadCount = null;

            if (nodeVariable?.Attributes != null)
            {
                // these attributes should always exist
                for (var i = 0; i < nodeVariable.Attributes.Count; i++)
                {
                    // The switch on the attribute name is case-sensitive, so an attribute called
                    // "name" is ignored.
                    switch (nodeVariable.Attributes[i].Name)
                    {
                        case "Name":
                            tagName = nodeVariable.Attributes[i].InnerText;
                            break;

                        case "Description":
                            description = nodeVariable.Attributes[i].InnerText;
                            break;

                        case "TypeIn":
                            typeIn = nodeVariable.Attributes[i].InnerText;
                            break;

                        case "TypeOut":
                            typeOut = nodeVariable.Attributes[i].InnerText;
                            break;

                        case "Scale":

                            // Only the first 'f' is removed, so "0.5f" becomes "0.5". Parsing uses
                            // the invariant culture, so the decimal separator must be '.' whatever
                            // the machine locale. Text that still fails to parse throws
                            // FormatException to the caller.
                            string temp = nodeVariable.Attributes[i].InnerText;

                            // note the plan is to remove the 'f' from the scale factors to support generics
                            if (temp.IndexOf('f') != -1)
                            {
                                temp = temp.Remove(temp.IndexOf('f'), 1);
                            }

                            scale = (float) Convert.ToDouble(temp, CultureInfo.InvariantCulture);

                            break;

                        case "DataTransformation":
                            transformation = EnumHelpers<Transformation>.Convert(nodeVariable.Attributes[i].InnerText);
                            break;

                        case "ReadCount":
                            // Convert.ToByte uses the current culture and accepts 0 to 255. "300"
                            // throws OverflowException and non-numeric text throws
                            // FormatException, and both reach the caller.
                            bcdReadCount = Convert.ToByte(nodeVariable.Attributes[i].InnerText);
                            break;

                        case "Categories":
                            // An empty Categories attribute leaves categories null rather than an
                            // empty list. Split keeps surrounding spaces and empty entries, so "A,
                            // B," gives "A", " B" and "".
                            if (!string.IsNullOrEmpty(nodeVariable.Attributes[i].InnerText))
                            {
                                categories = new List<string>(nodeVariable.Attributes[i].InnerText.Split(new[] {','}));
                            }
                            break;
                    }
                }

                return new TagMetaData(tagName, description, typeIn, typeOut, scale, transformation, categories, bcdReadCount);
            }

            // For a null node, nodeVariable?.InnerText is null, so the message is just "Invalid
            // node: ".
            throw new Exception("Invalid node: " + nodeVariable?.InnerText);
        }

        /// <summary>
        /// Shaped as a Validating handler, where setting e.Cancel to true keeps focus on the
        /// control. The text is trimmed, then parsed with NumberStyles.Any in the current culture,
        /// so under en-US "1,234.5", "1e3", "$5" and "(5)" all pass. A passing value clears the
        /// provider's error for the control.
        /// </summary>
        public static void ValidateFloat(object sender, CancelEventArgs e, ErrorProvider errorProvider, bool allowBlanks = false)
        {
            Control control = sender as Control;

            if ((control != null) && (errorProvider != null))
            {
                //	Convert the text to a double type
                try
                {
                    // get string from control
                    string value = control.Text;

                    // remove trailing spaces first
                    value = value.Trim();

                    // When blanks are allowed, whitespace-only text is replaced by "" in the
                    // control and accepted. With allowBlanks false, blank text fails TryParse and
                    // is rejected.
                    if ((allowBlanks) && (string.IsNullOrEmpty(value)))
                    {
                        control.Text = "";
                    }
                    else
                    {
                        // The discard drops the parsed number because only validity matters here;
                        // the control's text is left unchanged.
                        if (!float.TryParse(value, NumberStyles.Any, CultureInfo.CurrentCulture, out _))
                        {
                            errorProvider.SetError(control, "Please type a valid number");
                            e.Cancel = true;
                            return;
                        }
                    }
                }
                catch (FormatException fe)
                {
                    errorProvider.SetError(control, "Please type a valid number");
                    e.Cancel = true;
                    return;
                }
                catch (OverflowException oe)
                {
                    errorProvider.SetError(control, "Number too large");
                    e.Cancel = true;
                    return;
                }

                //	Clear the error, if any
                errorProvider.SetError(control, "");
                // Reached on success or on an accepted blank. Setting the error to "" removes any
                // earlier error icon.
                e.Cancel = false;
            }
            else
            {
                // With no control or no error provider there is nothing to flag, so the event is
                // cancelled and focus stays put.
                e.Cancel = true;
            }
        }

        /// <summary>
        /// Returns true when factor lies outside a band of ±0.0001 around referenceValue, meaning
        /// the two differ, and false when they are close enough to count as equal. Example:
        /// referenceValue 1 gives floor 0.9999 and ceiling 1.0001, so factor 1.00005f returns false
        /// and 1.5f returns true.
        /// </summary>
        public static bool Compare(float factor, int referenceValue)
        {
            //	We have to do some crazy math to comrade these float values
            double floor = (float) referenceValue - 1.0e-4;
            double ceiling = (float) referenceValue + 1.0e-4;

            return (factor < floor) || (factor > ceiling);
        }

        /// <summary>
        /// Builds a FrameContainer by walking the XML node by node with two parallel stacks: open
        /// element names and the type each element's text converts to. Sample, HeatSummary,
        /// HeatEvent or HeatStage creates the container with that FrameType. Other elements except
        /// Frame are tags, recorded as TagMetaData and valued from their text. Any exception inside
        /// the try returns null. Example: "&lt;Sample&gt;&lt;Power
        /// Type=\"Double\"&gt;12.5&lt;/Power&gt;" stores the double 12.5 under "Power".
        /// </summary>
        public static FrameContainer GenerateFrameFromXML(string xml)
        {
            // Everything up to and including the first '>' is dropped, so the outer opening tag
            // never reaches the reader. With no '>', IndexOf gives -1 and Substring(0) keeps the
            // whole string. A null xml throws before the try, so it reaches the caller instead of
            // producing null.
            const char openTicket = '>';

            // Stays null until a root element is read, and is reset to null on any parse error.
            // Callers get null back in both cases.
            FrameContainer frameParent = null;

            // find the end of the root
            // find first occurance of ">"
            int processingTarget = xml.IndexOf(openTicket);

            // remove <Root>
            xml = xml.Substring(processingTarget + 1);

            // Both readers are disposed when the method leaves, including after the catch has
            // reset the frame.
            using (StringReader tempStringReader = new StringReader(xml))
            using (XmlTextReader tempXmlTextReader = new XmlTextReader(tempStringReader))
                try
                {
                    // do not resolve external entities
                    tempXmlTextReader.XmlResolver = null;

                    // for dynamic processing with an unknown number of tags.
                    ArrayList tempArrayList = new ArrayList();

                    // temp frame elements
                    Stack tempFrameElements = new Stack();
                    // Parallel to tempFrameElements. Each container element pushes "Untyped", and
                    // each tag element pushes one entry: its Type, or Single.
                    Stack tempXmlTypes = new Stack();

                    // look at each node
                    while (tempXmlTextReader.Read())
                    {
                        // Only element starts, element ends and text are handled. Comments,
                        // whitespace, CDATA and other node kinds are skipped.
                        switch (tempXmlTextReader.NodeType)
                        {
                            // Each element name goes onto the name stack, and each branch pushes
                            // exactly one type entry, which keeps both stacks at equal depth for
                            // EndElement. Each of the four root names replaces frameParent, so if
                            // more than one appears the last one read wins and earlier values are
                            // lost.
                            case XmlNodeType.Element:
                                // get name of node 
                                string tempNodeName = tempXmlTextReader.Name;

                                // add node to structure
                                tempFrameElements.Push(tempNodeName);

                                // look for frame begining
                                if (tempNodeName == "Frame")
                                {
                                    // create next sub array
                                    tempArrayList = new ArrayList();

                                    // Frame swaps in a new list instead of clearing the old one.
                                    // Unlike the four root names, it does not create a container.
                                    tempXmlTypes.Push("Untyped");
                                }
                                else if (tempNodeName == "Sample")
                                {
                                    // create root node
                                    frameParent = new FrameContainer(new Frame(), FrameType.Sample);

                                    // variables have no type
                                    tempXmlTypes.Push("Untyped");
                                }
                                else if (tempNodeName == "HeatSummary")
                                {
                                    // create root node
                                    frameParent = new FrameContainer(new Frame(), FrameType.HeatSummary);

                                    // variables have no type
                                    tempXmlTypes.Push("Untyped");
                                }
                                else if (tempNodeName == "HeatEvent")
                                {
                                    // create root node
                                    frameParent = new FrameContainer(new Frame(), FrameType.HeatEvent);

                                    // variables have no type
                                    tempXmlTypes.Push("Untyped");
                                }
                                else if (tempNodeName == "HeatStage")
                                {
                                    // create root node
                                    frameParent = new FrameContainer(new Frame(), FrameType.HeatStage);

                                    // variables have no type
                                    tempXmlTypes.Push("Untyped");
                                }
                                else
                                {
                                    // get type and name as these children are tags
                                    string tempType = "System.Single";

                                    // This re-reads the same name while the reader is still on the
                                    // element, before MoveToNextAttribute moves it onto the
                                    // attributes.
                                    tempNodeName = tempXmlTextReader.Name;

                                    // iterate through attributes (works in place)
                                    while (tempXmlTextReader.MoveToNextAttribute())
                                    {
                                        // A Type attribute's value gets a "System." prefix, so
                                        // Type="Int32" becomes "System.Int32". Without one, the
                                        // default "System.Single" stays.
                                        if (tempXmlTextReader.Name == "Type")
                                        {
                                            tempType = "System." + tempXmlTextReader.Value;
                                        }
                                    }

                                    // One entry for every tag, so a tag without a Type attribute
                                    // reads its text as Single and its end tag pops its own entry.
                                    tempXmlTypes.Push(tempType);

                                    // hack for time logged...
                                    if (tempNodeName == "TimeLogged")
                                    {
                                        // The DateTime type is applied only to the TagMetaData,
                                        // after the stack entry was already pushed. The Text case
                                        // recognizes TimeLogged by name, not by the stack entry.
                                        tempType = "System.DateTime";
                                    }

                                    // add child to the frame container as for now all elements are tags
                                    tempArrayList.Add(new TagMetaData(tempNodeName, "", tempType, default, 1.0f, Transformation.None, null, null));
                                }

                                break;

                            // The test below is true whenever the type stack has any entry. With
                            // the stacks at equal depth, every end tag therefore pops one name and
                            // one type.
                            case XmlNodeType.EndElement:
                                // we may be at the end of the frame so process that
                                string tempLastName;

                                // if the tempXmlTypes stack has not been expanded, since it doesn't contain type, we're at the end of element
                                if (((tempFrameElements.Count - 1) < tempXmlTypes.Count) || (tempXmlTypes.Count != 0))
                                {
                                    // add variables to the list and clear temp list
                                    tempLastName = tempFrameElements.Pop().ToString();

                                    // reduce stack by one as it is known we are at an element stack not the type stack
                                    tempXmlTypes.Pop();

                                    // A non-empty tag list at an element's end is added to the
                                    // frame. The closing element's name is then set to null in the
                                    // frame, and the list is cleared for the next group.
                                    if (tempArrayList.Count > 0)
                                    {
                                        frameParent.Frame.Add(tempArrayList);

                                        // emnpty node in frame
                                        frameParent.Frame[tempLastName] = null;
                                        tempArrayList.Clear();
                                    }
                                }

                                break;

                            // a chance for the value inside the node to be encountered
                            case XmlNodeType.Text:
                                // call point to add variables to the list and clear temp list
                                if (frameParent != null)
                                {
                                    // Text first flushes the pending tag list into the frame, but
                                    // only once a container exists.
                                    frameParent.Frame.Add(tempArrayList);
                                    tempArrayList.Clear();
                                }

                                // temp variables to hold insert value
                                string tempVariableName = tempFrameElements.Peek().ToString();
                                // The innermost open element names the value, and its matching
                                // type entry says how to convert the text. For text directly
                                // inside a root or Frame element, that entry is "Untyped".
                                string tempXmlType = tempXmlTypes.Peek().ToString();

                                // add value to elements... need to watch out for overflow exceptions.
                                try
                                {
                                    // check for time logged instead of actual value;
                                    if (tempVariableName == "TimeLogged")
                                    {
                                        // TimeLogged text is converted with the current culture
                                        // and kept both as the frame's DateTime and under the
                                        // "TimeLogged" key. A bad date throws FormatException,
                                        // which is rethrown below and ends the parse with a null
                                        // result.
                                        frameParent.Frame.DateTime = Convert.ToDateTime(tempXmlTextReader.Value);
                                        frameParent.Frame["TimeLogged"] = frameParent.Frame.DateTime;
                                    }
                                    // iterate through all types looking for correct match
                                    else
                                    {
                                        // Any conversion failure is swallowed here, so bad text
                                        // leaves nothing stored for that tag and parsing
                                        // continues.
                                        try
                                        {
                                            // Type.GetType resolves core names such as
                                            // "System.Double". "Untyped" and unknown names give
                                            // null, and that text is skipped.
                                            Type systemType = Type.GetType(tempXmlType);

                                            if (systemType != null)
                                            {
                                                //	It is more appropriate to use 'Convert.ChangeType' here because it handles other cultures correctly
                                                frameParent.Frame[tempVariableName] = Convert.ChangeType(tempXmlTextReader.Value, systemType, CultureInfo.InvariantCulture);
                                            }
                                        }
                                        catch (Exception)
                                        {
                                        }
                                    }
                                }
                                catch (OverflowException)
                                {
                                    // An OverflowException that reaches this level stores null for
                                    // the tag instead of aborting the parse.
                                    frameParent.Frame[tempVariableName] = null;
                                }
                                catch (Exception)
                                {
                                    // Any other exception goes on to the outer catch, which
                                    // discards the whole frame and returns null.
                                    throw;
                                }

                                break;
                        }
                    }
                }
                catch (Exception)
                {
                    //	Reset frame to null due to error
                    frameParent = null;
                }

            // Return fully populated frame
            return frameParent;
        }

        /// <summary>
        /// Sorts MatcherTag items by LocalName in ordinal, case-sensitive order, so "B" sorts
        /// before "a". Anything that is not a MatcherTag, including null, compares equal to
        /// everything, leaving its position to the sort algorithm.
        /// </summary>
        internal class MatcherTagAscendingByNameComparer : IComparer
        {
            public int Compare(object x, object y)
            {
                int result = 0;
                var tagX = x as MatcherTag;

                if (tagX != null)
                {
                    var tagY = y as MatcherTag;

                    if (tagY != null)
                    {
                        result = string.CompareOrdinal(tagX.LocalName, tagY.LocalName);
                    }
                }

                return result;
            }
        }

        /// <summary>
        /// Same rules as the name comparer, but orders MatcherTag items by LocalDescription
        /// ascending.
        /// </summary>
        internal class MatcherTagAscendingComparer : IComparer
        {
            public int Compare(object x, object y)
            {
                int result = 0;
                var tagX = x as MatcherTag;

                if (tagX != null)
                {
                    var tagY = y as MatcherTag;

                    if (tagY != null)
                    {
                        result = string.CompareOrdinal(tagX.LocalDescription, tagY.LocalDescription);
                    }
                }

                return result;
            }
        }

        /// <summary>
        /// Mirror of the ascending description comparer: the operands are swapped in
        /// CompareOrdinal, so "b" comes before "a". Items that are not MatcherTag still compare
        /// equal.
        /// </summary>
        internal class MatcherTagDescendingComparer : IComparer
        {
            public int Compare(object x, object y)
            {
                int result = 0;
                var tagX = x as MatcherTag;

                if (tagX != null)
                {
                    var tagY = y as MatcherTag;

                    if (tagY != null)
                    {
                        result = string.CompareOrdinal(tagY.LocalDescription, tagX.LocalDescription);
                    }
                }

                return result;
            }
        }

        /// <summary>
        /// Orders TagMetaData by Description in ordinal ascending order. Ties and values that are
        /// not TagMetaData return 0.
        /// </summary>
        internal class TagMetaDataAscendingComparer : IComparer
        {
            public int Compare(object x, object y)
            {
                int result = 0;
                var tagX = x as TagMetaData;

                if (tagX != null)
                {
                    var tagY = y as TagMetaData;

                    if (tagY != null)
                    {
                        result = string.CompareOrdinal(tagX.Description, tagY.Description);
                    }
                }

                return result;
            }
        }

        /// <summary>
        /// Descending twin of the previous comparer; it reverses the operands rather than negating
        /// the result.
        /// </summary>
        internal class TagMetaDataDescendingComparer : IComparer
        {
            public int Compare(object x, object y)
            {
                int result = 0;
                var tagX = x as TagMetaData;

                if (tagX != null)
                {
                    var tagY = y as TagMetaData;

                    if (tagY != null)
                    {
                        result = string.CompareOrdinal(tagY.Description, tagX.Description);
                    }
                }

                return result;
            }
        }
    }
}

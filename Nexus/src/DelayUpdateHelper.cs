/*
 * Builds, once per process, the DataColumn definitions for variables marked as delayed in
 * CustomVariables.xml, which sits in the parent of the executing assembly's directory. The private
 * constructor parses the file when Instance is first read. The DataColumns getter repeats the
 * parse whenever the array is still null. A missing or unparseable file therefore yields null
 * rather than an empty array, and every later read of DataColumns tries the file again.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Reflection;
using System.Text;
using System.Xml;

namespace Nexus
{
    public class DelayUpdateHelper
    {
        /// singleton instance
        private static DelayUpdateHelper _instance;

        /// data columns
        private DataColumn[] _dataColumns;

        /// Gets the singleton instance.
        /// <value>The instance.</value>
        public static DelayUpdateHelper Instance => _instance ?? (_instance = new DelayUpdateHelper());

        /// Gets the data columns.
        /// <value>The data columns.</value>
        public DataColumn[] DataColumns
        {
            get
            {
                // Null means no parse has yet reached its final assignment, so each read in that
                // state repeats the whole file lookup and parse.
                if (_dataColumns == null)
                {
                    CreateDataColumns();
                }
                return _dataColumns;
            }
        }

        private readonly Dictionary<string, string> _frameMapping = new Dictionary<string, string>();

        /// Initializes a new instance of the <see cref="DelayUpdateHelper"/> class.
        private DelayUpdateHelper()
        {
            // Columns are built eagerly here; if this attempt leaves the array null, the
            // DataColumns getter retries later.
            CreateDataColumns();
        }

        /// Creates the data columns.
        private void CreateDataColumns()
        {
            var dcs = new List<DataColumn>();
            string configFile;
            var sb = new StringBuilder();
            // The path is the assembly's directory followed by \..\, which resolves to the same
            // file name in that directory's parent.
            sb.Append(System.IO.Path.GetDirectoryName(Assembly.GetExecutingAssembly().Location));
            sb.Append("\\..\\"); //Bin
            sb.Append("CustomVariables.xml");
            configFile = sb.ToString();
            // Without the file nothing is assigned and DataColumns returns null.
            if (System.IO.File.Exists(configFile))
            {
                try
                {
                    var xmlDocument = new XmlDocument();
                    xmlDocument.Load(configFile);
                    var modelNodes = xmlDocument.GetElementsByTagName("OPCModel");
                    // Only the children of the first OPCModel element are read. If the document
                    // has none, modelNodes[0] is null, and the resulting exception ends in the
                    // empty catch, leaving the columns null.
                    foreach (XmlNode node in modelNodes[0].ChildNodes)
                    {
                        if (node.Attributes == null) { continue; }
                        // Attributes are looked up by local name with an empty namespace. An
                        // absent attribute becomes an empty string, which fails the check below.
                        var name = node.Attributes["Name", string.Empty] != null
                            ? node.Attributes["Name"].InnerText
                            : string.Empty;
                        var varType = node.Attributes["VarType", string.Empty] != null
                            ? node.Attributes["VarType"].InnerText
                            : string.Empty;
                        var type = node.Attributes["TypeIn", string.Empty] != null
                            ? node.Attributes["TypeIn"].InnerText
                            : string.Empty;
                        // VarType is matched case-insensitively after trimming, so " Delayed"
                        // qualifies. TypeIn must equal one of the case labels below exactly.
                        if (!string.IsNullOrEmpty(name) && !string.IsNullOrEmpty(varType) && !string.IsNullOrEmpty(type) && varType.ToLower().Trim() == "delayed")
                        {
                            // Cuts at the first "_Delayed", e.g. "Power_Delayed" becomes "Power",
                            // so the column carries the base name.
                            if (name.EndsWith("_Delayed")) name = name.Substring(0, name.IndexOf("_Delayed"));
                            // A TypeIn value outside these five adds no column and raises no
                            // error.
                            switch (type)
                            {
                                case "System.Single":
                                    dcs.Add(new DataColumn(name, typeof(float)));
                                    break;
                                case "System.Int32":
                                    dcs.Add(new DataColumn(name, typeof(int)));
                                    break;
                                case "System.Byte":
                                    dcs.Add(new DataColumn(name, typeof(byte)));
                                    break;
                                case "System.String":
                                    dcs.Add(new DataColumn(name, typeof(string)));
                                    break;
                                case "System.DateTime":
                                    dcs.Add(new DataColumn(name, typeof(DateTime)));
                                    break;
                            }
                        }
                    }
                    // Assigned only after the whole loop succeeds, so a failure part-way discards
                    // the columns collected so far.
                    _dataColumns = dcs.ToArray();
                }
                catch (Exception)
                {
                }
            }
        }
    }
}

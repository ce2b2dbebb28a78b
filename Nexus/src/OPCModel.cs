using System;
using System.Collections;
using System.IO;
using System.Reflection;
using System.Xml;
using System.Text;

namespace Nexus
{
	/// <summary>
	/// OPCModel implements the IEnumerable interface and allows the user
	/// to iterate over a collection of OPCVariables
	/// </summary>
	public class OPCModel : IEnumerable
	{
        /// <summary>
        /// Static, so each new OPCModel reloads the XML and replaces the array for all instances;
        /// enumerators already created keep the array they were given.
        /// </summary>
        private static TagMetaData[] _tagArray;

		/// <summary>
		/// Creates and Initializes the OPC Model using the static method in the Helper Class
		/// </summary>
		public OPCModel()
		{
            _tagArray = GetTagMetaDataArray();
		}

        public IEnumerator GetEnumerator()
        {
            // Each call returns a new enumerator with its own position over the same array.
            return (IEnumerator) new OPCEnumerator(_tagArray);
        }

        #region Private Methods

        private static TagMetaData[] GetTagMetaDataArray()
        {
            // number of custom tags, if any
            int customTagLength = 0;

            // Load the xml file
            XmlDocument doc = new XmlDocument();
            String spath = Path.GetDirectoryName(Assembly.GetExecutingAssembly().Location) + "\\NexusVariables.xml";
            if (DigitArcValidator.Instance.IsDigitArc)
            {
                spath = Path.GetDirectoryName(Assembly.GetExecutingAssembly().Location) + "\\DigitArc_NexusVariables.xml";
            }
            // Checked after the DigitArc test, so when both apply VM1Map.xml is the file loaded.
            if (SharedSettings.Instance.ActiveSettingsModel.SystemIsPX1)
            {
                spath = Path.GetDirectoryName(Assembly.GetExecutingAssembly().Location) + "\\VM1Map.xml";
            }
            // Throws if the chosen file is missing or malformed; there is no fallback to another
            // map.
            doc.Load(String.Format(spath));

            //create a second xml path for custom tag
            XmlDocument custom = new XmlDocument();
            string dir = Path.GetDirectoryName(Assembly.GetExecutingAssembly().Location);
            StringBuilder customBuilder = new StringBuilder();
            customBuilder.Append(dir);
            // The custom file is looked for one directory above the assembly folder, not beside
            // it.
            customBuilder.Append("\\..\\");
            customBuilder.Append("CustomVariables.xml");
            string customPath = customBuilder.ToString();

            //determine XML custom path length if it exist
            if (File.Exists(customPath))
            {
                XmlDocument temp = new XmlDocument();
                temp.Load(string.Format(customPath));
                // Read only to size the array in one allocation. ChildNodes counts every child,
                // comments included, and each gets a slot; with no OPCModel element, [0] is null
                // and this throws.
                customTagLength = temp.GetElementsByTagName("OPCModel")[0].ChildNodes.Count;
            }

            // Read in all the tags from the XML file
            XmlNodeList tagMetaDataNodes = doc.GetElementsByTagName("OPCModel")[0].ChildNodes;

            // Base tags fill slots 0..n-1 and custom tags follow, e.g. 40 base and 5 custom give
            // 45 slots with custom tags at 40..44.
            TagMetaData[] tagMetaDataArray = new TagMetaData[tagMetaDataNodes.Count + customTagLength];
            int i = 0;
            foreach (XmlNode tagMetaDataNode in tagMetaDataNodes)
            {
                _tagArray = new TagMetaData[tagMetaDataNodes.Count + customTagLength];
                TagMetaData tagMetaData = Helper.GetTagMetaData(tagMetaDataNode);
                tagMetaDataArray[i++] = tagMetaData;
            }
            if (File.Exists(customPath))
            {
                custom.Load(String.Format(customPath));

                foreach (XmlNode customMetaDataNode in custom.GetElementsByTagName("OPCModel")[0].ChildNodes)
                {
                    tagMetaDataArray[i++] = Helper.GetTagMetaData(customMetaDataNode);
                }
            }
            return tagMetaDataArray;
        }
		#endregion

        #region Implementation of IEnumerator

        /// <summary>
        /// Walks the array captured at creation; Current throws before the first MoveNext.
        /// </summary>
        private class OPCEnumerator : IEnumerator
        {
            private readonly TagMetaData[] _tags;
            private int _index;

            public OPCEnumerator(TagMetaData[] tags)
            {
                _index = -1;
                _tags = tags;
            }

            /// <summary>
            /// Gets current item
            /// </summary>
            public object Current
            {
                get
                {
                    if (_index < 0 || _index >= _tags.Length)
                    {
                        throw new InvalidOperationException("Index out of range");
                    }
                    return _tags[_index];
                }
            }

            /// <summary>
            /// Moves to next item
            /// </summary>
            /// <returns>true if not at the end of the list</returns>
            public bool MoveNext()
            {
                // For an empty array Length - 1 is -1, so the first call already returns false.
                if (_index < -1 || _index >= _tags.Length - 1)
                {
                    return false;
                }
                _index++;
                return true;
            }

            /// <summary>
            /// Reset the position in the enumeration to start
            /// </summary>
            public void Reset()
            {
                _index = -1;
            }

        }
    }
    #endregion

}

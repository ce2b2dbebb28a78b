/*
 * Expands packed status words in a Frame into one 0 or 1 value per bit. On first access to
 * Instance, the singleton reads an XML map into a lookup from each BitMapVariable's InputVariable
 * name to its BitVariable outputs. The map is NexusVariables.xml beside the assembly, or
 * VM1Map.xml on PX1 systems. TransformBitVariables walks that lookup for each frame and writes the
 * bits of every input that is present. Dispose only drops the static instance, so the next
 * Instance access builds a fresh helper and reloads the map.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Reflection;
using System.Xml;
using System.Globalization;

namespace Nexus
{
    public class BitmapTransformationHelper : IDisposable
    {
        private static BitmapTransformationHelper _instance;
        /// <summary>
        /// Maps an input variable name to the bits taken from it; it is filled once in the
        /// constructor and only read afterwards.
        /// </summary>
        private Dictionary<string, List<BitmapVariable>> _bitmapVariables;

        public static BitmapTransformationHelper Instance
        {
            get
            {
                // The XML map is loaded on the first access, not when the program starts.
                if (_instance == null)
                {
                    _instance = new BitmapTransformationHelper();
                }
                return _instance;
            }
        }

        private BitmapTransformationHelper()
        {
            _bitmapVariables = new Dictionary<string, List<BitmapVariable>>();

            LoadVariables();
        }

        private void LoadVariables()
        {
            // The PX1 setting overrides the default file name. When the chosen file is absent the
            // lookup stays empty and TransformBitVariables writes nothing.
            string fileFullName = Path.GetDirectoryName(Assembly.GetExecutingAssembly().Location) + "\\NexusVariables.xml";
            if (SharedSettings.Instance.ActiveSettingsModel.SystemIsPX1)
            {
                fileFullName = Path.GetDirectoryName(Assembly.GetExecutingAssembly().Location) + "\\VM1Map.xml";
            }

            if (File.Exists(fileFullName))
            {
                XmlDocument doc = new XmlDocument();
                if (File.Exists(fileFullName))
                {
                    doc.Load(fileFullName);
                    System.Xml.XPath.XPathNodeIterator bitmapIterator = doc.CreateNavigator().Select("//BitMapVariable");
                    while (bitmapIterator.MoveNext())
                    {
                        string variableName = bitmapIterator.Current.GetAttribute("InputVariable", string.Empty);
                        if (bitmapIterator.Current.HasChildren)
                        {
                            System.Xml.XPath.XPathNodeIterator bitIterator = bitmapIterator.Current.SelectChildren("BitVariable", string.Empty);
                            List<BitmapVariable> bitVariableList = new List<BitmapVariable>();
                            while (bitIterator.MoveNext())
                            {
                                BitmapVariable var = new BitmapVariable();
                                var.VarName = bitIterator.Current.GetAttribute("OutputVariable", string.Empty);
                                // A missing BitPosition attribute gives an empty string and
                                // Convert.ToByte throws FormatException, and values above 255
                                // throw OverflowException; either escapes the constructor.
                                var.BitIndex = Convert.ToByte(bitIterator.Current.GetAttribute("BitPosition", string.Empty));
                                bitVariableList.Add(var);
                            }
                            // An input with no BitVariable children is skipped, and when the same
                            // InputVariable appears twice only the first definition is kept.
                            if (bitVariableList.Count > 0 && !_bitmapVariables.ContainsKey(variableName))
                            {
                                //Finally add it into the lookup dictionary
                                _bitmapVariables.Add(variableName, bitVariableList);
                            }
                        }
                    }
                }
            }
        }

        public void TransformBitVariables(ref Frame frame)
        {
            foreach (string s in _bitmapVariables.Keys)
            {
                if (frame[s] != null)
                {
                    // The input value is read as a 32-bit integer and only its low 16 bits are
                    // kept, so unsigned 16-bit status words are accepted.
                    short numberToTransform = unchecked((short)Convert.ToInt32(frame[s], CultureInfo.InvariantCulture));
                    foreach (BitmapVariable bitVar in _bitmapVariables[s])
                    {
                        // Each output is 0 or 1. For example, an input of 5 (binary 101) gives 1
                        // for BitIndex 0, 0 for BitIndex 1 and 1 for BitIndex 2.
                        frame[bitVar.VarName] = ((numberToTransform >> bitVar.BitIndex) & 1);
                    }
                }
            }

        }

        #region IDisposable Members

        public void Dispose()
        {
            // Only the static reference is cleared; this object's lookup stays usable by any
            // caller still holding it.
            _instance = null;
        }

        #endregion
    }

    public class BitmapVariable
    {
        public string VarName
        {
            get;
            set;
        }
        public byte BitIndex
        {
            get;
            set;
        }
    }

}

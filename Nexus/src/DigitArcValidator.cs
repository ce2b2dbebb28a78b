/*
 * Reads an IsDigitArc flag from SpecialConfiguration.xml in the parent of the application base
 * directory, once per process, and exposes it through IsDigitArc. A missing file, missing key or
 * unreadable value leaves it false.
 */
using System;
using System.IO;
using System.Xml;
using System.Xml.XPath;

namespace Nexus
{
    public class DigitArcValidator
    { 
        #region Singleton

        /// <summary>
        /// Singleton
        /// </summary>
        private static DigitArcValidator _instance;

        /// <summary>
        /// Constructor
        /// </summary>
        private DigitArcValidator()
        {
            // The _configFile initializer runs before this body, so the path is already set.
            if (System.IO.File.Exists(_configFile))
            {
                try
                {
                    var xmlDoc = new XmlDocument();
                    xmlDoc.Load(_configFile);
                    // The second path starts with //, so it searches the whole document, not only
                    // under the furnace object. A missing furnace object makes SelectSingleNode
                    // return null, and the call throws into the catch.
                    var iter = xmlDoc.CreateNavigator().SelectSingleNode("//object[@name='furnace']").Select("//key[@name='IsDigitArc']");
                    // Zero or several matching keys leave the default false.
                    if (iter.Count == 1)
                    {
                        iter.MoveNext();
                        // Only "true" or "false", in any case, convert; any other value throws and
                        // ends as false.
                        _isDigitArc = Convert.ToBoolean(iter.Current.GetAttribute("value", string.Empty));
                    }
                }
                catch (Exception)
                {
                    _isDigitArc = false;
                }
            }
        }

        /// <summary>
        /// Gets the instance.
        /// </summary>
        /// <value>The instance.</value>
        public static DigitArcValidator Instance => _instance ?? (_instance = new DigitArcValidator());

        #endregion

        /// <summary>
        /// Gets the IsDigitArc.
        /// </summary>
        /// <value><c>true</c>, if it is digitArc; otherwise, <c>false</c>.</value>
        public bool IsDigitArc => _isDigitArc;

        /// the value
        private bool _isDigitArc;

        /// the file config file
        readonly string _configFile = new DirectoryInfo(AppDomain.CurrentDomain.BaseDirectory).Parent.FullName + "\\SpecialConfiguration.xml";
    }
}

using System;
using System.IO;
using System.Xml;
using System.Xml.XPath;

namespace Nexus
{
    /// <summary>
    /// Reads the RequireKey and IsAlertSystem flags once from SpecialConfiguration.xml; a missing
    /// file leaves RequireKey true.
    /// </summary>
    public class RMDSValidator
    {
        #region Singleton
        /// <summary>
        /// Singleton
        /// </summary>
        private static RMDSValidator _instance;

        /// <summary>
        /// Constructor
        /// </summary>
        private RMDSValidator()
        {
            if (System.IO.File.Exists(_configFile))
            {
                try
                {
                    var xmlDoc = new XmlDocument();
                    xmlDoc.Load(_configFile);
                    var option = xmlDoc.CreateNavigator().SelectSingleNode("//object[@name='furnace']");

                    // The "//" path searches the whole document, not only under the furnace
                    // object.
                    var iter = option.Select("//key[@name='RequireKey']");
                    if (iter.Count == 1)
                    {
                        iter.MoveNext();
                        // "no" in any case gives false here; any other value must then parse as a
                        // boolean.
                        _requiresKey = iter.Current.GetAttribute("value", string.Empty).ToLower() != "no";
                        if (_requiresKey)
                        {
                            // A value such as "yes" fails Convert.ToBoolean and throws, and the
                            // catch sets false.
                            _requiresKey = Convert.ToBoolean(iter.Current.GetAttribute("value", string.Empty));
                        }
                    }

                    iter = option.Select("//key[@name='IsAlertSystem']");
                    if (iter.Count == 1)
                    {
                        iter.MoveNext();
                        // Case sensitive: only exactly "Yes" enables the flag.
                        _isAlertSystem = iter.Current.GetAttribute("value", string.Empty) == "Yes";
                    }
                }
                catch (Exception)
                {
                    // Any parse failure turns the key requirement off, but keeps an IsAlertSystem
                    // value already read.
                    _requiresKey = false;
                }
            }
        }

        /// <summary>
        /// Gets the instance.
        /// </summary>
        /// <value>The instance.</value>
        public static RMDSValidator Instance => _instance ?? (_instance = new RMDSValidator());

        #endregion

        /// <summary>
        /// Gets the RequireKey.
        /// </summary>
        /// <value><c>true</c>, if key is required; otherwise, <c>false</c>.</value>
        public bool RequireKey => _requiresKey;

        /// <summary>
        /// Gets the IsAlertSystem.
        /// </summary>
        /// <value><c>true</c>, if it is an alert system; otherwise, <c>false</c>.</value>
        public bool IsAlertSystem => _isAlertSystem;

        /// the value
        private bool _isAlertSystem;
        
        /// the file config file
        readonly string _configFile = new DirectoryInfo(AppDomain.CurrentDomain.BaseDirectory).Parent.FullName + "\\SpecialConfiguration.xml";

        /// the require key
        private bool _requiresKey = true;
    }
}

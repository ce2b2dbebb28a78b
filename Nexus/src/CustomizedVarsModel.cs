using System.Collections;
using System.IO;
using System.Reflection;
using System.Xml;

namespace Nexus
{
    /// <summary>
    /// The custom OPC variables: each child of the OPCModel element of CustomVariables.xml, one
    /// folder above the assembly, becomes a MatcherTag. A missing file or a missing OPCModel
    /// element gives an empty model.
    /// </summary>
    public class CustomizedVarsModel : IEnumerable
    {
        private ArrayList _tags;

        public void LoadTags()
        {
            _tags = new ArrayList();
            string fileFullName = Path.GetDirectoryName(Assembly.GetExecutingAssembly().Location) + "\\..\\CustomVariables.xml";
            if (!File.Exists(fileFullName))
            {
                return;
            }

            var doc = new XmlDocument();
            doc.Load(fileFullName);
            XmlNodeList models = doc.GetElementsByTagName("OPCModel");
            if (models.Count > 0)
            {
                foreach (XmlNode node in models[0].ChildNodes)
                {
                    _tags.Add(new MatcherTag(Helper.GetTagMetaData(node)));
                }
            }
        }

        public IEnumerator GetEnumerator()
        {
            if (_tags == null)
            {
                LoadTags();
            }

            return _tags.GetEnumerator();
        }
    }
}

using System.Globalization;
using System.Linq;
using System.Xml.Linq;

namespace XMLSystem.Xml
{
    /// <summary>
    /// Read-only view of an element: children by name or position, text and attributes.
    /// A missing child gives null.
    /// </summary>
    public class XmlDocumentNode
    {
        /// <summary>
        /// Culture of numbers in XML and tablet commands.
        /// </summary>
        public static CultureInfo CurrentCulture
        {
            get { return CultureInfo.InvariantCulture; }
        }

        protected XElement element;

        public XmlDocumentNode(XElement element)
        {
            this.element = element;
        }

        public XmlDocumentNode this[string name]
        {
            get
            {
                XElement child = element.Elements().FirstOrDefault(e => e.Name.LocalName == name);
                return child == null ? null : new XmlDocumentNode(child);
            }
        }

        public XmlDocumentNode this[int index]
        {
            get { return new XmlDocumentNode(element.Elements().ElementAt(index)); }
        }

        public int Count
        {
            get { return element.Elements().Count(); }
        }

        public string InnerText
        {
            get { return element.Value; }
        }

        public string GetValue(string attribute)
        {
            return (string)element.Attribute(attribute);
        }

        public string GetInnerTextValue(string child)
        {
            return this[child]?.InnerText;
        }
    }

    /// <summary>
    /// An XML file or text; as a node it is its root element, so doc["Title"] is a child of the root.
    /// </summary>
    public class XmlDocument : XmlDocumentNode
    {
        public XmlDocument() : base(null)
        {
        }

        public XmlDocument(string path) : base(XDocument.Load(path).Root)
        {
        }

        public void Load(string text)
        {
            element = XDocument.Parse(text).Root;
        }

        /// <summary>
        /// Path of element names from the document down, the root's name first: "LOCALIZATION/menu/En".
        /// </summary>
        public XmlDocumentNode SelectNode(string path)
        {
            string[] names = path.Split('/');
            XmlDocumentNode node = element.Name.LocalName == names[0] ? this : null;
            for (int i = 1; i < names.Length && node != null; i++)
                node = node[names[i]];
            return node;
        }
    }
}

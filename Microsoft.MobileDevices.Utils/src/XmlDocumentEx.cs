using System;

using System.Xml;
using Microsoft.WindowsCE.Logging;

namespace Microsoft.MobileDevices.Utils
{

    public class XmlDocumentEx : XmlDocument
    {
        private string filename;

        public XmlDocumentEx()
            : base()
        {
        }

        public XmlDocumentEx(string filename)
        {
            this.filename = filename;
        }

        /// <summary>
        /// Creates a root element with specified name
        /// </summary>
        /// <param name="rootname">Name of the root</param>
        /// <returns>XmlNode</returns>
        public XmlNode CreateRoot(string rootname)
        {
            XmlNode root = base.CreateElement(rootname);
            base.AppendChild(root);
            return root;
        }

        /// <summary>
        /// Create a new node and append it to parent node
        /// </summary>
        /// <param name="parentNode">parent node</param>
        /// <param name="name">name of the new node</param>
        /// <returns>XmlNode</returns>
        public XmlNode AddNode(XmlNode parentNode, string name)
        {
            XmlNode node = CreateElement(name);
            parentNode.AppendChild(node);
            return node;
        }

        /// <summary>
        /// Create a new node and append it to parent node
        /// </summary>
        /// <param name="parentNode">parent node</param>
        /// <param name="name">name of the new node</param>
        /// <param name="val">value</param>
        /// <returns>XmlNode</returns>
        public XmlNode AddNode(XmlNode parentNode, string name, string val)
        {
            XmlNode node = AddNode(parentNode, name);
            node.InnerText = val;
            return node;
        }

        /// <summary>
        /// Create a new node and append it to root node
        /// </summary>
        /// <param name="name">name of the new node</param>
        /// <returns>XmlNode</returns>
        public XmlNode AddNodeToRoot(string name)
        {
            XmlNode node = CreateElement(name);
            base.DocumentElement.AppendChild(node);
            return node;
        }

        /// <summary>
        /// Create a new node and append it to root node
        /// </summary>
        /// <param name="name">name of the new node</param>
        /// <param name="val">value</param>
        /// <returns>XmlNode</returns>
        public XmlNode AddNodeToRoot(string name, string val)
        {
            XmlNode node = AddNodeToRoot(name);
            node.InnerText = val;
            return node;
        }

        /// <summary>
        /// Append a new node at the end of the root node
        /// </summary>
        /// <param name="name">name of the new node</param>
        /// <returns>XmlNode</returns>
        public XmlNode AppendNode(string name)
        {
            XmlNode node = CreateElement(name);
            base.AppendChild(node);
            return node;
        }

        /// <summary>
        /// Append a new node at the end of the root node
        /// </summary>
        /// <param name="name">name of the new node</param>
        /// <returns>XmlNode</returns>
        public XmlNode AppendNode(string name, string val)
        {
            XmlNode node = AppendNode(name);
            node.InnerText = val;
            return node;
        }

        /// <summary>
        /// Return all document elements based on which their attributes match
        /// the attributes speicifed
        /// </summary>
        /// <param name="root">Root to build selection list. Pass null to start with the root</param>
        /// <param name="tagName">Tag name</param>
        /// <param name="attributes">Attribute collection to filter the nodes</param>
        /// <returns>XmlElement array</returns>
        public XmlElement[] GetElementsByAttributes(XmlElement root, string tagName, XmlAttributeCollection attributes)
        {
            System.Collections.ArrayList list = new System.Collections.ArrayList();
            int i;
            XmlElement element;
            XmlNodeList nodeList;

            if (root == null)
                root = base.DocumentElement;

            // if there is no attribute specified, we would return an empty array
            if (attributes != null && 0 < attributes.Count)
            {
                nodeList = root.GetElementsByTagName(tagName);
                for (i = 0; i < nodeList.Count; i++)
                {
                    element = (XmlElement)nodeList.Item(i);
                    if (AttributesMatch(element.Attributes, attributes))
                        list.Add(element);
                }
            }
            XmlElement[] result = new XmlElement[list.Count];
            Array.Copy(list.ToArray(), 0, result, 0, result.Length);
            return result;
        }

        /// <summary>
        /// Check if two XmlAttributeCollections are equal
        /// </summary>
        /// <param name="a1">Attribute collection1</param>
        /// <param name="a2">Attribute collection2</param>
        /// <returns>bool</returns>
        public bool AttributesMatch(XmlAttributeCollection a1, XmlAttributeCollection a2)
        {
            bool result = a1.Count >= a2.Count;

            System.Collections.IEnumerator e1 = a1.GetEnumerator();
            System.Collections.IEnumerator e2 = a2.GetEnumerator();
            while (e1.MoveNext() && e2.MoveNext())
            {
                XmlAttribute attr1 = (XmlAttribute)a1.GetNamedItem(((XmlAttribute)e2.Current).Name);
                XmlAttribute attr2 = (XmlAttribute)e2.Current;

                if (attr1 == null || attr1.Value != attr2.Value)
                {
                    result = false;
                    break;
                }
            }
            return result;
        }

        /// <summary>
        /// Abstracted access to XmlDocument.Load()
        /// </summary>
        public void Load()
        {
            base.XmlResolver = null;
            base.Load(filename);
        }

        /// <summary>
        /// Abstracted access to XmlDocument.Save()
        /// </summary>
        public void Save()
        {
            base.Save(filename);
        }

        /// <summary>
        /// Create an attribute and append it to the node
        /// </summary>
        /// <param name="node">Parent node</param>
        /// <param name="name">Attribute name</param>
        /// <param name="val">Attribute value</param>
        public void AddAttribute(XmlNode node, string name, object val)
        {
            XmlNode attr = base.CreateNode(XmlNodeType.Attribute, name, null);
            attr.Value = val.ToString();
            node.Attributes.SetNamedItem(attr);
        }

        /// <summary>
        /// Get the string value of given attribute
        /// </summary>
        /// <param name="node">Node to get the attribute from</param>
        /// <param name="name">Attribute name</param>
        /// <returns>Attribute value</returns>
        public string GetAttribute(XmlNode node, string name)
        {
            return node.Attributes.GetNamedItem(name).InnerText;
        }


        /// <summary>
        /// Compares XML documents with contents. 
        /// </summary>
        /// <param name="xmlDoc">docoment to be compared against this XML.</param>
        /// <returns>true, if Xml Documents are identical.</returns>
        public bool ContentsEquals(XmlDocumentEx xmlDoc)
        {
            bool iseq = false;

            XmlNode root = this.DocumentElement;
            XmlNode doc = xmlDoc.DocumentElement;

            if (root.HasChildNodes && doc.HasChildNodes)
            {
                iseq = true; //assuming both documents are equal
                if (root.ChildNodes.Count != doc.ChildNodes.Count)
                {
                    iseq = false;
                }
                else
                {
                    for (int i = 0; i < root.ChildNodes.Count; i++)
                    {
                        if (!root.ChildNodes[i].InnerXml.Equals(doc.ChildNodes[i].InnerXml) || !root.ChildNodes[i].InnerText.Equals(doc.ChildNodes[i].InnerText))
                        {
                            iseq = false;
                            break; // no need to iterate further
                        }
                    }
                }
            }
            else
            {
                iseq = !root.HasChildNodes && !doc.HasChildNodes;
            }
            return iseq;
        }

        private bool StringsEqual(String str1, String str2)
        {
            if (str1 == null && str2 == null)
            {
                return true;
            }
            else if (str1 != null && str2 != null && str1.Equals(str2))
            {
                return true;
            }
            else
            {
                return false;
            }
        }

        /// <summary>
        /// Compares XML documents with contents. 
        /// Compares all the children nodes of the XmlDocumentEx
        /// This doesn't compare element's attributes.
        /// There might be difference between value and innertext
        /// </summary>
        /// <param name="xmlDoc">docoment to be compared against this XML.</param>
        /// <returns>true, if Xml Documents are identical.</returns>
        public bool ContentsEqualsUsingNodeComparison(XmlDocumentEx xmlDoc)
        {
            bool iseq = true; //assuming both documents are equal
            bool end = false;

            XmlNode root = this.DocumentElement;
            XmlNode doc = xmlDoc.DocumentElement;

            System.Collections.ArrayList l1 = new System.Collections.ArrayList();
            System.Collections.ArrayList l2 = new System.Collections.ArrayList();
            System.Collections.ArrayList n1 = new System.Collections.ArrayList();
            System.Collections.ArrayList n2 = new System.Collections.ArrayList();
            l1.Add(root);
            l2.Add(doc);

            while (!end)
            {
                for (int i = 0; i < l1.Count; i++)
                {
                    if (!((XmlNode)l1[i]).LocalName.Equals(((XmlNode)l2[i]).LocalName))
                    {
                        GlobalLogger.AddComment(String.Format("XmlDocumentEx::ContentsEqualsUsingNodeComparison: XML tag names do not match: {0} and {1}", ((XmlNode)l1[i]).LocalName, ((XmlNode)l2[i]).LocalName));
                        iseq = false;
                        end = true;
                        break;
                    }
                    if (!StringsEqual(((XmlNode)l1[i]).NamespaceURI, ((XmlNode)l2[i]).NamespaceURI))
                    {
                        GlobalLogger.AddComment(String.Format("XmlDocumentEx::ContentsEqualsUsingNodeComparison: XML namespaces do not match: {0} and {1}", ((XmlNode)l1[i]).NamespaceURI, ((XmlNode)l2[i]).NamespaceURI));
                        iseq = false;
                        end = true;
                        break;
                    }
                    if (!StringsEqual(((XmlNode)l1[i]).Value, ((XmlNode)l2[i]).Value))
                    {
                        GlobalLogger.AddComment(String.Format("XmlDocumentEx::ContentsEqualsUsingNodeComparison: XML values do not match: {0} and {1}", ((XmlNode)l1[i]).Value, ((XmlNode)l2[i]).Value));
                        iseq = false;
                        end = true;
                        break;
                    }
                    if (((XmlNode)l1[i]).ChildNodes.Count != ((XmlNode)l2[i]).ChildNodes.Count)
                    {
                        GlobalLogger.AddComment(String.Format("XmlDocumentEx::ContentsEqualsUsingNodeComparison: number of children nodes do not match: {0} and {1}", ((XmlNode)l1[i]).ChildNodes.Count, ((XmlNode)l2[i]).ChildNodes.Count));
                        iseq = false;
                        end = true;
                        break;
                    }

                    for (int j = 0; j < ((XmlNode)l1[i]).ChildNodes.Count; j++)
                    {
                        n1.Add(((XmlNode)l1[i]).ChildNodes[j]);
                        n2.Add(((XmlNode)l2[i]).ChildNodes[j]);
                    }
                }

                if (n1.Count == 0)
                {
                    end = true;
                }
                else
                {
                    l1 = n1;
                    l2 = n2;
                    n1 = new System.Collections.ArrayList();
                    n2 = new System.Collections.ArrayList();
                }
            }
            return iseq;
        }

        /// <summary>
        /// Abstracted accessor/mutator to filename associated with the XmlDocument
        /// </summary>
        public string FileName
        {
            set
            {
                filename = value;
            }
            get
            {
                return filename;
            }
        }

        /// <summary>
        /// Serializes given class into an Xml document. XmlSerializer cannot serialize internal class
        /// so serialize it manually
        /// </summary>
        /// <param name="obj">object to serialize</param>
        /// <returns>serialized</returns>
        public XmlNode Serialize(object obj)
        {
            Type type = obj.GetType();

            XmlNode root = CreateElement(type.Name);

            // ONLY Handles fields and properties

            // handle field first
            System.Reflection.FieldInfo[] fields = type.GetFields();
            object val = null;
            foreach (System.Reflection.FieldInfo field in fields)
            {
                string name = field.Name;
                val = field.GetValue(obj);
                XmlNode valNode = CreateElement(name);
                if (val == null)
                {
                    val = "";
                }
                valNode.InnerText = val.ToString();
                root.AppendChild(valNode);
            }

            // handle properties
            System.Reflection.PropertyInfo[] props = type.GetProperties(System.Reflection.BindingFlags.Public | System.Reflection.BindingFlags.Instance);
            foreach (System.Reflection.PropertyInfo prop in props)
            {
                string name = prop.Name;
                val = prop.GetValue(obj, null);
                XmlNode valNode = CreateElement(name);
                if (val == null)
                {
                    val = "";
                }
                valNode.InnerText = val.ToString();
                root.AppendChild(valNode);
            }

            return root;
        }
    }

}

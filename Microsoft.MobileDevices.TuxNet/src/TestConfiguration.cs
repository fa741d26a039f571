/*
 * Reads and writes an XML test configuration made of a root element whose children are Assembly
 * elements, each wrapped by a configuration object; suite nodes hold Case elements. Wrapper
 * objects hold a node of the shared document and find children by element name or by their Name
 * attribute through XmlHelper, whose throwing lookups raise ArgumentException when nothing
 * matches. A test case stores an optional Weight attribute and a Parameters element of serialized
 * values, read back by position against the test method's parameter types.
 */
using System;
using System.Xml;
using System.Collections;
using System.Reflection;
using System.IO;

using Microsoft.MobileDevices.Utils;

// homemade
using Microsoft.MobileDevices.Utils.Xml;
using Microsoft.MobileDevices.TuxNet.Core;


namespace Microsoft.MobileDevices.TuxNet
{
    #region ConfigurationBase
    //----------------------------------------------
    /// <summary>
    /// ConfigurationBase
    /// </summary>
    public class ConfigurationBase
    {
        //----------------------------------------
        protected ConfigurationBase(XmlNode node)
        {
            // The wrapper shares this node with the document, so changes made through it edit the
            // document in place.
            this.node = node;
        }
        //----------------------------------------

        #region Protected Members

        //----------------------------------------
        protected XmlDocument Document
        {
            get { return node.OwnerDocument; }
        }
        protected XmlNode node; // own XmlNode
        #endregion

        #region Public Members
        //------------------------------
        public string Name
        {
            // Throws NullReferenceException when the node has no Name attribute.
            get { return node.Attributes.GetNamedItem("Name").Value.ToString(); }
        }
        #endregion
    }
    #endregion

    public class TestCaseConfiguration : ConfigurationBase
    {
        #region private members
        private const string fileTag = "File";
        private const string parametersTag = "Parameters";
        private const string WeightTag = "Weight";
        #endregion

        #region Constructors
        //----------------------------------------
        internal TestCaseConfiguration(XmlNode node) : base(node) { }
        #endregion


        #region Public Members

        //----------------------------------------
        public object[] GetParameters(ParameterInfo[] parameterList)
        {
            int count = parameterList.Length;
            Type[] typeList = new Type[count];

            for (int i = 0; i < count; ++i)
            {
                typeList[i] = parameterList[i].ParameterType;
            }

            return GetParameters(typeList);
        }

        /// <summary>
        /// Returns an empty array when there is no Parameters element, even if the method takes
        /// parameters. Otherwise it deserializes one child per type, by position. With three types
        /// and two child nodes the third entry stays null; extra child nodes are ignored.
        /// </summary>
        internal object[] GetParameters(Type[] typeList)
        {
            object[] returnParameters = new object[0];

            if (XmlHelper.DoesChildNodeExist(node, parametersTag))
            {
                // Reads the last Parameters element when several exist, because
                // FindChildNodePrivate keeps the last match.
                XmlNode parametersNode = GetNode(parametersTag);
                returnParameters = new object[typeList.Length];

                for (int i = 0; i < typeList.Length && i < parametersNode.ChildNodes.Count; i++)
                {
                    returnParameters[i] = Microsoft.MobileDevices.Utils.Xml.XmlHelper.Deserialize(typeList[i], parametersNode.ChildNodes[i]);
                }
            }

            return returnParameters;
        }

        /// <summary>
        /// Stores default values for the given types: "" for string and the
        /// parameterless-constructor instance for the others. No element is written for an empty
        /// list.
        /// </summary>
        public void SetParameters(Type[] typeList)
        {
            if (typeList.Length > 0)
            {
                ArrayList defaultParameterList = new System.Collections.ArrayList();
                object defaultParameter = null;

                foreach (Type type in typeList)
                {
                    defaultParameter = null;

                    if (type == typeof(string))
                    {
                        defaultParameter = "";
                    }
                    else
                    {
                        defaultParameter = Activator.CreateInstance(type);
                    }
                    defaultParameterList.Add(defaultParameter);
                }
                SetParameters(defaultParameterList.ToArray());
            }
        }

        public double Weight
        {
            get 
            {
                // A case without a Weight attribute counts as 1.0 in the executor's weighted
                // random pick.
                double result = 1.0;
                XmlNode node = this.node.Attributes.GetNamedItem(WeightTag);
                if (node != null)
                {
                    // Parsed with the current culture, so a value written under one decimal
                    // separator may fail to parse under another.
                    result = Convert.ToDouble(node.InnerText);
                }
                return result;
            }
            set
            {
                // SetNamedItem replaces an existing Weight attribute rather than adding a second
                // one.
                XmlHelper.AddAttribute(this.node, WeightTag, value);
            }
        }
        #endregion

        #region Private Members
        //----------------------------------------
        public void SetParameters(object[] objectList)
        {
            // Each call appends a new Parameters element and does not remove an earlier one. Reads
            // take the last one, so the most recent call wins.
            if (objectList.Length > 0)
            {
                XmlNode parametersNode = Document.CreateElement(parametersTag);
                node.AppendChild(parametersNode);

                foreach (object temp in objectList)
                {
                    XmlNode serializedObject = Microsoft.MobileDevices.Utils.Xml.XmlHelper.Serialize(Document, temp);

                    parametersNode.AppendChild(serializedObject);
                }
            }
        }

        //------------------------------
        private bool DoesNodeExist(XmlNode node, string name)
        {
            bool result = false;

            foreach (XmlNode currentNode in node.ChildNodes)
            {
                if (currentNode.Name == name)
                {
                    result = true;
                    break;
                }
            }

            return result;
        }

        //----------------------------------------
        private XmlNode GetNode(string name)
        {
            // Throws ArgumentException when no child has this element name.
            return XmlHelper.FindChildNode(node, name);
        }
        #endregion

    }


    public class TestConfiguration
    {
        #region private variables
        private const string AssemblyTag = "Assembly";
        private const string NameTag = "Name";
        private const string TestConfigTag = "TestConfig";
        #endregion

        #region private members
        /// <summary>
        /// The document's first child is used as the root element by every method below.
        /// </summary>
        private XmlDocumentEx doc = new XmlDocumentEx((string)null);
        #endregion

        //----------------------------------------
        public TestConfiguration()
        {
            // A new configuration starts with just an empty TestConfig root.
            doc.CreateRoot(TestConfigTag);
        }

        //----------------------------------------
        public TestConfiguration(string filename)
        {
            doc.Load(filename);
        }

        //----------------------------------------
        public void Save(string fileName)
        {
            doc.Save(fileName);
        }

        //----------------------------------------
        public TestAssemblyConfiguration GetAssembly(string name)
        {
            // Finds the first child of the root whose Name attribute matches, and throws
            // ArgumentException when none does.
            XmlNode node = XmlHelper.FindNamedChildNode(doc.FirstChild, name);
            return new TestAssemblyConfiguration(node);
        }

        //----------------------------------------
        public TestAssemblyConfiguration CreateAssembly(string name)
        {
            XmlNode assemblyNode = doc.CreateNode(XmlNodeType.Element, AssemblyTag, null);
            doc.AddAttribute(assemblyNode, NameTag, name);
            // New assemblies are appended, so they come after existing ones in GetAssemblies
            // order.
            doc.FirstChild.AppendChild(assemblyNode);

            return new TestAssemblyConfiguration(assemblyNode);

        }

        //----------------------------------------
        public bool DoesAssemblyExist(string name)
        {
            bool result = false;

            foreach (XmlNode assemblyNode in doc.FirstChild.ChildNodes)
            {
                // The null-conditional lookups let child nodes without attributes, or without a
                // Name attribute, simply not match.
                if (assemblyNode.Attributes?.GetNamedItem(NameTag)?.InnerText == name)
                {
                    result = true;
                    break;
                }
            }

            return result;
        }

        //----------------------------------------
        public TestAssemblyConfiguration[] GetAssemblies()
        {
            // Wraps each child node of the root in order, without checking its element name.
            int count = doc.FirstChild.ChildNodes.Count;

            TestAssemblyConfiguration[] assemblyList = new TestAssemblyConfiguration[count];

            for (int i = 0; i < count; ++i)
            {
                assemblyList[i] = new TestAssemblyConfiguration(doc.FirstChild.ChildNodes[i]);
            }

            return assemblyList;
        }
    }

    //----------------------------------------------
    /// <summary>
    /// TestSuiteConfiguration
    /// </summary>
    public class TestSuiteConfiguration : ConfigurationBase
    {         
        #region Constructors
        //----------------------------------------
        internal TestSuiteConfiguration(XmlNode node) : base(node)  { }
        #endregion

        #region Public Members
        //----------------------------------------
        public TestCaseConfiguration CreateTestCase(string name)
        {
            // Creates a Case element carrying the Name attribute and appends it to this suite's
            // node.
            XmlNode testCaseNode = Document.CreateNode(XmlNodeType.Element, CaseTag, null);
            XmlHelper.AddAttribute(testCaseNode, "Name", name);

            node.AppendChild(testCaseNode);

            return new TestCaseConfiguration(testCaseNode);
        }

        //----------------------------------------
        public TestCaseConfiguration GetTestCase(string name)
        {
            // Throws ArgumentException when no child carries this Name.
            XmlNode node = XmlHelper.FindNamedChildNode(this.node, name);

            return new TestCaseConfiguration(node);
        }

        public TestCaseConfiguration[] GetTestCases()
        {
            // One wrapper per child node, in document order.
            TestCaseConfiguration[] tests = new TestCaseConfiguration[node.ChildNodes.Count];

            for (int i = 0; i < node.ChildNodes.Count; ++i)
            {
                tests[i] = new TestCaseConfiguration(node.ChildNodes[i]);
            }

            return tests;
        }

        public TestCaseConfiguration[] GetTestCases(MethodInfo[] methods)
        {
            int count = methods.Length;
            TestCaseConfiguration[] tests = new TestCaseConfiguration[count];

            for (int i = 0; i < count; ++i)
            {
                // Matched by method name, so any method without a Case entry throws
                // ArgumentException.
                tests[i] = GetTestCase(methods[i]);
            }

            return tests;
        }

        public TestCaseConfiguration GetTestCase(MethodInfo method)
        {
            return GetTestCase(method.Name);
        }
        #endregion

        #region Private Members
        #region Tags
        private const string CaseTag = "Case";
        #endregion
        #endregion
    }

    //----------------------------------------------
    /// <summary>
    /// XmlHelper
    /// </summary>
    internal sealed class XmlHelper
    {    
        #region Constructors
        private XmlHelper() { }
        #endregion
        internal static void AddAttribute(XmlNode node, string name, object val)
        {
            // Setting through SetNamedItem replaces an existing attribute of the same name. val
            // must be non-null because ToString is called on it.
            XmlNode newNode = node.OwnerDocument.CreateNode(XmlNodeType.Attribute, name, null);
            newNode.Value = val.ToString();
            node.Attributes.SetNamedItem(newNode);
        }

        internal static bool DoesChildNodeExist(XmlNode node, string name)
        {
            bool result = false;

            XmlNode child = FindChildNodePrivate(node, name);

            if (child != null)
            {
                result = true;
            }

            return result;
        }

        internal static XmlNode FindChildNodePrivate(XmlNode node, string name)
        {
            XmlNode result = null;

            // The loop does not stop at a match, so the last child with this element name is
            // returned.
            foreach (XmlNode child in node.ChildNodes)
            {
                if (child.Name == name)
                {
                    result = child;
                }
            }

            return result;
        }

        //----------------------------------------
        internal static bool DoesNamedChildNodeExist(XmlNode node, string name)
        {
            XmlNode result = FindNamedChildNodePrivate(node, name);
            return (result != null);
        }

        //----------------------------------------
        internal static XmlNode FindChildNode(XmlNode node, string name)
        {
            XmlNode nodeOut = FindChildNodePrivate(node, name);
            
            if( nodeOut == null )
            {
                throw new ArgumentException("node does not exist! " + name );
            }

            return nodeOut;
        }

        //----------------------------------------
        private static XmlNode FindNamedChildNodePrivate(XmlNode node, string name)
        {
            XmlNode result = null;

            // Unlike the element-name search, this stops at the first child whose Name attribute
            // matches.
            foreach (XmlNode child in node.ChildNodes)
            {
                if (child.Attributes?.GetNamedItem("Name")?.InnerText == name)
                {
                    result = child;
                    break;
                }
            }

            return result;

        }
        
        //----------------------------------------
        internal static XmlNode FindNamedChildNode(XmlNode node, string name)
        {
            // Throwing wrapper used by the configuration classes' GetAssembly and GetTestCase
            // lookups.
            XmlNode result = FindNamedChildNodePrivate(node, name);

            if (result == null)
            {
                throw new ArgumentException(name + " is not a valid node!", "name");
            }

            return result;
        }
    }
}

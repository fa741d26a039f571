/*
 * Wraps one XML configuration node and exposes its children as TestSuiteConfiguration objects,
 * which can be looked up by name, listed, or created as new Suite elements appended to the node.
 */
using System.Xml;
using System.Reflection;

namespace Microsoft.MobileDevices.TuxNet
{
	/// <summary>
	/// Summary description for TestAssemblyConfiguration.
	/// </summary>
	public class TestAssemblyConfiguration : ConfigurationBase
	{
		private const string AssemblyTag = "Assembly";
		private const string SuiteTag = "Suite";

		private const string NameTag = "Name";
		private const string TestConfigTag = "TestConfig";

		public TestAssemblyConfiguration(XmlNode node) : base(node)
		{
		}

		public TestSuiteConfiguration GetSuite(string name)
		{
			XmlNode suiteNode = XmlHelper.FindNamedChildNode(node, name);
			return new TestSuiteConfiguration(suiteNode);
		}

		public TestSuiteConfiguration CreateSuite(string suiteName)
		{
			XmlNode node = Document.CreateNode(XmlNodeType.Element, SuiteTag, null);
			XmlHelper.AddAttribute(node, NameTag, suiteName);
			// The local node shadows the field, so this.node is needed to reach the wrapped
			// parent.
			this.node.AppendChild(node);

			return new TestSuiteConfiguration(node);
		}

		public bool DoesSuiteExist(string name)
		{
			return XmlHelper.DoesNamedChildNodeExist(node, name);
		}

		public TestSuiteConfiguration[] GetSuites()
		{
			// Every child node is wrapped, whatever its tag, so the array length equals
			// ChildNodes.Count, and a node with no children yields an empty array.
			int count = node.ChildNodes.Count;
			TestSuiteConfiguration[] settings = new TestSuiteConfiguration[count];

			for(int i=0;i<count;i++)
			{
				settings[i] = new TestSuiteConfiguration(node.ChildNodes[i]);
			}

			return settings;
		}
	}
}

/*
 * Loads a test assembly from a path and finds the types in it that implement ITestSuite. Loaded
 * assemblies go into a static cache keyed by the name string, so all instances share them. The
 * constructor loads the assembly or takes it from the cache, then reads SuiteList once so that the
 * suite table exists before the indexer is used. SuiteList reflects over every type in the
 * assembly and keeps the types whose interfaces include ITestSuite. It then replaces the full type
 * list with those suite types alone.
 */
using System;
using System.IO;
using System.Reflection;
using System.Collections;

namespace Microsoft.MobileDevices.TuxNet.Core
{
	public class TestAssemblyManager
	{	
		/// <summary>
		/// The key is the name string exactly as passed, so a relative name and a full path to the
		/// same file get separate entries.
		/// </summary>
		static private Hashtable assemblyCache = new Hashtable();
		private Assembly assembly = null;
		private Hashtable suiteTable = null;
		/// <summary>
		/// Holds every type in the assembly until SuiteList finishes, and after that only the suite
		/// types.
		/// </summary>
		private Type[] classes = null;
		private string assemblyName;
		
		public TestAssemblyManager(string assemblyName)
		{
			 this.assemblyName = assemblyName;
			if (assemblyCache.Contains(this.assemblyName))
				assembly = (Assembly) assemblyCache[assemblyName];
			else
			{
				try
				{
					assembly = Assembly.LoadFrom(this.assemblyName);
				}
				catch (IOException ex)
				{
					string message = this.assemblyName + " or one of its dependencies can't be found or is not a valid assembly. Make sure the assembly name is spelled correctly and includes the extension";
					throw new IOException(message, ex);
				}
				// This is reached only when LoadFrom succeeds, so a failed load leaves nothing in
				// the cache.
				assemblyCache.Add(this.assemblyName, assembly);
			}
 			
			// Reading the property builds suiteTable now; the returned array is discarded.
			Type[] s = SuiteList;

			
		}
	
		// indexer
		public Type this[string suiteName]
		{
			get
			{	
				// Hashtable returns null for a missing key, which becomes the ArgumentException.
				// Keys are simple type names and are case-sensitive.
				Type suiteType = (Type) suiteTable[suiteName];
				if  (suiteType == null)
					throw new ArgumentException("invalid suite name: " + suiteName);
				return suiteType;
			}
		}
	
		// properties	
		public Type[] SuiteList
		{	// which classes implement our test suite interface?
			get
			{
				if (suiteTable == null)
				{
					try 
					{
						if (classes == null)
							classes = assembly.GetTypes();
					}
					catch (IOException ex)
					{
						TestHarness.LogException(ex, "TuxNet (TestAssemblyManager.SuiteList(get)) caught exception:");
						string message = assemblyName + " can't be found or is not a valid assembly. Make sure the assembly name is spelled correctly and includes the extension";
						throw new IOException(message, ex);
					}
					suiteTable = new Hashtable();
					foreach(Type t in classes)
					{
						Type[] intTypes = t.GetInterfaces();
						foreach(Type i in intTypes)
						{
							if (i.UnderlyingSystemType == typeof(ITestSuite))
							{
								// The key is the simple name, so two suite classes with the same
								// name in different namespaces make Add throw.
								suiteTable.Add(t.Name, t);
								break;
							}
						} 
					}
					int count= suiteTable.Values.Count;
					// The suite types come out in Hashtable order, not in the order the assembly
					// lists them.
					classes = new Type[count];
					suiteTable.Values.CopyTo(classes,0);
					
				}
				return classes;
			}
		}
		
		public Assembly TestAssembly
		{
			get { return assembly; }
		}
		
	
	}
}

/*
 * Marks a method as a test case. It carries the description, type, weight, ID and groups, plus run
 * options, that TestSuiteManager reads when it selects tests.
 */
using System;

namespace Microsoft.MobileDevices.TuxNet
{
	[AttributeUsage(AttributeTargets.Method, AllowMultiple=false)]
	public class TestCaseAttribute : Attribute 
	{
		public TestCaseAttribute(string description)
		{
			Description = description;
		}
		
		
		public string Description
		{
			get { return description; }
			set { description = value; }
		}
		
		public TestType Type
		{
			get { return type; }
			set { type = value; }
		}
		
		public double Weight
		{
			get {return weight;}
			set {weight = value;}
		}
		public int ID
		{
			get {return id;}
			set {id = value;}
		}
		
		
		public string[] Groups
		{
			get {return groups;}
			set {groups = value;}
		}
		
		public override string ToString()
		{
			// For example, type BVT with description "Open file" gives "BVT: Open file".
			return Type + ": "+Description;
		}
		
		static public TestType StringToTestType(string type)
		{
			// Steps through each integer value from BVT to Performance and compares names
			// case-insensitively, so "bvt" matches BVT.
			for (TestType testType = TestType.BVT; testType <= TestType.Performance; testType++)
				if (type.ToLower() == testType.ToString().ToLower())
					return testType;
				
			throw new ArgumentException("Invalid TestType: "+type);
		}
		
		/// <summary>
		/// By default there is no time limit and a user interface is allowed.
		/// </summary>
		public TimeSpan MaxRunTime = TimeSpan.MaxValue;
		public bool UserInterface = true;
		public bool ThreadSafe;
		public bool Destructable;
		
		/// <summary>
		/// Defaults to 0, so every test without an explicit ID matches "0" in GetTestsById.
		/// </summary>
		private int id;
		private double weight = 1.0;
		private TestType type;
		private string description;
		private string[] groups = new string[0];
	}
}

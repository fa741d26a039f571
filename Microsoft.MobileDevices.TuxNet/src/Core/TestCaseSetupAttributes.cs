/*
 * Attributes that name a method, by string, to run as setup work around test cases. The init and
 * cleanup forms inherit MethodName and may appear many times on a class or method. Because the
 * base constructor is protected, only the two subclasses can be applied as attributes.
 */
using System;

namespace Microsoft.MobileDevices.TuxNet.Core
{
	[AttributeUsage(AttributeTargets.Class | AttributeTargets.Method, AllowMultiple=true)]
	public class TestCaseSetupAttribute : Attribute 
	{
		protected TestCaseSetupAttribute(string methodName)
		{
			this.methodName = methodName;
		}
		
		public string MethodName
		{
			get { return methodName; }
		}
		
		private string methodName;
	}
	
	[AttributeUsage(AttributeTargets.Class | AttributeTargets.Method, AllowMultiple=true)]
	public class TestCaseCleanupAttribute : TestCaseSetupAttribute 
	{
		public TestCaseCleanupAttribute(string methodName) : base(methodName)
		{
		}
	}
	
	[AttributeUsage(AttributeTargets.Class | AttributeTargets.Method, AllowMultiple=true)]
	public class TestCaseInitAttribute : TestCaseSetupAttribute 
	{
		public TestCaseInitAttribute(string methodName) : base(methodName)
		{
		}
	}
	
}

using System.Reflection;
using Microsoft.MobileDevices.Random;

namespace Microsoft.MobileDevices.TuxNet.Core
{
	/// <summary>
	/// Summary description for ITestHarness.
	/// </summary>
	public interface ITestHarness
	{
		string User {get;}
		MethodInfo TestCaseInfo {get;set;}
	}
}

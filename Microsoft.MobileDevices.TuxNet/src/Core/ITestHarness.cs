using System.Reflection;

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

namespace Microsoft.MobileDevices.TuxNet.Core
{
	/// <summary>
	/// Summary description for TestExecutorPlugin.
	/// </summary>
	public interface ITestHarnessPlugin
	{
		void Initialize(TestEventWatcher testEventWatcher);
	}
}

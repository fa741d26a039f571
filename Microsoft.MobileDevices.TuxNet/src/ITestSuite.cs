namespace Microsoft.MobileDevices.TuxNet
{
	/// <summary>
	/// Summary description for ITestSuite.
	/// </summary>
	public interface ITestSuite
	{
		void Begin();

		void End();
	}
}

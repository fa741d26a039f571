/*
 * Base ITestSuite whose Begin and End hooks do nothing; subclasses override them and can use the
 * harness passed to the constructor.
 */
namespace Microsoft.MobileDevices.TuxNet.Core
{
    using Microsoft.WindowsCE.Logging;

	public class TestSuite : ITestSuite
	{
		public TestSuite(ITestHarness harness)
		{
			this.harness = harness;
		}

		public TestSuite() {}

		public virtual void Begin()
		{
		}

		public virtual void End()
		{
		}

		protected ITestHarness harness;		
	}
}

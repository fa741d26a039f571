/*
 * A minimal ITestSuite: Begin and End log a marker line around the run, and each of the two test
 * cases, IDs 1 and 2, logs one comment and returns Pass.
 */
using Microsoft.MobileDevices.Utils;
using Microsoft.WindowsCE.Logging;

namespace Microsoft.MobileDevices.TuxNet.Tests.Samples
{
	/// <summary>
	/// The sample of TuxNet's help: two tests that pass.
	/// </summary>
	public class SampleTestSuite : ITestSuite
	{
		public void Begin()
		{
			GlobalLogger.AddComment("SampleTestSuite.Begin");
		}

		public void End()
		{
			GlobalLogger.AddComment("SampleTestSuite.End");
		}

		[TestCase("First sample test", ID = 1)]
		public LogResult Test1()
		{
			GlobalLogger.AddComment("Test1: 1 + 1 = {0}", 1 + 1);
			return LogResult.Pass;
		}

		[TestCase("Second sample test", ID = 2)]
		public LogResult Test2()
		{
			// GlobalLogger drops this comment unless LoggerServer.Level is Debug or higher.
			GlobalLogger.AddComment(GlobalLogger.VerboseLevel.Debug, "Test2: running at level Debug");
			return LogResult.Pass;
		}
	}
}

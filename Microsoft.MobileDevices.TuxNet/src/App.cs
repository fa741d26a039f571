/*
 * Entry point that writes debug messages on entry and exit around running a TestHarness built from
 * the command-line arguments.
 */
using Microsoft.MobileDevices.TuxNet.Core;
using Microsoft.WindowsCE.Logging;

namespace Microsoft.MobileDevices.TuxNet
{
	internal class App
	{
		static void Main(string[] args)
		{
			DebugStreamLogger.OutputDebugString("Entering TuxNet.exe");
			new TestHarness(args).Execute();
			// Reached only when Execute returns without throwing.
			DebugStreamLogger.OutputDebugString("Exiting TuxNet.exe");
		}
	}
}

/*
 * Options for a single test run: which assembly, suites and tests to select, plus switches for
 * repetition, run time, user and phases. The four test filter arrays start empty, and
 * BuildTestList then selects every test.
 */
using System;

namespace Microsoft.MobileDevices.TuxNet.Core
{


	public class TestRunInfo
	{
		public string AssemblyName;
		public string[] SuiteNames = new string[0];
		public bool Shuffle;
		
		public string[] TestNames = new string[0];
		public string[] TestIds = new string[0];
		public string[] TestTypes = new string[0];
		public string[] TestGroups = new string[0];
		
		/// <summary>
		/// The current tick count is truncated to int, so each run gets a different seed unless one
		/// is set.
		/// </summary>
		public int RandomSeed = (int) DateTime.Now.Ticks;
		public int Repetitions = 1; 
		
		public string User = ""; 
		
		public int Runtime = int.MaxValue; 
		
		public bool DisableSuiteBegin;
		public bool DisableSuiteEnd;
		public bool DisableTestCaseCleanup;
 		public bool DisableTestCaseInit;

		
	} // End of class TestRunInfo
 
} // End of namespace

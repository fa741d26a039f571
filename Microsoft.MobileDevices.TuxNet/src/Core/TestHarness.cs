/*
 * Drives one TuxNet run from the command line. The constructor parses options, sets up logging,
 * builds or loads the test configuration and loads plugins, and allows execution only when all of
 * that succeeds outside view-only mode. Execute runs the suites of the first configured assembly
 * for the requested repetitions through TestSuiteExecutor, sharing the stop event, an assembly
 * stopwatch, runInfo and the TestEventWatcher given to plugins. When time runs out, the stop event
 * is set or a suite aborts the assembly, each remaining suite pass is logged as aborted; failures
 * in either method are logged, not thrown.
 */
using System;
using System.Reflection;
using System.Diagnostics;
using System.IO;
using System.Threading;
using System.Collections;
using Microsoft.MobileDevices.Utils;
using Microsoft.MobileDevices.Utils.Xml;
using Microsoft.WindowsCE.Logging;

namespace Microsoft.MobileDevices.TuxNet.Core
{
	public class TestHarness : ITestHarness
	{

		/// <summary>
		/// Stays false on a stop request, in view-only mode or when the constructor throws, so
		/// Execute then does nothing.
		/// </summary>
		private bool okayToExecute;

		private RandomGen random;

		private Event stopEvent = null;
		private Options options = null;
		private TestConfiguration testConfig = null;
        private TestRunInfo runInfo = null;

		public string User { get { return runInfo.User; } }

        private MethodInfo testCaseInfo = null;
		public MethodInfo TestCaseInfo { get { return testCaseInfo; } set { testCaseInfo = value; } }
		
		/// <summary>
		/// Handed both to plugins in LoadPlugin and to every TestSuiteExecutor, so plugins see the
		/// events of this run.
		/// </summary>
		private TestEventWatcher testEventWatcher = new TestEventWatcher();

		public TestHarness(string[] args)
		{
			try
			{
				// ---- command line starts here ----
				Console.WriteLine("Launching TuxNet...");
				string fxVer = Environment.Version.ToString();
				Console.WriteLine("FrameWork Version = " + fxVer);
				
				options = Options.Load(args);
				GlobalLogResultManager.Results.BreakOnFail = options.BreakOnFail;

				SetFilesInAppFolderSoTheyAreNotReadOnly();

				// Set before any comment here, so lines logged from now on carry no time prefix.
				LoggerServer.TimeStamp = false;
				CommentsList.Flush();

				if (options.Comment != null)
					GlobalLogger.AddComment("{0}", options.Comment);
				// Passed without args, so the serialized XML is written as it is and any braces in
				// it are not read as format items; this and the comment above are filtered by the
				// level in force before LogLevel is applied below.
				GlobalLogger.AddComment(Microsoft.MobileDevices.Utils.Xml.XmlHelper.Serialize(options));
				Thread.CurrentThread.Priority = options.Priority;
				LoggerServer.Level = options.LogLevel;

				stopEvent = new Event(this.GetType().ToString() + ": Stop Event");
				// A stop request only signals the event and returns, leaving runInfo null and
				// okayToExecute false.
				if (options.Stop)
				{
					stopEvent.SetEvent();
					return;
				}

				runInfo = new TestRunInfo();

				// With a config file only its first entry is used, and the suite, test and disable
				// options of the else branch are not applied.
				if (options.TestConfig.Length > 0) // config file
				{
					testConfig = new TestConfiguration(options.TestConfig[0]);
				}
				else
				{
					runInfo.AssemblyName = options.AssemblyName;
					runInfo.SuiteNames = options.SuiteList;

					runInfo.TestNames = options.TestList;
					runInfo.TestIds = options.TestIdList;
					runInfo.TestTypes = options.TypeList;
					runInfo.TestGroups = options.GroupList;
					
					runInfo.DisableSuiteBegin = options.DisableSuiteBegin;
					runInfo.DisableSuiteEnd = options.DisableSuiteEnd;
					runInfo.DisableTestCaseInit = options.DisableTestCaseInit;
					runInfo.DisableTestCaseCleanup = options.DisableTestCaseCleanup;
					
					testConfig = TestListBuilder.CreateTestList(runInfo);

					// SaveTo can only save a list built here from the options, not one loaded from
					// a file.
					if (options.SaveTo != null) testConfig.Save(options.SaveTo);
				}

				if (!options.ViewOnly)
				{
					runInfo.Repetitions = options.Repeat;
					runInfo.Runtime = options.MaxTime;
					runInfo.RandomSeed = options.Seed;
					random = RandomGen.Rand;
					runInfo.User = options.User;					
					runInfo.Shuffle = options.Shuffle;

					GlobalLogger.AddComment("Random seed = {0}", runInfo.RandomSeed);

					// When no assembly name was given, as with a config file, the name of this
					// process is used.
					if (runInfo.AssemblyName == null)
					{
						runInfo.AssemblyName = Microsoft.MobileDevices.Utils.Process.GetProcessName();
					}

					if (options.PlugIns != null)
					{
						foreach (string plugin in options.PlugIns)
						{
							// Each plugin spec is "assembly:class", e.g. "MyPlugin.dll:Watcher"
							// loads class Watcher from MyPlugin.dll; a spec without ':' throws
							// IndexOutOfRangeException, which the catch below logs.
							string[] names = plugin.Split(':');
							LoadPlugin(names[0], names[1]);
						}
					}
					okayToExecute = true;
				}
				else
				{
					okayToExecute = false;
				}
				// ---- command line ends here ----
			}
			catch (Exception ex)
			{
				// Any failure leaves okayToExecute false, so Execute becomes a no-op; each
				// exception in the chain is logged.
				CommentsList.Flush();
				LogException(ex, "TuxNet (constructor) caught exception:");
				Options.DisplayHelp();
			}

		}


		public void Execute()
		{
			if (okayToExecute)
			{
				try
				{
					// Only the first assembly of the configuration runs; tam resolves suite names
					// to types within it.
					TestAssemblyConfiguration assemblyConfig = testConfig.GetAssemblies()[0];
					TestAssemblyManager tam = new TestAssemblyManager(assemblyConfig.Name);
					Assembly assembly = tam.TestAssembly;
					
					testEventWatcher.BeginTestRun(assembly);

					LoggerServer.LogFormat.BeginSuite(assemblyConfig.Name);

					// Runtime 0 means no limit; otherwise it is in seconds, e.g. 90 gives 1.5
					// minutes for the whole assembly across all repetitions.
					TimeSpan maxTime = TimeSpan.MaxValue; // default
					if (runInfo.Runtime != 0)
						maxTime = TimeSpan.FromSeconds(runInfo.Runtime);
					
					StopWatch assemblyStopWatch = new StopWatch();
					assemblyStopWatch.Start(maxTime);

					TestSuiteConfiguration[] suiteConfigs = testConfig.GetAssemblies()[0].GetSuites();
					// Computed before the loop because the loop condition decrements
					// runInfo.Repetitions; e.g. 3 repetitions of 4 suites give 12 passes.
					int maxSuitePass = runInfo.Repetitions * suiteConfigs.Length;
					int suitePass = 0;
					string exitReason = string.Empty;
					bool exitEarly = false;


					// Post-decrement: with 3 the body runs for values 3, 2 and 1, and executors
					// see the shrinking count through runInfo.
					while (runInfo.Repetitions-- > 0 && !exitEarly)
					{
						if (options.Shuffle)
						{
							// Shuffles suiteConfigs in place, so the abort loop below indexes the
							// order left by the last shuffle.
							random.Shuffle( suiteConfigs);
						}
						foreach (TestSuiteConfiguration suiteConfig in suiteConfigs)
						{
							TestCaseConfiguration[] testList = suiteConfig.GetTestCases();
							Type stSuite = tam[suiteConfig.Name];
							TestSuiteManager tsm = new TestSuiteManager(stSuite);
							TestSuiteExecutor tse = new TestSuiteExecutor(tsm);
							tse.Harness = this;
							tse.StressMode = options.Stress;
							tse.RunUntil = options.RunUntil;
							tse.TestRunInfo = runInfo;
							tse.EventWatcher = testEventWatcher;

							if (options.Shuffle)
							{
								random.Shuffle(testList);
							}

							// ExecuteTests also gets the assembly stopwatch and stopEvent; after
							// it returns, the checks below decide whether to quit, time first,
							// then the stop event, then an assembly abort.
							TestSuiteExecutor.StopReason sr = tse.ExecuteTests(testList, assemblyStopWatch, stopEvent);

							suitePass++;

							if (assemblyStopWatch.Finished())
							{
								exitReason = "MaxTime for assembly run elapsed";
								exitEarly = true;
								break;
							}
							// WaitOne(0) polls the event without blocking.
							if (stopEvent.WaitOne(0))
							{
								exitReason = "Stop Event signalled";
								exitEarly = true;
								break;
							}
							if (sr == TestSuiteExecutor.StopReason.AssemblyAbort)
							{
								exitReason = "Entire assembly aborted";
								exitEarly = true;
								break;
							}
							
							
						}
					}
					
					if (exitEarly)
					{
						GlobalLogger.AddComment("Quitting: " + exitReason);
						// abort remaining tests
						for (int pass = suitePass; pass < maxSuitePass; pass++)
						{
							int suiteIndex = pass % suiteConfigs.Length;
							TestSuiteConfiguration suiteConfig = suiteConfigs[suiteIndex];
							TestSuiteManager tsm = new TestSuiteManager(tam[suiteConfig.Name]);
							TestSuiteExecutor tse = new TestSuiteExecutor(tsm);
							tse.AbortTests(suiteConfig.GetTestCases(), 0, exitReason);
						}
					}
					LoggerServer.LogFormat.EndSuite();
					testEventWatcher.EndTestRun(assembly);
				} // end try
				catch (Exception ex)
				{
					LogException(ex, "TuxNet (TestHarness.Execute) caught exception:");
				}
				finally
				{
					GlobalLogger.AddComment("Ending Test Execution");
					// Closes the log file; LoggerServer reopens it on the next line written.
					LoggerServer.Close();
				}
			} //end if (okayToExecute)
		}

		/// <summary>
		/// Logs the header, then type and message, for the exception and each inner exception,
		/// outermost first; with no args the header is logged as it is.
		/// </summary>
		static internal void LogException(Exception ex, string format, params object[] args)
		{
			while (ex != null)
			{
				GlobalLogger.AddComment(format, args);
				GlobalLogger.AddComment("\ttype    = {0}", ex.GetType().ToString());
				GlobalLogger.AddComment("\tmessage = {0}", ex.Message);
				ex = ex.InnerException;
			}
		}

		private void LoadPlugin(string assemblyName, string className)
		{
			// Search order is current folder, application folder, then \release; the first folder
			// holding the file wins.
			ArrayList folders = new ArrayList();
			folders.Add(".");
			folders.Add(Microsoft.MobileDevices.Utils.Misc.GetAppFolder());
			folders.Add("\\release");
			
			string path = null;
			foreach (string folder in folders)
			{
				string test_path = Path.Combine(folder, assemblyName);
				if (File.Exists(test_path))
				{
					path = test_path;
					break;
				}
			}
			if (path != null)
			{
				Assembly plugInAssembly = Assembly.LoadFrom(path);
				
				Type[] types = plugInAssembly.GetTypes();
				
				ITestHarnessPlugin plugIn = null;
				
				foreach (Type type in types)
				{
					// Matched by simple type name, so the first type in GetTypes order with that
					// name is used whatever its namespace; a type not implementing
					// ITestHarnessPlugin fails the cast with InvalidCastException.
					if (type.Name == className)
					{
						plugIn = (ITestHarnessPlugin) Activator.CreateInstance(type);
						plugIn.Initialize(testEventWatcher);
						break;
					}
				}
				
				if (plugIn == null)
					throw new ArgumentException(className + " is not a valid name of a plugin", "className");
			}
			else
			{
				throw new ArgumentException("can't find: " + assemblyName, "assemblyName");
			}
		}
		
		private static void SetFilesInAppFolderSoTheyAreNotReadOnly()
		{
			string folder = Microsoft.MobileDevices.Utils.Misc.GetAppFolder();
			DirectoryInfo dir = new DirectoryInfo(folder);
			// DirectoryInfo.ToString gives the path as passed, so only a folder named \release, in
			// any case, is skipped; elsewhere only files directly in the folder, not in
			// subfolders, lose ReadOnly.
			if (dir.ToString().ToLower() != "\\release")
			{
				// if the tux folder is culled to look like a Tux\release folder,
				// make sure files are not read-only
				GlobalLogger.AddComment(GlobalLogger.VerboseLevel.Info, "Changing the attributes of files in {0}", dir);
				FileInfo[] files = dir.GetFiles();
				foreach (FileInfo file in files)
				{
					GlobalLogger.AddComment(GlobalLogger.VerboseLevel.Info, "Changing the attributes of {0}", file);
					file.Attributes &= ~FileAttributes.ReadOnly;
				}
			}
 		}


	}
}

/*
 * Runs a list of configured test cases against a single test suite instance and reports why the
 * run stopped. ExecuteTests first checks the suite's device attributes. Begin then creates the
 * suite by reflection and calls its Begin, and each test is run through ExecuteTest, optionally
 * repeated or, in stress mode, reduced to one weighted-random pick. End calls the suite's End.
 * ExecuteTest surrounds each invocation with attribute-named init and cleanup methods, logging,
 * event-watcher notifications and a named mutex, and tests not reached are logged as aborted.
 * Harness, EventWatcher and TestRunInfo must be set before ExecuteTests, because these paths
 * dereference them without null checks.
 */
#region Using Directives
using System;
using System.Reflection;
using Microsoft.WindowsCE.Logging;
using System.Collections;

using Microsoft.MobileDevices.Utils;
#endregion

namespace Microsoft.MobileDevices.TuxNet.Core
{
    //**********************************************************
    /// <summary>
    /// A TestSuiteExecutor is responsible for executing test cases from a test suite
    /// </summary>
    public class TestSuiteExecutor
    {
        #region private data members

        private TestSuiteManager testSuiteManager;
        /// <summary>
        /// Created by Begin and used as the target object for every test, init and cleanup
        /// invocation until End.
        /// </summary>
        private ITestSuite testSuite;
        private TestEventWatcher testEventWatcher;
        private ITestHarness harness;
        /// <summary>
        /// Static, so it counts test cases finished across every executor in the process; it is
        /// bumped once per test in ExecuteTest's finally block.
        /// </summary>
        private static int testID;
        private bool stressMode;
        /// <summary>
        /// When set, each test is rerun up to MaxTries times until it returns Result. When null,
        /// each test runs once.
        /// </summary>
        private RunUntilInfo runUntil;
        /// <summary>
        /// Switches that turn off suite Begin/End and test case init/cleanup; it must be non-null
        /// before tests run.
        /// </summary>
        private TestRunInfo testRunInfo;

        private InvalidOperationException invalidOperationException =
            new InvalidOperationException("Begin() must be called before " +
                                            "executing tests, " +
                                            "and End() must be called afterwards.");
        private RandomGen rand = RandomGen.Rand;

        #endregion
        #region constructors and destructors
        public TestSuiteExecutor(TestSuiteManager testSuiteManager)
        {
            this.testSuiteManager = testSuiteManager;
        }

        ~TestSuiteExecutor()
        {
        }

        #endregion
        #region private methods
        /// <summary>
        /// Picks one test at random, with probability proportional to its Weight, by walking the
        /// cumulative normalized weights. With weights 1 and 3 the total is 4 and the running sums
        /// are 0.25 and 1.0, so a draw of 0.6 returns the second test. An empty list, or weights
        /// that all sum to zero (each share becomes NaN and no comparison succeeds), falls through
        /// to the exception.
        /// </summary>
        private TestCaseConfiguration GetRandomTestCase(TestCaseConfiguration[] testList)
        {
            double totalWeight = 0;
            foreach(TestCaseConfiguration testCase in testList)
            {
                totalWeight += testCase.Weight;
            }

            double randomNumber = rand.NextDouble();
            double running = 0;

            foreach(TestCaseConfiguration testCase in testList)
            {
                running += testCase.Weight / totalWeight;
                // The first test whose cumulative share reaches the draw wins, so each test covers
                // a slice of [0, 1] as wide as its share.
                if (randomNumber <= running)
                {
                    return testCase;
                }
            }

            // if we haven't returned anything from above, we've failed.
            throw new InvalidOperationException("failed to select a random test case");
        }

        //**********************************************************
        /// <summary>
        /// Executes the list of tests passed in.
        /// </summary>
        /// <param name="timer">timer for assembly timeout</param>
        /// <param name="stopEvent">event to signal cancelation of tests</param>
        /// <returns>
        /// Reason the execution stopped.
        /// </returns>
        /// <remarks>
        /// If the Begin() method fails, none of the tests will be run.
        /// </remarks>
        public StopReason ExecuteTests(TestCaseConfiguration[] testList, StopWatch timer, Event stopEvent)
        {
            // Stays true unless a suite-level device attribute rejects this device.
            bool execute = true;
            StopReason stop = StopReason.DontStop;

            string abortReason = string.Empty;
            int numRan = 0;

            // If any device attribute rejects the device, nothing happens at all. Begin and End
            // are not called, no results are logged, and DontStop is returned.
            foreach (DeviceDescriptorAttribute atr in testSuiteManager.GetTestCaseDeviceAttributes())
            {
                if (!atr.IsValidDevice)
                {
                    execute = false;
                }

            }

            if( execute )
            {
                // A SuiteAbort here leaves numRan at 0, so every test in the list is later logged
                // as aborted with the Begin message.
                stop = Begin();

                if (stop == StopReason.SuiteAbort)
                {
                    abortReason = String.Format("Exception in {0}.Begin()", testSuiteManager.TestSuiteType.Name);
                }
                else if (stop == StopReason.DontStop)
                {
                    if (StressMode)
                    {
                        // Replacing the list keeps the AbortTests check below consistent. numRan
                        // is compared with the new one-element length, so the unpicked tests are
                        // not logged as aborted.
                        TestCaseConfiguration config = GetRandomTestCase(testList);
                        testList = new TestCaseConfiguration[] { config };
                    }

                    foreach (TestCaseConfiguration config in testList)
                    {
                        // The stop event is polled with a zero timeout and only before each test,
                        // so a running test is never interrupted. Breaking here, before numRan is
                        // incremented, makes the test that would have run next the first one
                        // logged as aborted.
                        if (stopEvent != null &&
                        stopEvent.WaitOne(0))
                        {
                            stop = StopReason.StopEvent;
                            abortReason = "Stop Event signalled";
                            break;
                        }

                        MethodInfo method = testSuiteManager.GetTest(config.Name);
                        // The default breakResult, Unknown, makes a single run the usual case. The
                        // loop below runs once however executeTimes is set unless RunUntil raises
                        // it.
                        uint executeTimes = 1;
                        LogResult breakResult = LogResult.Unknown;

                        if (runUntil != null)
                        {
                            executeTimes = runUntil.MaxTries;
                            breakResult = runUntil.Result;
                        }

                        LogResult result;
                        // With MaxTries 3 the post-decrement test runs the body three times at
                        // most: the checks are 3>1, 2>1, then 1>1 fails. A MaxTries of 0 or 1
                        // still runs once. An earlier return of breakResult, or a stop reason set
                        // by ExecuteTest, ends the repeats sooner.
                        do
                        {
                            result = ExecuteTest(method, config, ref stop);
                            if (result == breakResult)
                            {
                                break;
                            }
                        } while (executeTimes-- > 1 && stop == StopReason.DontStop);

                        // Counted before the abort and timeout checks, so a test that caused a
                        // break is not logged again as aborted.
                        ++numRan;

                        if (stop == StopReason.SuiteAbort || stop == StopReason.AssemblyAbort)
                        {
                            abortReason = "Prior test case returned LogResult.Abort";
                            break;
                        }

                        // The assembly timer is checked only between tests; a long test can
                        // overrun it and is not cut short.
                        if (timer.Finished())
                        {
                            stop = StopReason.TimedOut;
                            abortReason = "MaxTime for assembly run elapsed";
                            break;
                        }
                    }
                }

                // Covers every early exit: a failed Begin, the stop event, an abort and a timeout.
                // Each test from numRan onward is logged with the current abortReason.
                if (numRan < testList.Length)
                {
                    AbortTests(testList, numRan, abortReason);
                }

                // Runs even after a failed Begin; End returns at once when no suite instance
                // exists.
                End();             
            }

            return stop;
        }

        /// <summary>
        /// Logs an Abort result with the given reason for each test from startIndex to the end of
        /// the list, without running it. A TestCaseManager is built only to obtain the test ID, and
        /// its constructor throws ArgumentException for a method without exactly one
        /// TestCaseAttribute.
        /// </summary>
        public void AbortTests(TestCaseConfiguration[] testList, int startIndex, string abortReason)
        {
            for (int index = startIndex; index < testList.Length; ++index)
            {
                TestCaseConfiguration config = testList[index];
                MethodInfo method = testSuiteManager.GetTest(config.Name);
                TestCaseManager testCaseManager = new TestCaseManager(method);
                LoggerServer.LogFormat.LogTestResult(testCaseManager.ID,
                                                    method.DeclaringType + "." + config.Name,
                                                    LogResult.Abort,
                                                    abortReason);
            }
        }
        #endregion

        #region properties

        //------------------------------------------------------
        /// <summary>
        ///     Gets or sets the stress mode.
        /// </summary>
        /// <value>
        ///     The stress mode.
        /// </value>
        /// <remarks>
        ///     Stress Mode executes a single test case chosen at random by weight.
        /// </remarks>
        public bool StressMode
        {
            // Read by ExecuteTests before the loop; changing it mid-run has no effect on the
            // current list.
            get
            {
                return stressMode;
            }
            set
            {
                stressMode = value;
            }
        }

        /// <summary>
        /// Passed to the suite's ITestHarness constructor in CreateTestSuite and handed each test
        /// method before it runs, so it must be set before ExecuteTests.
        /// </summary>
        public ITestHarness Harness
        {
            get
            {
                return harness;
            }
            set
            {
                harness = value;
            }
        }

        /// <summary>
        /// Receives suite and test begin/end notifications and exceptions. ExecuteTest, Begin and
        /// End use it without a null check.
        /// </summary>
        public TestEventWatcher EventWatcher
        {
            get
            {
                return this.testEventWatcher;
            }
            set
            {
                this.testEventWatcher = value;
            }
        }

        public RunUntilInfo RunUntil
        {
            get
            {
                return this.runUntil;
            }
            set
            {
                this.runUntil = value;
            }
        }

        public TestRunInfo TestRunInfo
        {
            get
            {
                return this.testRunInfo;
            }
            set
            {
                testRunInfo = value;
            }
        }
    
        #endregion

        #region private members
        /// <summary>
        /// Prefers a public constructor that takes exactly one ITestHarness and passes the current
        /// harness to it. Otherwise it falls back to the parameterless constructor, which throws
        /// when the type has none; Begin turns that into SuiteAbort.
        /// </summary>
        private ITestSuite CreateTestSuite()
        {
            ITestSuite result = null;
            ConstructorInfo[] constructors = testSuiteManager.TestSuiteType.GetConstructors();

            foreach (ConstructorInfo constructor in constructors)
            {
                ParameterInfo[] parameters = constructor.GetParameters();

                if (parameters.Length == 1 &&
                    parameters[0].ParameterType == typeof(ITestHarness))
                {
                    object[] parameterList = new object[] { harness };
                    result = (ITestSuite)constructor.Invoke(parameterList);
                    break;
                }
            }

            if (result == null)
            {
                result = (ITestSuite)Activator.CreateInstance(testSuiteManager.TestSuiteType);
            }

            return result;
        }

        /// <summary>
        /// Runs one test case and returns its final result. It notifies the watcher and logger,
        /// checks device attributes, runs init, invokes the method with configured parameters, and
        /// runs cleanup in finally. A final Abort sets stop to SuiteAbort through the ref
        /// parameter, which ExecuteTests turns into aborting the remaining tests.
        /// </summary>
        private LogResult ExecuteTest(MethodInfo method, TestCaseConfiguration testCaseConfiguration, ref StopReason stop)
        {
            LogResult result = LogResult.Fail;
            string skipReason = string.Empty;

            Harness.TestCaseInfo = method;
            testEventWatcher.BeginTestCase(method);
            TestCaseManager testCaseManager = new TestCaseManager(method);
            LoggerServer.LogFormat.BeginTest(testCaseManager.ID, "{0}",
                method.DeclaringType + "." + method.Name);

            GlobalLogger.AddComment(testCaseManager.ToString());
            // Logs the command-line switches that rerun only this test, for example "-assembly
            // Tests.dll -suites MySuite -tests MyTest".
            GlobalLogger.AddComment("Repro: -{0} {1} -{2} {3} -{4} {5}", "assembly", method.DeclaringType.Module.Name, "suites", method.DeclaringType.Name, "tests", method.Name);

            Mutex testMutex = new Mutex(this.GetType().ToString() + ": Test Case");
            // The non-blocking attempt first lets a comment be logged before the run blocks
            // waiting for a concurrent holder of the same named mutex.
            bool aquiredMutex = testMutex.WaitOne(0); // wait without block
            if (!aquiredMutex)
            {
                GlobalLogger.AddComment("Test mutex unavailable, waiting for concurrent tests to complete...");
                testMutex.ReleaseMutex();
                aquiredMutex = testMutex.WaitOne();
                GlobalLogger.AddComment("Acquired test mutex, executing test...");
            }

            try
            {
                // Any test-level device attribute that rejects the device makes the result Skip,
                // which later also bypasses cleanup.
                foreach (DeviceDescriptorAttribute atr in testCaseManager.GetTestCaseDeviceAttributes())
                {
                    if (!atr.IsValidDevice)
                    {
                        result = LogResult.Skip;
                    }
                }

                if (result != LogResult.Skip)
                {
                    // With init disabled the result is forced to Pass, so the test body still
                    // runs.
                    if (!testRunInfo.DisableTestCaseInit)
                    {
                        result = CallInitMethod(method);
                    }
                    else
                    {
                        result = LogResult.Pass;
                    }

                    // Inconclusive from init still lets the test run. Any other init result is
                    // kept as the test result and the body is not invoked.
                    if (result == LogResult.Pass || result == LogResult.Inconclusive)
                    {
                        Type[] parameterTypes = testCaseManager.GetParameterTypes();
                        // Parameters come from the configuration's Parameters element, matched by
                        // position to the method's parameter types.
                        object[] parameters = testCaseConfiguration.GetParameters(parameterTypes);

                        // Clear & mark the results to be certain which have been added by this test.
                        GlobalLogResultManager.Results.Clear();
                        using (new TestStep(method.Name))
                        {
                            // The test method must return LogResult, because its boxed return
                            // value is cast directly.
                            result = (LogResult)method.Invoke(testSuite, parameters);
                        }
                    }
                    else
                    {
                        skipReason = "Init method Failed";
                    }
                }
                else
                {
                    skipReason = "DeviceDescriptorAttribute specifies that this is not a valid device";
                }
            }
            catch (TargetInvocationException skipped) when (skipped.InnerException is TestSkippedException)
            {
                // Reflection wraps exceptions thrown by the test in TargetInvocationException. A
                // skip exception takes its result from what was logged since the Clear above
                // rather than counting as a failure.
                result = GlobalLogResultManager.Results.Summary;
            }
            catch (Exception exception)
            {
                result = LogResult.Fail;
                skipReason = string.Format("Exception in test {0}:", method.Name);
                TestHarness.LogException(exception, skipReason);
                // The watcher gets the test's own exception rather than the reflection wrapper.
                testEventWatcher.SendException(method, exception is TargetInvocationException ? exception.InnerException : exception);
            }
            finally
            {
                // Cleanup runs for every result except Skip and Error, including a failed init. A
                // cleanup problem replaces the result only when the test passed. For example, Pass
                // with cleanup Abort becomes Abort and stops the suite, while Fail with cleanup
                // Abort stays Fail.
                switch (result)
                {
                    case LogResult.Skip:
                    case LogResult.Error:
                        break;
                    default:
                        if (!testRunInfo.DisableTestCaseCleanup)
                        {
                            LogResult cleanUpResult = CallCleanUpMethod(method);
                            if (cleanUpResult != LogResult.Pass &&
                                result == LogResult.Pass)
                            {
                                result = cleanUpResult;
                            }
                        }
                        break;
                }
                
                // Released in finally so the next test can acquire it even when this one threw.
                testMutex.ReleaseMutex();

                LoggerServer.LogFormat.EndTest(result, skipReason);
                testEventWatcher.EndTestCase(method, result);
                testID++;
            }

            if (result == LogResult.Abort)
            {
                stop = StopReason.SuiteAbort;
            }
            return result;
        }

        /// <summary>
        /// Runs each init or cleanup method named by attributes of the given type and merges their
        /// outcomes into one summary result. Method-level attributes are collected before
        /// class-level ones, so a test's own setup runs before the suite-wide one. attributeType
        /// must derive from TestCaseSetupAttribute, otherwise the array casts throw.
        /// </summary>
        private LogResult CallAttributeMethodByType(MethodInfo method, Type attributeType)
        {
            LogResultManager logResultManager = new LogResultManager();
            TestCaseSetupAttribute[] attributes;

            attributes = (TestCaseSetupAttribute[])method.DeclaringType.GetCustomAttributes(attributeType,false);
            TestCaseSetupAttribute[] methodAttributes = (TestCaseSetupAttribute[])method.GetCustomAttributes(attributeType, false);
          
            ArrayList attributesCollection = new System.Collections.ArrayList();
            attributesCollection.AddRange(methodAttributes);
            attributesCollection.AddRange(attributes);

            foreach (TestCaseSetupAttribute attrib in attributesCollection)
            {
                string methodName = attrib.MethodName;
                bool returnResult = false;

                // The lookup is by name on the suite type and finds only public methods. A missing
                // one is recorded as Abort and the rest still run.
                MethodInfo attributeMethod = testSuiteManager.TestSuiteType.GetMethod(methodName);

                // Strips the name down for log text: TestCaseInitAttribute gives "Init" and
                // TestCaseCleanupAttribute gives "Cleanup".
                string attribType = attributeType.Name.Replace("TestCase", "").Replace("Attribute","");

                if (attributeMethod == null)
                {
                    logResultManager.Add(methodName + " not found, make sure it is public and a member of the test suite", LogResult.Abort);
                    continue;
                }

                if (attributeMethod.ReturnType == typeof(LogResult))
                {
                    returnResult = true;
                }
                else if (attributeMethod.ReturnType != typeof(void))
                {
                    // A wrong return type or a parameter list is recorded as Fail, but the method
                    // is still invoked below. Calling it with no arguments when parameters exist
                    // throws and is caught as Abort.
                    logResultManager.Fail(attributeMethod.ToString() + " must have return type of null or LogResult");
                }

                int parameterCount = attributeMethod.GetParameters().Length;

                if (parameterCount != 0)
                {
                    logResultManager.Fail(attributeMethod.ToString() + " should not take any parameters");
                }

                try
                {
                    if (returnResult)
                    {
                        // Only LogResult-returning methods contribute their return value. Void
                        // methods add nothing unless they throw.
                        logResultManager.Add(null , (LogResult)attributeMethod.Invoke(testSuite, null));
                        continue;
                    }
                    else
                    {
                        GlobalLogger.AddComment("Invoking {0} Method {1}",attribType , attributeMethod.Name);
                        attributeMethod.Invoke(testSuite, null);
                        GlobalLogger.AddComment("{0} Method {1} Complete", attribType, attributeMethod.Name);
                    }
                }
                catch (Exception exception)
                {
                    testEventWatcher.SendException(attributeMethod, exception);
                    string message = string.Format("Exception in {0} method \"{1}\"",
                                                    attribType, attributeMethod.Name);
                    TestHarness.LogException(exception,
                                            "Exception in {0} method {1}:", attribType, attributeMethod.Name);
                    logResultManager.Add(message, LogResult.Abort);
                    continue;
                }
            }
            return logResultManager.Summary;
        }

        private LogResult CallInitMethod(MethodInfo method)
        {
            return CallAttributeMethodByType(method, typeof(TestCaseInitAttribute));
        }

        private LogResult CallCleanUpMethod(MethodInfo method)
        {
            return CallAttributeMethodByType(method, typeof(TestCaseCleanupAttribute));
        }

        //********************************************************
        /// <summary>
        /// Calls Begin() on testSuite
        /// </summary>
        /// <returns>returns StopReason.SuiteAbort if an exception is thrown in this method</returns>
        private StopReason Begin()
        {
            // Returns DontStop when the suite was created and its Begin, if enabled, did not
            // throw, and SuiteAbort otherwise.
            StopReason stop = StopReason.DontStop;

            try
            {
                testSuite = CreateTestSuite();
            }
            catch (Exception exception)
            {
                // bail if we can't even create the suite
                stop = StopReason.SuiteAbort;
                TestHarness.LogException(exception, "Exception loading {0}:", testSuiteManager.TestSuiteType.Name);
            }

            if (stop != StopReason.SuiteAbort)
            {
                // The watcher is told the suite began even if its Begin then throws, so End's
                // EndTestSuite call pairs with it.
                testEventWatcher.BeginTestSuite(testSuite);

                try
                {
                    GlobalLogger.AddComment("Executing TestSuite {0}", testSuite.GetType().Name);
                    if (!testRunInfo.DisableSuiteBegin)
                    {
                        testSuite.Begin();
                    }
                }
                catch (Exception exception)
                {
                    stop = StopReason.SuiteAbort;
                    TestHarness.LogException(exception, "Exception in {0}.Begin():", testSuite.GetType().Name);
                    MethodInfo method = testSuite.GetType().GetMethod("Begin");
                    testEventWatcher.SendException(method, exception);
                }
            }

            return stop;
        }

        //********************************************************
        /// <summary>
        /// Calls End() on testSuite
        /// </summary>
        private void End()
        {
            // Nothing to end when no suite instance was ever created.
            if (testSuite == null)
            {
                return;
            }

            try
            {
                if (!testRunInfo.DisableSuiteEnd)
                {
                    testSuite.End();
                }
            }
            catch (Exception exception)
            {
                TestHarness.LogException(exception, "Exception in {0}.End()", testSuite.GetType().Name);
                MethodInfo method = testSuite.GetType().GetMethod("End");
                testEventWatcher.SendException(method, exception);
            }

            // Notifies the watcher even when the suite's End threw or was disabled.
            testEventWatcher.EndTestSuite(testSuite);
            GlobalLogger.AddComment("Finished TestSuite {0}", testSuite.GetType().Name);
        }


        #endregion

        #region enums
        /// <summary>
        /// Why ExecuteTests stopped. DontStop, the zero value, means no stop condition was hit.
        /// </summary>
        public enum StopReason
        {
            DontStop = 0,
            TimedOut,
            AssemblyAbort,
            StopEvent,
            SuiteAbort,
        }
        #endregion


    }
}

/*
 * Relays test lifecycle notifications to outside subscribers. Internal methods raise the public
 * events for the start and end of a run, a suite and a test case, and for exceptions. Each raise
 * is skipped when nothing is subscribed.
 */
namespace Microsoft.MobileDevices.TuxNet.Core
{
    using System;
    using System.Reflection;
	using Microsoft.WindowsCE.Logging;

    public class TestEventWatcher
    {
        /// <summary>
        /// The constructor is internal, so only code in this assembly can create a watcher; other
        /// code can only subscribe to the events of an existing instance.
        /// </summary>
        internal TestEventWatcher() {}

        public event BeginTestRunHandler    OnBeginTestRun;
        public event EndTestRunHandler      OnEndTestRun;
        public event BeginTestSuiteHandler  OnBeginTestSuite;
        public event EndTestSuiteHandler    OnEndTestSuite;
        public event BeginTestCaseHandler   OnBeginTestCase;
        public event EndTestCaseHandler     OnEndTestCase;
        public event ExceptionHandler       OnException;

        public delegate void BeginTestRunHandler(Assembly assembly);
        public delegate void EndTestRunHandler(Assembly assembly);
        public delegate void BeginTestSuiteHandler(ITestSuite suite);
        public delegate void EndTestSuiteHandler(ITestSuite suite);
        public delegate void BeginTestCaseHandler(MethodInfo method);
        /// <summary>
        /// The end-of-test notification also carries the LogResult recorded for the method, so
        /// subscribers see the outcome as well as which test finished.
        /// </summary>
        public delegate void EndTestCaseHandler(MethodInfo method, LogResult testResult);
        public delegate void ExceptionHandler(MethodInfo method, Exception e);

        internal void BeginTestRun(Assembly assembly)
        {
            // An event with no subscribers is null, so this check avoids a NullReferenceException;
            // every raise method below uses the same pattern.
            if (OnBeginTestRun != null)
                OnBeginTestRun(assembly);
        }

        internal void EndTestRun(Assembly assembly)
        {
            if (OnEndTestRun != null)
                OnEndTestRun(assembly);
        }

        internal void BeginTestSuite(ITestSuite suite)
        {
            if (OnBeginTestSuite != null)
                OnBeginTestSuite(suite);
        }

        internal void EndTestSuite(ITestSuite suite)
        {
            if (OnEndTestSuite != null)
                OnEndTestSuite(suite);
        }

        internal void BeginTestCase(MethodInfo method)
        {
            if (OnBeginTestCase != null)
                OnBeginTestCase(method);
        }

        internal void EndTestCase(MethodInfo method, LogResult testResult)
        {
            if (OnEndTestCase != null)
                OnEndTestCase(method, testResult);
        }

        /// <summary>
        /// Handlers receive the failing test method together with the exception.
        /// </summary>
        internal void SendException(MethodInfo method, Exception e)
        {
            if (OnException != null)
                OnException(method, e);
        }
    }
}

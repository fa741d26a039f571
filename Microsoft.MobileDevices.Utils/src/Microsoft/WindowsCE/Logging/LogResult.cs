using System;
using System.Collections;
using System.Diagnostics;
using System.IO;
using Microsoft.MobileDevices.Utils;

namespace Microsoft.WindowsCE.Logging
{
    /// <summary>
    /// The result of a test or a test step, in order of gravity: the later, the graver.
    /// </summary>
    public enum LogResult
    {
        Pass = 0,
        Unknown,
        Inconclusive,
        Skip,
        Fail,
        Abort,
        Error,
    }

    /// <summary>
    /// Collects the results of a test's steps; Summary is the gravest of them, Pass when none was added.
    /// </summary>
    public class LogResultManager
    {
        private ArrayList results = new ArrayList();
        private bool breakOnFail;

        public bool BreakOnFail { get { return breakOnFail; } set { breakOnFail = value; } }

        public void Add(string message, LogResult result)
        {
            if (message != null)
                GlobalLogger.AddComment("{0}: {1}", result, message);
            results.Add(result);
            if (breakOnFail && result == LogResult.Fail && Debugger.IsAttached)
                Debugger.Break();
        }

        public void Fail(string message)
        {
            Add(message, LogResult.Fail);
        }

        public void Clear()
        {
            results.Clear();
        }

        public LogResult Summary
        {
            get
            {
                LogResult summary = LogResult.Pass;
                foreach (LogResult result in results)
                {
                    if (result > summary)
                        summary = result;
                }
                return summary;
            }
        }
    }

    /// <summary>
    /// The results of the test that runs now.
    /// </summary>
    public sealed class GlobalLogResultManager
    {
        private static LogResultManager results = new LogResultManager();

        private GlobalLogResultManager() { }

        public static LogResultManager Results { get { return results; } }
    }

    /// <summary>
    /// Marks a step of a test in the log from its creation to its disposal.
    /// </summary>
    public class TestStep : IDisposable
    {
        private string name;

        public TestStep(string name)
        {
            this.name = name;
            GlobalLogger.AddComment(GlobalLogger.VerboseLevel.Debug, "Begin step: {0}", name);
        }

        public void Dispose()
        {
            GlobalLogger.AddComment(GlobalLogger.VerboseLevel.Debug, "End step: {0}", name);
        }
    }

    /// <summary>
    /// Thrown by a test that skips itself: the reason is added to the current results as Skip.
    /// </summary>
    public class TestSkippedException : Exception
    {
        public TestSkippedException(string reason) : base(reason)
        {
            GlobalLogResultManager.Results.Add(reason, LogResult.Skip);
        }
    }

    public sealed class DebugStreamLogger
    {
        private DebugStreamLogger() { }

        public static void OutputDebugString(string message)
        {
            Trace.WriteLine(message);
        }
    }

    public sealed class LogUtils
    {
        private LogUtils() { }

        /// <summary>
        /// The folder that the test's files are released to: the folder of this library.
        /// </summary>
        public static string VirtualRelease { get { return Misc.GetAppFolder(); } }
    }
}

using System;
using System.IO;
using System.Text;
using Microsoft.WindowsCE.Logging;

namespace Microsoft.MobileDevices.Utils
{
	/// <summary>
	/// The log of a test run: every line goes to the console and is appended to the file
	/// Path\FileName.log, which is opened on the first line written.
	/// </summary>
	public sealed class LoggerServer
	{
		private static string path = Microsoft.WindowsCE.Logging.LogUtils.VirtualRelease;
		private static string fileName = "results";
		private static bool timeStamp = true;
		private static GlobalLogger.VerboseLevel level = GlobalLogger.VerboseLevel.Debug;
		private static StreamWriter writer;
		private static Format logFormat = new Format();

		private LoggerServer() { }

		/// <summary>
		/// The folder of the log file; the next line goes to the file in the new folder.
		/// </summary>
		public static string Path { get { return path; } set { Close(); path = value; } }

		/// <summary>
		/// The name of the log file; ".log" is added when it has no extension.
		/// </summary>
		public static string FileName { get { return fileName; } set { Close(); fileName = value; } }

		public static bool TimeStamp { get { return timeStamp; } set { timeStamp = value; } }

		public static GlobalLogger.VerboseLevel Level { get { return level; } set { level = value; } }

		public static Format LogFormat { get { return logFormat; } }

		/// <summary>
		/// The full name of the log file.
		/// </summary>
		internal static string LogFile
		{
			get
			{
				string name = System.IO.Path.HasExtension(fileName) ? fileName : fileName + ".log";
				return System.IO.Path.Combine(path == null || path.Length == 0 ? "." : path, name);
			}
		}

		internal static void WriteLine(string line)
		{
			lock (logFormat)
			{
				if (timeStamp)
					line = DateTime.Now.ToString("HH:mm:ss.fff ") + line;
				Console.WriteLine(line);
				if (writer == null)
				{
					writer = new StreamWriter(new FileStream(LogFile, FileMode.Append, FileAccess.Write, FileShare.ReadWrite), Encoding.UTF8);
					writer.AutoFlush = true;
				}
				writer.WriteLine(line);
			}
		}

		/// <summary>
		/// Closes the log file; a later line opens it again.
		/// </summary>
		public static void Close()
		{
			lock (logFormat)
			{
				if (writer != null)
					writer.Close();
				writer = null;
			}
		}

		/// <summary>
		/// Writes the begin and end of suites and tests and their results, and counts the results.
		/// </summary>
		public class Format
		{
			private string suite;
			private int testId;
			private string testName;
			private int[] counts = new int[Enum.GetValues(typeof(LogResult)).Length];

			internal Format() { }

			public void BeginSuite(string name)
			{
				suite = name;
				Array.Clear(counts, 0, counts.Length);
				WriteLine("*** BEGIN SUITE " + name);
			}

			public void EndSuite()
			{
				StringBuilder summary = new StringBuilder();
				foreach (LogResult result in Enum.GetValues(typeof(LogResult)))
				{
					if (counts[(int)result] > 0)
						summary.AppendFormat(" {0}={1}", result, counts[(int)result]);
				}
				WriteLine("*** END SUITE " + suite + ":" + summary);
			}

			public void BeginTest(int id, string format, params object[] args)
			{
				testId = id;
				testName = string.Format(format, args);
				WriteLine(string.Format("*** BEGIN TEST {0}: {1}", id, testName));
			}

			public void EndTest(LogResult result, string reason)
			{
				counts[(int)result]++;
				WriteLine(string.Format("*** END TEST {0}: {1} = {2}{3}", testId, testName, result, Reason(reason)));
			}

			public void LogTestResult(int id, string name, LogResult result, string reason)
			{
				counts[(int)result]++;
				WriteLine(string.Format("*** TEST {0}: {1} = {2}{3}", id, name, result, Reason(reason)));
			}

			private static string Reason(string reason)
			{
				return reason == null || reason.Length == 0 ? "" : " (" + reason + ")";
			}
		}
	}
}

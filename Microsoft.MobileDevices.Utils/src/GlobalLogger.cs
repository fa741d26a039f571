using System;

namespace Microsoft.MobileDevices.Utils
{
	/// <summary>
	/// Writes comments to the log of LoggerServer, filtered by LoggerServer.Level.
	/// </summary>
	public sealed class GlobalLogger
	{
		public enum VerboseLevel
		{
			Summary = 0,
			Info = 1,
			Detailed = 2,
			Debug = 3,
			Copious = 4,
			Exhaustive = 5,
			Verbose = 6,
		}

		private GlobalLogger() { }

		/// <summary>
		/// Adds a comment at level Info; the format is used as it is when there are no args.
		/// </summary>
		public static void AddComment(string format, params object[] args)
		{
			AddComment(VerboseLevel.Info, format, args);
		}

		public static void AddComment(VerboseLevel level, string format, params object[] args)
		{
			if (level > LoggerServer.Level)
				return;
			string comment = (args == null || args.Length == 0) ? format : string.Format(format, args);
			LoggerServer.WriteLine(comment);
		}
	}
}

using System;
using System.Runtime.InteropServices;
using System.Security.Permissions;

namespace Microsoft.MobileDevices.Utils.CePerf
{
	/// <summary>
	///		Wraps the ceperf lib calls
	/// </summary>
	public class CePerfInterop
	{
		/// <summary>
		/// CePerf flags
		/// </summary>
		protected static uint CEPERF_STORE_RAM			= 0x00000001; 
		protected static uint CEPERF_STORE_FILE			= 0x00000002; 
		protected static uint CEPERF_STORE_CELOG			= 0x00000004; 
		protected static uint CEPERF_STORE_DEBUGOUT		= 0x00000008; 
		protected static uint CEPERF_STORE_REGISTRY		= 0x00000010;
		protected static uint CEPERF_STORE_BINARY		= 0x00001000; 
		protected static uint CEPERF_STORE_TEXT			= 0x00002000; 
		protected static uint CEPERF_STORE_CSV			= 0x00004000; 
		protected static uint CEPERF_STORE_NEWEST		= 0x00010000; 
		protected static uint CEPERF_STORE_OLDEST		= 0x00020000; 
		protected static uint CEPERF_STATUS_RECORDING_ENABLED  = 0x00000001; 
		protected static uint CEPERF_STATUS_RECORDING_DISABLED = 0x00000002; 
		protected static uint CEPERF_STATUS_STORAGE_ENABLED    = 0x00000004; 
		protected static uint CEPERF_STATUS_STORAGE_DISABLED   = 0x00000008; 
		protected static uint INVALID_HANDLE_VALUE			   = 0xFFFFFFFF; 
		
		// Control session flags 
		protected static uint CEPERF_CONTROL_HIERARCHY			= 0x00000001; 
		
		// Flush session flags 
		protected static uint CEPERF_FLUSH_HIERARCHY			= 0x00000001; 
		protected static uint CEPERF_FLUSH_DESCRIPTORS			= 0x00000002; 
		protected static uint CEPERF_FLUSH_DATA				= 0x00000008; 
		protected static uint CEPERF_FLUSH_AND_CLEAR			= 0x00000020; 

		// CePerf structs
		[StructLayout(LayoutKind.Sequential, CharSet=CharSet.Unicode)]
		protected struct CEPERF_SESSION_INFO
		{
			public ushort Version; 
			public ushort Reserved; 
			public uint StorageFlags; 
			public IntPtr StoragePath; 
			public uint DurationFlags; 
			public uint StatisticsFlags; 
			public uint LocalStatisticFlags; 
		}

		/// <summary>
		///		Abstraction over ceperf calls
		/// </summary>
		/// <example>
		///		<code>
		///		uint sessionHandle = CEPERF_INVALID_HANDLE_VALUE;
		///		uint result;
		///		CEPERF_SESSION_INFO sessionInfo = new CEPERF_SESSION_INFO();
		///		sessionInfo.Version = 1;
		///		sessionInfo.StorageFlags = CEPERF_STORE_FILE | CEPERF_STORE_TEXT | CEPERF_STORE_OLDEST;
		///		uint sessionFlags = CEPERF_STATUS_RECORDING_ENABLED | CEPERF_STATUS_STORAGE_ENABLED;
		///		result = CePerfOpenSession(ref sessionHandle, sessionName, sessionFlags, ref sessionInfo);
		///		</code>
		///	</example>
		[DllImport("ceperf")]
		protected static extern uint CePerfOpenSession(ref uint SessionHandle, string SessionName, uint StatusFlags, ref CEPERF_SESSION_INFO SessionInfo); 
		[DllImport("ceperf")]
		protected static extern uint CePerfControlSession(uint SessionHandle, string SessionName, uint ControlFlags, uint StatusFlags,  ref CEPERF_SESSION_INFO SessionInfo); 
		[DllImport("ceperf")]
		protected static extern uint CePerfFlushSession(uint SessionHandle, string SessionName, uint FlushFlags, uint Reserved); 
	}

	/// <summary>
	///		Controls perf logging
	///		(pass null as the logFile parameter to log to the default path, requires Ceperfv.dll)
	/// </summary>
	public class CePerfSession : CePerfInterop
	{		
		/// <summary>
		///		Current log file path
		/// </summary>
		private static string LogFileName;
		/// <summary>
		///		Default log file path
		/// </summary>
		private static string DefaultLogFileName = "\\mddceperf.log";					
		/// <summary>
		///		Enable or disable peformance logging (requires ceperf.dll).  Perf logging is disabled on startup.
		/// </summary>
		///	<param name="sessionName">The log session</param>
		/// <param name="enable">true to enable</param>
		public static void Control(string sessionName, bool enable)
		{
			CePerfSession.Control(sessionName, enable, null);
		}
		/// <summary>
		///		Enable or disable peformance logging (requires ceperf.dll).  Perf logging is disabled on startup.
		/// </summary>
		///	<param name="sessionName">The log session</param>
		/// <param name="enable">true to enable</param>
		/// <param name="logFile">The log file path</param>
		public static void Control(string sessionName, bool enable, string logFile)
		{	
			CePerfInterop.CEPERF_SESSION_INFO sessionInfo = new CePerfInterop.CEPERF_SESSION_INFO();
			uint flags = 0;
			uint result = 0;
			if (null != logFile)
			{
				CePerfSession.LogFileName = logFile;
			} 
			else
			{
				CePerfSession.LogFileName = CePerfSession.DefaultLogFileName;
			}
			sessionInfo.Version = 1;
			sessionInfo.StorageFlags = CePerfInterop.CEPERF_STORE_FILE | CePerfInterop.CEPERF_STORE_TEXT | CePerfInterop.CEPERF_STORE_OLDEST;
			if(enable)
			{
				flags = CePerfInterop.CEPERF_STATUS_RECORDING_ENABLED | CePerfInterop.CEPERF_STATUS_STORAGE_ENABLED;
			}
			else 
			{
				flags = CePerfInterop.CEPERF_STATUS_RECORDING_DISABLED | CePerfInterop.CEPERF_STATUS_STORAGE_DISABLED;
			}

			uint sessionHandle;
			sessionHandle = OpenSession(sessionName);

			// This call require that the full log path be passed 
			unsafe
			{
				fixed (char * p = (CePerfSession.LogFileName + "\0").ToCharArray())
				{
					sessionInfo.StoragePath = new IntPtr(p);
					result = CePerfInterop.CePerfControlSession(sessionHandle, sessionName, CePerfInterop.CEPERF_CONTROL_HIERARCHY, flags, ref sessionInfo);
				}
			}
			if ((0x80000000 == (result & 0x80000000)))
			{
				throw new Exception("Failed to control the CEPERF session");
			}
		}		
		/// <summary>
		///		Flush session
		/// </summary>
		/// <param name="sessionName"></param>
		public static void FlushAndClear(string sessionName, bool flush, bool clear)
		{
			uint result;
			uint reserved = 0;
			uint sessionHandle = 0;
			uint flags = CePerfInterop.CEPERF_FLUSH_HIERARCHY;
			if (flush)
			{
				flags |= CePerfInterop.CEPERF_FLUSH_DESCRIPTORS | CePerfInterop.CEPERF_FLUSH_DATA;
			}
			if (clear)
			{
				flags |= CePerfInterop.CEPERF_FLUSH_AND_CLEAR;
			}
			sessionHandle = OpenSession(sessionName);
			result = CePerfInterop.CePerfFlushSession(sessionHandle, sessionName, flags, reserved);
			if ((0x80000000 == (result & 0x80000000)))
			{
				throw new Exception("Failed to flush the CEPERF session");
			}
		}
		/// <summary>
		///		Open the perf session
		/// </summary>
		/// <param name="sessionName"></param>
		private static uint OpenSession(string sessionName)
		{
			uint sessionHandle = CePerfInterop.INVALID_HANDLE_VALUE;
			uint result = 0;
			string logFileName;

			if (null != CePerfSession.LogFileName)
			{
				logFileName = CePerfSession.LogFileName;
			}
			else
			{
				logFileName = CePerfSession.DefaultLogFileName;
			}
			
			CePerfInterop.CEPERF_SESSION_INFO sessionInfo = new CePerfInterop.CEPERF_SESSION_INFO();			
			sessionInfo.Version = 1;
			sessionInfo.StorageFlags = CePerfInterop.CEPERF_STORE_FILE | CePerfInterop.CEPERF_STORE_TEXT | CePerfInterop.CEPERF_STORE_OLDEST;
			uint flags = CePerfInterop.CEPERF_STATUS_RECORDING_ENABLED | CePerfInterop.CEPERF_STATUS_STORAGE_ENABLED;

			unsafe
			{
				fixed(char * p = (logFileName + "\0").ToCharArray())
				{
					sessionInfo.StoragePath = new IntPtr(p);
					result = (CePerfInterop.CePerfOpenSession(ref sessionHandle, sessionName, flags, ref sessionInfo));
				}
			}
			if ((0x80000000 == (result & 0x80000000)))
			{
				// a failure
				throw new Exception("Failed to open the CEPERF session");
			}
			return (sessionHandle);			
		}
	}
}

/*
 * Wraps a native thread-tracking logger: TTrackerInterop binds the exported entry points and
 * TTrackerSession turns their integer status codes into exceptions. A caller registers to get a
 * session handle, passes that handle to TTLogData for each tagged entry, and ends with
 * TTUnRegister. TTLoggingEnable calls the enable entry point without any handle.
 */
using System;
using System.Runtime.InteropServices;

namespace Microsoft.MobileDevices.Utils.TTracker
{
    internal class TTrackerInterop
    {
        [DllImport(".\\TTracker", EntryPoint="ThrdTrackerRegister", SetLastError=false)]
        internal static extern int TTrackerRegister( ref uint sessionHandle, string logFileName );
        [DllImport( ".\\TTracker", EntryPoint = "ThrdTrackerUnregister" )]
        internal static extern void TTrackerUnregister( uint sessionHandle );
        [DllImport( ".\\TTracker", EntryPoint = "ThrdTrackerLogData" )]
        internal static extern int TTrackerLogData( uint sessionHandle, uint logFlags, string logDataTag );
        [DllImport( ".\\TTracker", EntryPoint = "ThrdTrackerGlobalLoggingEnable" )]
        internal static extern int TTrackerGlobalLoggingEnable( uint enable );
    }

    public class TTrackerSession
    {
        private static string  DefaultLogFileName = "MDPGTTracker.txt";
        private static uint NULL_HANDLE = 0;

        public static uint TTRegisterForLogging( string logFileName )
        {
            // Starts at 0 and is filled by the native register call through the ref parameter; a
            // null logFileName falls back to DefaultLogFileName.
            uint ttrackerHandle = NULL_HANDLE;
             int error_status;
            string fileName;
            if( logFileName != null)
            {
                fileName = logFileName;
            }
            else
            {
                fileName = TTrackerSession.DefaultLogFileName;
            }
            error_status = TTrackerInterop.TTrackerRegister( ref  ttrackerHandle, fileName);
            // Only a negative status counts as failure; zero and positive values return the
            // handle.
            if( error_status < 0 )
            {
                throw new System.Exception( "Failed to Register with TTracker" );
            }
            return ttrackerHandle;
        }

        public static void TTUnRegister( uint ttrackerHandle )
        {
            // The unregister entry point returns no status, so this call has nothing to check or
            // throw.
            TTrackerInterop.TTrackerUnregister( ttrackerHandle );
        }

	    public static void TTLoggingEnable( bool enable ) 
	    {
            int error_status;
		    // The native switch takes an unsigned flag, so true maps to 1 and false to 0.
		    uint flag=0;
		    if( enable )
                flag = 1;

		    error_status = TTrackerInterop.TTrackerGlobalLoggingEnable(flag);
            if( error_status < 0 )
            {
                throw new System.Exception( "Failed to Control Enabling with TTracker" );
            }
	    }

        public static  void TTLogData( uint ttrackerHandle, string logDataTag, TTrackerOptions ttrackerFlag )
	    {
            int error_status;
            uint flags = 0;
            // Flags start at 0, so the OR leaves exactly the option value's numeric bits.
            flags|= ( uint )ttrackerFlag;
            error_status = TTrackerInterop.TTrackerLogData( ttrackerHandle, flags, logDataTag );
            if( error_status < 0 )
            {
                throw new System.Exception( "Failed to Log with TTracker" );
            }
        }
    }
}

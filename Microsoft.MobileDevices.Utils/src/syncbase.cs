/*
 * Base for wrappers around native synchronization handles: subclasses store the handle in the
 * protected field, and this class waits on it and closes it when the object is finalized.
 */
using System;
using System.Runtime.InteropServices;

namespace Microsoft.MobileDevices.Utils
{
	/// <summary>
	/// Base class for synchronization tools that can be used with WaitOne based
	/// on integer handles returned from the OS.
	/// </summary>
    public class SyncBase
	{
		protected const string dllName = "coredll.dll";
		protected const int WAIT_OBJECT_0 = 0;
		protected const int WAIT_TIMEOUT = 258;
		protected const int INFINITE = -1;
		/// <summary>
		/// Zero means no handle; the finalizer skips closing in that case.
		/// </summary>
		protected int handle;

		[DllImport( dllName )]
		protected static extern bool CloseHandle( int hMutex );

		[DllImport( dllName )]
		protected static extern int WaitForSingleObject( int hHandle, int dwMilliseconds );

		~SyncBase()
		{
			if( handle != 0 )
			{
				CloseHandle( handle );
			}
		}

        public bool WaitOne( int milliseconds )
        {
			int result = WaitForSingleObject( handle, milliseconds );
            bool success = true;
            // Signalled returns true and timeout returns false; any other result, including a
            // failed wait, throws InvalidOperationException.
            if( result == WAIT_OBJECT_0 )
            {
                success = true;
            }
            else if( result == WAIT_TIMEOUT )
            {
                success = false;
            }
            else
            {
                throw new System.InvalidOperationException( "WaitForSingleObject returned unknown value: " + result );
            }

            return success;
        }

        public bool WaitOne()
        {
            // INFINITE is -1, which read as an unsigned wait time is the native no-timeout value,
            // so this blocks until the object is signalled.
            return WaitOne( INFINITE );
        }
    }
}

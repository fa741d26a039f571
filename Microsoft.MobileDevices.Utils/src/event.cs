using System;
using System.Runtime.InteropServices;

namespace Microsoft.MobileDevices.Utils
{
    /// <summary>
    /// Wrapper class representing WinCE event.
    /// </summary>
    public class Event : SyncBase
    {
        private const string eventDllName = "qa.dll";

        [ DllImport( SyncBase.dllName ) ]
        static extern int CreateEvent( int lpSecurityAttributes, [ MarshalAs( UnmanagedType.Bool ) ] bool bManualReset, [ MarshalAs( UnmanagedType.Bool ) ] bool bInitialState, string lpName );

	    [ DllImport( Event.eventDllName, EntryPoint = "SetEventEx" ) ]
		static extern bool SetEvent( int handle );

	    [ DllImport( Event.eventDllName, EntryPoint = "ResetEventEx" ) ]
		static extern bool ResetEvent( int handle );

		/// <summary>
		/// Constructor.
		/// </summary>
		/// <param name="name">Event name.</param>
        public Event( string name )
        {
            CreateEvent( true, false, name );
        }

		/// <summary>
		/// Sets the state of the event to signalled
		/// </summary>
		/// <returns></returns>
        public bool SetEvent()
        {
            return SetEvent( handle );
        }

		/// <summary>
		/// Manual resets the state of the event to non-signalled.
		/// </summary>
		/// <returns></returns>
		public bool ResetEvent()
        {
            return ResetEvent( handle );
        }

		private void CreateEvent( bool manualReset, bool initialState, string name )
		{
			handle = CreateEvent( 0, manualReset, initialState, name );
			if( handle == 0 )
			{
				throw new ArgumentException( "Failed to create Event: " + name );
			}
		}
	}
}

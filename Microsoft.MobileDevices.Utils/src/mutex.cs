using System.Runtime.InteropServices;

namespace Microsoft.MobileDevices.Utils
{
    /// <summary>
    /// Wrapper class representing WinCE mutexes. Supports cross process object
    /// communication if a globally names string is used during construction.
    /// </summary>
    public sealed class Mutex : SyncBase
    {
        [ DllImport( SyncBase.dllName ) ]
        static extern int CreateMutex( int lpMutexAttributes, [MarshalAs(UnmanagedType.Bool)] bool InitialOwner, string lpName );

        [ DllImport( SyncBase.dllName ) ]
        static extern bool ReleaseMutex( int hMutex );

        /// <summary>
        /// Constructor
        /// </summary>
        /// <param name="name">Global mutex name.</param>
        public Mutex( string name ) : this( false, name )
        {
        }

        /// <summary>
        /// Constructor.
        /// </summary>
        /// <param name="initialOwner">Indicated if calling thread is the initial owner of the mutex.</param>
        /// <param name="name">Globally unique name for the mutex to support interprocess interactions.</param>
        public Mutex( bool initialOwner, string name )
        {
            handle = CreateMutex( 0, initialOwner, name );
        }

        /// <summary>
        /// Release mutex ownership.
        /// </summary>
        public void ReleaseMutex()
        {
            ReleaseMutex( handle );
        }
    }
}

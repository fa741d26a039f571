/*
 * Exposes native registry helpers as static methods and wraps the key-enumeration calls in an
 * IDisposable enumerator. The enumerator opens a search in its constructor, pulls one subkey name
 * per Next call into its own buffer, and closes the search in Dispose or, if Dispose is not
 * called, in its finalizer. Roots are passed as the predefined HKEY values, available both as
 * static fields and as RegistryHive.
 */
using System;
using System.Runtime.InteropServices;
using System.Text;

namespace Microsoft.MobileDevices.Utils
{
    /// <summary>
    /// Wrapper class for registry functions. 
    /// </summary>
    public class Registry
    {
        /// <summary>
        /// These are mutable static fields rather than constants, so an assignment anywhere changes
        /// them for all later callers; they hold the same values as RegistryHive.
        /// </summary>
        public static uint HKEY_CLASSES_ROOT = 0x80000000;
        public static uint HKEY_CURRENT_USER = 0x80000001;
        public static uint HKEY_LOCAL_MACHINE = 0x80000002;
        public static uint HKEY_USERS = 0x80000003;

        public class RegistryKeyEnumerator : IDisposable
        {
            private uint searchHandle;
            private StringBuilder keyName;

            public RegistryKeyEnumerator( uint hKeyRoot, string ptszSubKey )
            {
                keyName = new StringBuilder( 1024 );
                // A zero search handle means the open failed, which the constructor turns into an
                // exception, so a constructed enumerator holds a nonzero handle.
                searchHandle = RegEnumKeyFirst( hKeyRoot, ptszSubKey );
                if ( searchHandle == 0 )
                {
                    throw new System.Exception( "Enumeration Initialization failed. Key or Subkey does not exist." );
                }
            }

            ~RegistryKeyEnumerator()
            {
                RegEnumKeyClose( searchHandle );
            }

            public void Dispose()
            {
                RegEnumKeyClose( searchHandle );
                // Suppressing finalization after closing keeps the finalizer from closing the same
                // search a second time.
                GC.SuppressFinalize( this );
            }

            public bool Next()
            {
                // Returns false when the native call reports no further subkey; KeyName is empty
                // until Next first fills the buffer, and the 1024-character capacity is the size
                // limit passed to native code.
                return RegEnumKeyNext( searchHandle, keyName, ( uint )keyName.Capacity );
            }

            public String KeyName
            {
                get
                {
                    return keyName.ToString();
                }
            }
        }

        // Enum to represent registry roots
        public enum RegistryHive : uint
        {
            ClassesRoot = 0x80000000,
            CurrentUser = 0x80000001,
            LocalMachine = 0x80000002,
            Users = 0x80000003
        }

    #region Internal interop definitions for registry helper functions in "qa.dll"
        
        /// <summary>
        /// The size argument tells the native helper how much room the caller's builder has, so it
        /// should match the builder's capacity.
        /// </summary>
        [DllImport( ".\\qa.dll" )]
        public static extern bool ReadRegString( uint hkey, string subKey, string valueName, StringBuilder buffer, int size );

        [DllImport( ".\\qa.dll" )]
        public static extern bool WriteRegString( uint hkey, string subKey, string valueName, string data, int size );

        [DllImport( ".\\qa.dll" )]
        public static extern bool ReadRegDword( uint hkey, string subKey, string valueName, ref uint dwordvalue );

        [DllImport( ".\\qa.dll" )]
        public static extern bool WriteRegDword( uint hkey, string subKey, string valueName, ref uint dwordvalue );

        [DllImport( ".\\qa.dll" )]
        public static extern bool CreateRegKey( uint hKeyRoot, string subKey );

        [DllImport( ".\\qa.dll" )]
        public static extern bool DeleteRegKey( uint hKeyRoot, string subKey );

        [DllImportAttribute( ".\\qa.dll", EntryPoint = "RegEnumKeyOpen" )]
        internal static extern uint RegEnumKeyFirst( uint hKeyRoot, string ptszSubKey );

        [DllImportAttribute( ".\\qa.dll" )]
        internal static extern bool RegEnumKeyNext( uint hSearch, StringBuilder buffer, uint bufferCharSize );

        [DllImportAttribute( ".\\qa.dll" )]
        internal static extern bool RegEnumKeyClose( uint hSearch );
    #endregion
    }
}

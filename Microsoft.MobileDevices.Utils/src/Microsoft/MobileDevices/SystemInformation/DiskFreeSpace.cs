using System;
using System.Runtime.InteropServices;

namespace Microsoft.MobileDevices.SystemInformation
{
    /// <summary>
    /// GetDiskFreeSpaceEx() retrieves information about the amount of space available on a disk volume
    /// 
    /// BOOL GetDiskFreeSpaceEx (
    ///   LPCTSTR lpDirectoryName,                 // directory name
    ///   PULARGE_INTEGER lpFreeBytesAvailable,    // bytes available to caller
    ///   PULARGE_INTEGER lpTotalNumberOfBytes,    // bytes on disk
    ///   PULARGE_INTEGER lpTotalNumberOfFreeBytes // free bytes on disk
    /// );
    /// </summary>
    public class DiskFreeSpace
    {
        private const string systemDll = "Coredll.dll";

        private ulong freeBytesAvailable;
        private ulong totalNumberOfBytes;
        private ulong totalNumberOfFreeBytes ;

        [DllImport ( systemDll )]
        private static extern bool GetDiskFreeSpaceEx( string directoryName, ref ulong freeBytesAvailable, ref ulong TotalNumberOfBytes, ref ulong TotalNumberOfFreeBytes );

        public DiskFreeSpace( string directoryName)
        {
            bool status =  GetDiskFreeSpaceEx( directoryName, ref freeBytesAvailable, ref totalNumberOfBytes, ref totalNumberOfFreeBytes);
            if( !status )
            {
                throw new ArgumentException( string.Format( "Invalid Directory Name {0}", directoryName ), "directoryName" );
            }
        }

        public ulong FreeBytesAvailable
        {
            get { return freeBytesAvailable; }
        }

        public ulong TotalNumberOfBytes
        {
            get{ return totalNumberOfBytes; }
        }

        public ulong TotalNumberOfFreeBytes
        {
            get{ return totalNumberOfFreeBytes; }
        }

    }
}

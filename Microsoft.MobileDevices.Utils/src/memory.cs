/*
 * Exposes the platform memory-status call: the caller passes a MEMORYSTATUS by reference and the
 * native function fills its fields.
 */
using System;
using System.Runtime.InteropServices;  

namespace Microsoft.MobileDevices.Utils
{
	/// <summary>
	/// Wrapper class for platform memory functions.
	/// </summary>
	public class Memory
	{
        /// <summary>
        /// Eight unsigned 32-bit fields laid out in declaration order to match the native
        /// structure, so reordering them would scramble the values returned.
        /// </summary>
        public struct MEMORYSTATUS
        {
            public uint dwLength;
            public uint dwMemoryLoad;
            public uint dwTotalPhys;
            public uint dwAvailPhys;
            public uint dwTotalPageFile;
            public uint dwAvailPageFile;
            public uint dwTotalVirtual;
            public uint dwAvailVirtual; 
        }

        [ DllImport( "coredll.dll" ) ]
        public static extern void GlobalMemoryStatus( ref MEMORYSTATUS lpBuffer );
    }
}

/*
 * Reports identity and locale facts about the running device by calling native helpers and caching
 * each answer in a field on first read. Every property follows the same pattern: test its field
 * for the not-yet-read marker, fill it through a private helper or a native call, then return the
 * cached value. The string helpers fall back to "Unknown" when the native call reports failure, so
 * once a string property has been read it does not call native code again for this instance.
 */
using System;
using System.Runtime.InteropServices;
using System.Text;
namespace Microsoft.WindowsCE
{
    public class DeviceInformation
    {
        public enum CpuType
        { 
            Unknown = 0,
            ARMV4 =  2577,
            x86 = 486
        }
        private const string unknown = "Unknown";
        private string deviceID = null;
        private string language = null;
        private string languageHex = null;
        private string platform = null;
        /// <summary>
        /// Unknown doubles as the not-yet-read marker, so if GetCPU returns 0 the Cpu property
        /// stays Unknown and repeats the native call on every read.
        /// </summary>
        private CpuType cpu = CpuType.Unknown;
        private string name = null;
        private string osBuild = null;

        [ DllImport( ".\\qa.dll" ) ]
        private static extern bool GetDeviceId( byte[] buf );

        [ DllImport( ".\\qa.dll" ) ]
        private static extern int GetCPU();

        [ DllImport( ".\\qa.dll" ) ]
        private static extern bool GetDeviceName( StringBuilder buffer, int length );

        [ DllImport( ".\\qa.dll" ) ]
        private static extern bool GetPlatform( StringBuilder buffer, int length );

        [ DllImport( ".\\qa.dll" ) ]
        private static extern int GetCurrentLCID();

        public string DeviceID
        {
            get
            {
                if ( deviceID == null )
                {
                    deviceID = GetDeviceId();
                }
                return deviceID;
            }
        }

        public string Language
        {
            get
            {
                if ( language == null )
                {
                    language = GetCurrentLCID().ToString();
                }
                return language;
            }
        }

        public string LanguageHex
        {
            get
            {
                if ( languageHex == null )
                {
                    // Formats the same locale id as four uppercase hex digits padded with zeros;
                    // for example 1033 becomes "0409" here while Language gives "1033". Language
                    // and LanguageHex cache separately, so each makes its own native call.
                    languageHex = string.Format( "{0:X4}", GetCurrentLCID() );
                }
                return languageHex;
            }
        }

        public string OSBuild
        {
            get
            {
                if ( osBuild == null )
                {
                    osBuild = Environment.OSVersion.ToString();
                }
                return osBuild;
            }
        }

        public string Platform
        {
            get
            {
                if ( platform == null )
                {
                    platform = GetPlatform();
                }
                return platform;
            }
        }

        public CpuType Cpu
        {
            get
            {
                if ( cpu == CpuType.Unknown )
                {
                    // Enum.ToObject accepts any integer, so a value with no matching member is
                    // kept as that raw number instead of being rejected.
                    cpu = ( CpuType )Enum.ToObject( typeof( CpuType ), GetCPU() );
                }
                return cpu;
            }
        }

        public string Name
        {
            get
            {
                if ( name == null )
                {
                    name = GetDeviceName();
                }
                return name;
            }
        }

        private string GetDeviceId()
        {
            // The native call fills a 16-byte buffer, which is exactly what the Guid constructor
            // requires; on success the id is the Guid's hyphenated 36-character text form.
            byte[] guid = new byte[16];
            string id = unknown;
            if ( GetDeviceId( guid ) )
            {
                Guid myGuid = new Guid( guid );
                id = myGuid.ToString();
            }
            return id;
        }

        private string GetDeviceName()
        {
            // The builder's capacity and the length passed to native code are the same 1000
            // characters, telling the helper how much room it has; GetPlatform below uses the same
            // scheme and the same "Unknown" fallback.
            int MAX_SIZE = 1000;
            StringBuilder name = new StringBuilder( MAX_SIZE );
            string deviceName = unknown;
            if ( GetDeviceName( name, MAX_SIZE ) )
            {
                deviceName = name.ToString();
            }
            return deviceName;
        }

        private string GetPlatform()
        {
            int MAX_SIZE = 1000;
            StringBuilder name = new StringBuilder( MAX_SIZE );
            string platformName = unknown;
            if ( GetPlatform( name, MAX_SIZE ) )
            {
                platformName = name.ToString();
            }
            return platformName;
        }
    }
}

/*
 * Binds one native routine that parses a performance log for a scenario; CharSet.Unicode passes
 * both strings as UTF-16.
 */
using System.Runtime.InteropServices;

namespace Microsoft.MobileDevices.Utils
{
    /// <summary>
    /// All platform performance functions.
    /// </summary>
    public class Perf
    {
        [ DllImport( "pparsedb.dll", CharSet=CharSet.Unicode )]
        public static extern bool ParsePerfLog( string pszScenario, string pszFileName, bool fLogToCSVFiles, bool fLogToDatabase, bool fDisplayResults );	
	}
}

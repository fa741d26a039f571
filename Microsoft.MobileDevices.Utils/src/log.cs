/*
 * Formats text and routes it to a replaceable output delegate, Console.Write by default, and also
 * to the debug output unless DebugOut is false. Every WriteLine, Warning and Error overload builds
 * a format string and funnels into Write, so formatting rules and output targets apply the same
 * way to all of them. Verbose acts as a threshold: leveled messages appear only when their level
 * is at most Verbose.
 */
using System;

namespace Microsoft.MobileDevices.Utils
{
	/// <summary>
	/// A class suitable for alternate usage of console to enable windows forms, logging
	/// to the console and display.
	/// </summary>
	public class Log
	{
        private WriteDelegate wd;
        private int verbose = 0;
        private string prefix = "";
        private bool debugout = true;
        private string newline = "\r\n";

        public Log()
        {
            wd = new WriteDelegate( Console.Write );
        }

        /// <summary>
        /// With false no delegate is assigned, so WD must be set before any write or the delegate
        /// call fails.
        /// </summary>
        public Log( bool UseDefaultChannels )
		{
            if( UseDefaultChannels )
            {
                wd = new WriteDelegate( Console.Write );
            }
		}

        public WriteDelegate WD
        {
            get
            {
                return wd;
            }

            set
            {
                wd = value;
            }
        }

        public int Verbose
        {
            get
            {
                return verbose;
            }

            set
            {
                verbose = value;
            }
        }

        public string Prefix
        {
            get 
            {
                return prefix;
            }

            set
            {
                prefix = value;
            }
        }

        public bool DebugOut
        {
            get
            {
                return debugout;
            }

            set
            {
                debugout = value;
            }
        }

        public void Write( string format, params object[] args )
        {
            // Uses string.Format, so literal braces in format must be doubled and the arguments
            // must match the placeholders.
            string s = string.Format( format, args );
            wd( s );
            if( debugout )
            {
                System.Diagnostics.Debug.Write( s );
            }
        }

        public void WriteLine( string format, params object[] args )
        {
            // The newline is appended to the format before formatting, so every line ends with
            // "\r\n" regardless of platform.
            Write( format + newline, args );
        }

        public void WriteLine( int level, string format, params object[] args )
        {
            // With the default Verbose of 0, level 0 messages show and level 1 is dropped; setting
            // Verbose to 2 lets levels 0 through 2 through.
            if( verbose >= level )
            {
                Write( format + newline, args );
            }
        }

        public void Warning( int level, string format, params object[] args )
        {
            if( verbose >= level )
            {
                Write( "Warning: " + format + newline, args );
            }
        }

        public void Error( string format, params object[] args )
        {
            Write( "Error: " + format + newline, args );
        }

        public delegate void WriteDelegate( string format );
    }
}

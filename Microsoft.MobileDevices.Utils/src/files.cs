using System;
using System.IO;
using System.Text;
using System.Windows.Forms;
using Microsoft.WindowsCE.Logging;

namespace Microsoft.MobileDevices.Utils
{
    /// <summary>
    /// A collection of common file based utilities.
    /// </summary>
    public class Files
    {
        public Files()
        {
        }

        /// <summary>
        /// Convenience method for reading small contents of files (10-15K). Reads the 
        /// entire contents of a file, and returns them as a string object.
        /// 
        /// This method uses ASCII encoding.
        /// </summary>
        /// <param name="filePath">The absolute or relative path to the file to read.</param>
        /// <returns>The contents of the file, or null if failed or the file is empty.</returns>
        public static string ReadTextFile( string filePath )
        {
            StreamReader sr = null;
            string logPath = null;
            string fileContents = null;
            
            try
            {
                try
                {
                    logPath = Path.Combine( LogUtils.VirtualRelease, filePath );
                    sr = new StreamReader( logPath );
                    fileContents = sr.ReadToEnd();
                }
                catch ( Exception ex ) when ( ex is IOException || ex is UnauthorizedAccessException )
                {
                    GlobalLogger.AddComment( "Exception opening file '{0}' for reading: {1}", logPath, ex );
                    try
                    {
                        logPath = @"\" + filePath;
                        GlobalLogger.AddComment( "Trying to read from file '{0}'.", logPath );
                        sr = new StreamReader( logPath );
                        fileContents = sr.ReadToEnd();
                    }
                    catch ( Exception ex2 ) when ( ex2 is IOException || ex2 is UnauthorizedAccessException )
                    {
                        GlobalLogger.AddComment( "Exception opening file '{0}' for reading: {1}", logPath, ex2 );
                    }
                }
            }
            finally
            {
                if ( sr != null )
                {
                    sr.Close();
                }
            }
            return fileContents;
        }

        /// <summary>
        /// Method for writing small contents to files (10K - 15K). Writes the contents
        /// string to the path indicated.
        /// 
        /// This method uses ASCII encoding.
        /// </summary>
        /// <param name="filePath">The absolute or relative path to the file to write.</param>
        /// <param name="fileContents">The string to write to the file.</param>
        /// <returns>True or false indicating if the write succeeded.</returns>
        public static bool WriteTextFile( string filePath, string fileContents )
        {
            return Files.WriteTextFile( filePath, Encoding.ASCII, fileContents );
        }

        /// <summary>
        /// Method for writing small contents to files (10K - 15K). Writes the contents
        /// string to the path indicated.
        /// </summary>
        /// <param name="filePath">The absolute or relative path to the file to write.</param>
        /// <param name="encoding">The encoding of the text to write.</param>
        /// <param name="fileContents">The string to write to the file.</param>
        /// <returns>True or false indicating if the write succeeded.</returns>
        public static bool WriteTextFile( string filePath, Encoding encoding, string fileContents )
        {
            string logPath = null;
            Stream s = null;
            StreamWriter sw = null;
            bool success = true;
            try
            {
                try
                {
                    logPath = Path.Combine( LogUtils.VirtualRelease, filePath );
                    s = new FileStream( logPath, FileMode.Create );
                    sw = new StreamWriter( s, encoding );
                    sw.Write( fileContents );
                }
                catch ( Exception ex ) when ( ex is IOException || ex is UnauthorizedAccessException )
                {
                    GlobalLogger.AddComment( "Exception writing to file '{0}': {1}", logPath, ex );

                    try
                    {
                        logPath = @"\" + filePath;
                        GlobalLogger.AddComment( "Trying to write to file '{0}'.", logPath );
                        s = new FileStream( logPath, FileMode.Create );
                        sw = new StreamWriter( s, encoding );
                        sw.Write( fileContents );
                    }
                    catch ( Exception ex2 ) when ( ex2 is IOException || ex2 is UnauthorizedAccessException )
                    {
                        GlobalLogger.AddComment( "Exception writing {0} to file '{1}': {2}", encoding.ToString(), logPath, ex2 );
                        success = false;
                    }
                }
            }
            finally
            {
                if ( sw != null )
                {
                    sw.Close();
                    s.Close();
                }
            }

            return success;
        }

        public static string GetLineFromFile( string filename, int Line )
        {
            FileStream fs = new FileStream( filename, FileMode.Open, FileAccess.Read );
            StreamReader reader = new StreamReader( fs );

            string currentLine = null;        
            while ( reader.Peek() > -1 && Line-- >= 0 )
            {
                currentLine = reader.ReadLine();
            }

            if ( Line >= 0 )
            {
                currentLine = null;
            }

            reader.Close();
            return currentLine;     
        }

        public static string GetLineFromFileContaining( string filename, string text )
        {
            FileStream fs = new FileStream( filename, FileMode.Open, FileAccess.Read );
            StreamReader reader = new StreamReader( fs );

            string currentLine = null;
            string returnLine = null;
                while ( reader.Peek() > -1 )
            {
                currentLine = reader.ReadLine();
                if ( currentLine.IndexOf( text ) > -1 )
                {
                    returnLine = currentLine;
                    break;
                }
            }

            reader.Close();
            return returnLine;
        }

        public static void CFCopyDirectory( string source, string destination )
        {
            if ( destination[destination.Length-1] != Path.DirectorySeparatorChar )
            {
                destination += Path.DirectorySeparatorChar;
            }
            if ( !Directory.Exists( destination ) )
            {
                Directory.CreateDirectory( destination ); 
            }
            string[] fileSystemEntries = Directory.GetFileSystemEntries( source );
            foreach ( string element in fileSystemEntries )
            {
                if( Directory.Exists( element ) )
                {
                    CFCopyDirectory( element, destination + Path.GetFileName( element ) );
                }
                else
                {
                    File.Copy( element, destination + Path.GetFileName( element ), true );
                }
            }
        }
    }
}

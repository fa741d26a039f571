using System;
using System.IO;
using System.Text;
using System.Runtime.InteropServices;

namespace Microsoft.MobileDevices.Utils
{
	public class CeUtils
	{
        private CeUtils()
		{
		}
        /// <summary>
        /// Finds a file by its display name.
        /// 
        /// It enumerates all sub directories under the given directory and compares all the file names with GetFileDisplayName.
        /// If it found a match, the file name will be returned.
        /// </summary>
        /// <param name="root">directory to start the search in.</param>
        /// <param name="name">display name to look for.</param>
        /// <returns>the full path of the matching file, or an empty string.</returns>
        public static String FindFileByDisplayName(String root, String name)
        {
            String result = String.Empty; ;

            DirectoryInfo di = new DirectoryInfo(root);
            FileInfo[] fis = di.GetFiles();

            foreach (FileInfo fi in fis)
            {
                if (CeUtils.GetFileDisplayName(fi.FullName) == name)
                {
                    result = fi.FullName;
                    break;
                }
            }

            DirectoryInfo[] dis = di.GetDirectories();
            foreach (DirectoryInfo subDi in dis)
            {
                if (result.Length > 0)
                    break;
                result = FindFileByDisplayName(subDi.FullName, name);
            }
            return result;
        }

        /// <summary>
        /// Retrieves the display name of a file or database.
        /// </summary>
        /// <param name="path">string value of the file or database name.</param>
        /// <param name="displayName">buffer to receive the display name.</param>
        /// <param name="displayNameLength">size of the buffer.</param>
        /// <returns>non-zero if the display name was retrieved.</returns>
        [DllImport("qa.dll", CharSet=CharSet.Unicode)]
	    private static extern uint GetFileDisplayName(String path, StringBuilder displayName, int displayNameLength);

        public static String GetFileDisplayName(String path)
        {
            String fileName = String.Empty;

            StringBuilder sb = new StringBuilder(260);
            if (0 != CeUtils.GetFileDisplayName(path, sb, 260))
                fileName = sb.ToString();
            
            return fileName;
        }
	}
}

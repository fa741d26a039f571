using System;
using System.IO;
using System.Text.RegularExpressions;
using Microsoft.WindowsCE.Win32API;

namespace Microsoft.MobileDevices.Utils
{
    public class Network
    {
        /// <remarks>
        /// Creates a local attribute to an externally accessable network shared drive with {@link Win32#WNetAddConnection3(NetResourceType, String, String, String, String) WNetAddConnection3}.
        /// </remarks>
        /// <param name="fullUncPath">The fully qualified path and filename to be mounted to.</param>
        /// <param name="localNetworkDirName">Name of the directory where the network resource will be mounted.</param>
        /// <param name="userName">The user name with which to connect. The format for specifying the username is "DomainName"\"Username".</param>
        /// <param name="password">The password with which to connect.</param>
        /// <returns>The local mount-point combined with the fully qualified path suffix.</returns>
        public static System.String MountNetworkShare(System.String fullUncPath, System.String localNetworkDirName, System.String userName, System.String password)
        {
            System.String returnPath;
            System.String localNetworkSubDirName = GetNetworkSubDirName(localNetworkDirName);
            System.String baseUncPath, uncDelta;
            SplitStringForMounting(fullUncPath, out baseUncPath, out uncDelta);
            Microsoft.WindowsCE.Win32API.Win32.WNetAddConnection3(NetResourceType.RESOURCETYPE_DISK, localNetworkSubDirName, baseUncPath, userName, password);
            returnPath = "\\" + localNetworkDirName + "\\" + localNetworkSubDirName;
            if (uncDelta != null)
                returnPath += "\\" + uncDelta;
            return returnPath;
        }

        /// <remarks>
        /// Determines the base UNC share and the remainder of the string
        /// </remarks>
        /// <param name="fullUncPath">The fully qualified path to be mounted.</param>
        /// <param name="baseUncPath">Retuns the base share mounted in the system.</param>
        /// <param name="uncDelta">Returns the delta of the passed UNC path on the base share.</param>
        private static void  SplitStringForMounting(System.String fullUncPath, out System.String baseUncPath, out System.String uncDelta)
        {
            if (!(new System.Text.RegularExpressions.Regex("^\\\\\\\\[^\\\\]+\\\\[^\\\\]+$")).Match(fullUncPath).Success)
            {
                baseUncPath = System.Text.RegularExpressions.Regex.Replace(fullUncPath, "(\\\\\\\\.*?\\\\.*?)\\\\.*", "$1");
                uncDelta = System.Text.RegularExpressions.Regex.Replace(fullUncPath, "\\\\\\\\.*?\\\\.*?\\\\(.*)", "$1");
            }
            else
            {
                baseUncPath = fullUncPath;
                uncDelta = null;
            }
        }

        /// <remarks>
        /// Returns the appropriate subdirectory name
        /// </remarks>
        /// <returns>
        /// Returns the name of a sub directory in the form mountPointN, unique under the given local network directory.
        /// N is the first number, counting up from 0, for which no such directory exists yet.
        /// </returns>
        private static System.String GetNetworkSubDirName(System.String localNetworkDirName)
        {
            int counter = 0;
            string returnName;
            string localNetworkSubDirName;
            do
            {
                localNetworkSubDirName = "mountPoint" + counter;
                returnName = "\\" + localNetworkDirName + "\\" + localNetworkSubDirName;
                counter++;
            }
            while (Directory.Exists(returnName));

            return(localNetworkSubDirName);
        }
    }
}

/*
 * Saves a screenshot through the native CaptureScreen export and returns the path it was written
 * to. The three public overloads funnel into one: the parameterless one targets ScreenShot.bmp
 * under LogUtils.VirtualRelease, the file overload adds a default RECT, and the last one runs the
 * file name through Misc.GenerateFilename before the native call. A nonzero native result, or a
 * MissingMethodException from the call, is rethrown as the nested CaptureScreenException.
 */
using System;
using System.IO;
using System.Text;
using System.Runtime.InteropServices;
using Microsoft.WindowsCE.Logging;
using Microsoft.WindowsCE.Win32API;

namespace Microsoft.MobileDevices.Utils
{
    public class Capture
    {
        /// <summary>
        /// Used only in the error text; the DllImport attribute spells the DLL name out separately,
        /// so changing one does not change the other.
        /// </summary>
        private const String CaptureAPIdll = "CaptureAPI.dll";
        /// <summary>
        /// Serves as both the message buffer's capacity and the length handed to the native call,
        /// so the two stay in step.
        /// </summary>
        private const int MAX_PATH = 260;
        public class CaptureScreenException : Exception
        {
            public CaptureScreenException(String errorMessage)
                : base(errorMessage)
            {
            }
            public CaptureScreenException(String errorMessage,Exception innerException)
                : base(errorMessage,innerException)
            {
            }
        }
        
         [DllImport("CaptureAPI.dll", EntryPoint="CaptureScreen", CharSet=CharSet.Unicode)]
         private static extern int CaptureScreen(String fileName, ref RECT rectCapture, bool remote, StringBuilder message, int messageLength);


        /// <summary>
        /// Capture the screen
        /// </summary>
        /// <returns>The fuction will return the fully qualified filename in the LogUtils.VirtualRelease directory</returns>
        public static String CaptureScreen()
        {
            return CaptureScreen(Path.Combine(LogUtils.VirtualRelease, "ScreenShot.bmp"));
        }

        /// <param name="file">The fully qualified filename to save the file in VirtualRelease directory</param>
        /// <returns>The fuction will return the fully qualified filename the screen was saved to</returns>
        public static String CaptureScreen(String file)
        {
            return CaptureScreen(file, new RECT());
        }

        public static String CaptureScreen(String file, RECT rect)
        {
            StringBuilder sb = new StringBuilder(MAX_PATH);
            // The name returned to callers is this generated one, not the file argument, while
            // failure messages report the original argument.
            String sFile = Misc.GenerateFilename(file);
            try
            {
                int res = CaptureScreen(sFile, ref rect, false, sb, MAX_PATH);
                if (0 != res)
                {
                    throw new CaptureScreenException(String.Format("CaptureScreen failed, file:{0} rect:{1} message:{2}", file.ToString(), rect.ToString(), sb));
                }
            }
            catch (MissingMethodException e)
            {
                throw new CaptureScreenException(String.Format("CaptureScreen is missing {0}", CaptureAPIdll), e);
            }
            return sFile;
        }
    }
}

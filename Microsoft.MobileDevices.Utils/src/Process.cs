using System;
using System.Text;
using System.Runtime.InteropServices;

using Microsoft.WindowsCE.Win32API;

namespace Microsoft.MobileDevices.Utils {
    public class Process {
        public static int INFINITE {
            get {
                return -1;
            }
        }

        [DllImport(".\\qa.dll", EntryPoint="CreateProcessDebugger")]
		public static extern Process.CPDResult CreateProcessDebug(string lpszImageName, string lpszCmdLine, int timeOut, int idleTime );
        
        [DllImport(".\\qa.dll", EntryPoint="CreateProcessEx")]
        private static extern bool CreateProcessEx([In] string lpszImageName, [In] string lpszCmdLine, [In] bool fWaitForExit, [In] int dwTimeOut);
        
        [DllImport(".\\qa.dll", EntryPoint="CreateProcessExitCode", SetLastError=true)]
        private static extern bool CreateProcessExitCode([In] string lpszImageName, [In] string lpszCmdLine, [In] bool fWaitForExit, [In] int dwTimeOut, [Out] out int dwExitCode);

        public static CPDResult CreateProcessDebug(string cmdLine, int timeOut, int idleTime)
        {
            String[] cmdlineArr = SplitCommandLine(cmdLine);
            return CreateProcessDebug(cmdlineArr[0], cmdlineArr[1], timeOut, idleTime);
        }

        public static CPDResult CreateProcessDebug(string cmdLine)
        {
            return CreateProcessDebug(cmdLine, INFINITE, INFINITE);
        }

        public static void CreateProcess(string cmdline)
        {
            String[] cmdlineArr = SplitCommandLine(cmdline);
            if(!CreateProcessEx(cmdlineArr[0], cmdlineArr[1], false, 0))
            {
                throw new Win32APIException(String.Format("CreateProcess on {0} failed", cmdline));
            }
        }
        /// <summary>
        /// Create a process and wait for it to exit.
        /// </summary>
        /// <param name="cmdline">the command line to run, including full path and arguments</param>      
        public static void CreateProcessWait(string cmdline)
        {
            CreateProcessWait(cmdline, INFINITE);
        }
        /// <summary>
        /// Create a process and wait for it to exit.
        /// </summary>
        /// <param name="cmdline">the command line to run, including full path and arguments</param>
        /// <param name="waittime">the time to wait of the process has not yet exited.</param>
        public static void CreateProcessWait(string cmdline, int waittime)
        {
            String[] cmdlineArr = SplitCommandLine(cmdline);
            if(!CreateProcessEx(cmdlineArr[0], cmdlineArr[1], true, waittime))
            {
                throw new Win32APIException(String.Format("CreateProcessWait on {0} failed", cmdline));
            }
        }
        /// <summary>
        /// Create a process, wait for it to exit, and return the exit code.
        /// </summary>
        /// <param name="cmdline">the command line to run, including full path and arguments</param>
        /// <param name="waittime">the time to wait of the process has not yet exited.</param>
        /// <returns>exit code of the process</returns>
        public static int CreateProcessExitCode(string cmdline, int waittime)
        {
            String[] cmdlineArr = SplitCommandLine(cmdline);
            int exitCode;
            if(!CreateProcessExitCode(cmdlineArr[0], cmdlineArr[1], true, waittime, out exitCode))
            {
                throw new Win32APIException(String.Format("CreateProcessExitCode on {0} failed", cmdline));
            }
            return exitCode;
        }
        /// <summary>
        /// Create a process, wait for it to exit, and return the exit code.
        /// </summary>
        /// <param name="cmdline">the command line to run, including full path and arguments</param>
        /// <returns>exit code of the process</returns>
        public static int CreateProcessExitCode(string cmdline)
        {
            return CreateProcessExitCode(cmdline, INFINITE);
        }

        public enum CPDResult {OK, FAIL, TIMEOUT, HUNG};
        
        private static string[] SplitCommandLine(string cmdline)
        {
            String cmd = cmdline;
            String args = "";

            //if the first character is a quote, look for subsequent quotes
            //the rest is the args
            if ('"' == cmdline[0])
            {
                cmdline = cmdline.Remove(0, 1);
                int quotePos = cmdline.IndexOf('"');
                if (-1 != quotePos)
                {
                    cmd = cmdline.Substring(0, quotePos);
                    args = cmdline.Substring(quotePos+1);
                }
                else
                {
                    throw new ArgumentException("missmatched quotes in string");
                }
            }
            //otherwise look for the first space.
            //the rest is the args
            else
            {
                int spacePos = cmdline.IndexOf(' ');
                if (-1 != spacePos)
                {
                    cmd = cmdline.Substring(0, spacePos);
                    args = cmdline.Substring(spacePos + 1);
                }
            }

            //trim leading whitespace
            args = args.TrimStart();

            string[] retArr = new String[2];
            retArr[0] = cmd;
            retArr[1] = args;
            
            return retArr;            
        }



        [DllImport("coredll.dll")]
        private static extern int GetModuleFileName(int hModule, StringBuilder buffer, int length);

        //gets the current process's name
        public static string GetProcessName()
        {
            int buflen = 1024;
            StringBuilder buf = new StringBuilder(buflen);
            int ret = Process.GetModuleFileName(0, buf, buflen);
            if (0 == ret)
            {
                throw new ArgumentException("GetModuleFileName returned 0");
            }

            return buf.ToString();
        }

    }
}

/*
 * Declares coredll.dll interop for a device: window-message and input-mode constants, two
 * SendMessage imports, and a helper that maps a network share to a local name. The public
 * WNetAddConnection3 fills a private NETRESOURCE, passes it by reference to the private native
 * import of the same name, and turns any nonzero return into a Win32APIException.
 */
using System;
using System.Runtime.InteropServices;

namespace Microsoft.WindowsCE.Win32API
{
    [StructLayout(LayoutKind.Sequential)]
    public struct RECT
    {
        public int left;
        public int top;
        public int right;
        public int bottom;
    }

    public enum WindowMessages : uint
    {
        EM_GetInputMode = 0x00DD,
        EM_SetInputMode = 0x00DE,
    }

    public enum IMEInputMode
    {
        IM_SPELL = 0,
        IM_AMBIG = 1,
        IM_NUMBERS = 2,
    }

    [Flags]
    public enum IMEConversionMode : uint
    {
        IME_CMODE_ALPHANUMERIC = 0x0000,
        IME_CMODE_NATIVE = 0x0001,
        IME_CMODE_KATAKANA = 0x0002,
        IME_CMODE_FULLSHAPE = 0x0008,
        IME_CMODE_ROMAN = 0x0010,
    }

    public enum NetResourceType : uint
    {
        RESOURCETYPE_DISK = 1,
    }

    public class Win32APIException : Exception
    {
        public Win32APIException(string message) : base(message)
        {
        }
    }

    public sealed class Win32
    {
        /// <summary>
        /// Sequential layout with a Unicode CharSet makes the four string fields marshal as
        /// wide-char pointers, matching the W entry point imported below.
        /// </summary>
        [StructLayout(LayoutKind.Sequential, CharSet = CharSet.Unicode)]
        private struct NETRESOURCE
        {
            public uint dwScope;
            public NetResourceType dwType;
            public uint dwDisplayType;
            public uint dwUsage;
            public string lpLocalName;
            public string lpRemoteName;
            public string lpComment;
            public string lpProvider;
        }

        private Win32() { }

        /// <summary>
        /// Both overloads bind the same SendMessageW entry point; this one marshals the bool lParam
        /// as a 4-byte Win32 BOOL, which is the default for bool in platform invoke.
        /// </summary>
        [DllImport("coredll.dll", EntryPoint = "SendMessageW")]
        public static extern int SendMessage(IntPtr hWnd, uint msg, int wParam, bool lParam);

        [DllImport("coredll.dll", EntryPoint = "SendMessageW")]
        public static extern int SendMessage(IntPtr hWnd, uint msg, int wParam, int lParam);

        [DllImport("coredll.dll", EntryPoint = "WNetAddConnection3W", CharSet = CharSet.Unicode, SetLastError = true)]
        private static extern int WNetAddConnection3(IntPtr hwndOwner, ref NETRESOURCE netResource, string password, string userName, uint flags);

        /// <summary>
        /// Connects the local name to the remote share; throws Win32APIException when that fails.
        /// </summary>
        public static void WNetAddConnection3(NetResourceType type, string localName, string remoteName, string user, string password)
        {
            // Fields that are not set keep their defaults: zero for scope, display type and usage,
            // and null for comment and provider.
            NETRESOURCE netResource = new NETRESOURCE();
            netResource.dwType = type;
            netResource.lpLocalName = localName;
            netResource.lpRemoteName = remoteName;
            // No owner window and zero flags; the native order is password before user name, the
            // reverse of the public method's parameters.
            int error = WNetAddConnection3(IntPtr.Zero, ref netResource, password, user, 0);
            // Only the returned code is checked and put in the message; the last error that
            // SetLastError keeps is not read here.
            if (error != 0)
                throw new Win32APIException(String.Format("WNetAddConnection3 of {0} as {1} failed: {2}", remoteName, localName, error));
        }
    }
}

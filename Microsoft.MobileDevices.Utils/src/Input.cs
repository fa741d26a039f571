using System;
using System.Runtime.InteropServices;

using Microsoft.WindowsCE.Win32API;

namespace Microsoft.MobileDevices.Utils
{
	using Win32 = Microsoft.WindowsCE.Win32API.Win32;

	public class Input
	{
		/// <summary>
        /// This function is the underlying call to Win32API.ImmGetConversionStatus.  This method should be obsoleted in the next release
        /// coredll.dll has a Win32API.ImmGetConversionStatus implementation.
        /// </summary>
        [DllImport("coredll.dll")]
        public static extern int ImmGetConversionStatus(
            uint hIMC, 
            ref IMEConversionMode conversion,
            ref uint sentence);

        /// <summary>
        /// This function is the underlying call to Win32API.GetForegroundKeyboardTarget.  This method should be obsoleted in the next release
        /// coredll.dll has a Win32API.GetForegroundKeyboardTarget implementation.
        /// </summary>
        [DllImport("coredll.dll")]
        public static extern IntPtr GetForegroundKeyboardTarget();

         /// <summary>
        /// Returns the current or default input mode of the specifed window
        /// </summary>
        /// <param name="hWnd">Handle of a window on a Smartphone</param>
        /// <param name="currentMode">Set to true to return the current input mode or false to return the default input mode</param>
        /// <returns>Returns the current or default input mode of the specifed window</returns>
        public static IMEInputMode GetInputMode(IntPtr hWnd, bool currentMode)
        {
            if (!DeviceInfo.Device.IsSmartPhone)
            {
                throw new PlatformNotSupportedException("GetInputMode is only supported on Smartphone");
            }

            return (IMEInputMode)(Win32.SendMessage(
                hWnd,
                (uint)WindowMessages.EM_GetInputMode,
                0,
                currentMode) & 0xffff);
        }

        /// <summary>
        /// Allows the application to change the current input mode for a control or for the default input target, whichever currently has input focus
        /// This function is used only on Smartphone
        /// </summary>
        /// <param name="hWnd">Should be 0 to hit the default input target</param>
        /// <param name="inputMode">New input mode</param>
        /// <returns>true if successful, false otherwise</returns>
        public static bool SetInputMode(IntPtr hWnd, IMEInputMode inputMode)
        {
            if (!DeviceInfo.Device.IsSmartPhone)
            {
                throw new PlatformNotSupportedException("SetInputMode is only supported on Smartphone");
            }

            return Convert.ToBoolean(Win32.SendMessage(
                hWnd,
                (uint)WindowMessages.EM_SetInputMode,
                0,
                (int)inputMode));
        }
	}
}

using System;
using Microsoft.MobileDevices.Utils;
using Microsoft.WindowsCE.Datk;

namespace Microsoft.MobileDevices.Tools {
    public partial class Plugin {
        // logs the window tree under window, one window a line, indented by depth;
        // a null window (the missing one was looked for among all windows) dumps
        // every top-level window of the device
        public static void DumpWindow(Control window) {
            if (window == null) {
                GlobalLogger.AddComment("MDPlugin window dump: all top-level windows");
                try {
                    foreach (Control form in new WindowFinder().FindForms(false))
                        DumpWindow(form, 1);
                }
                catch (DatkException e) {
                    GlobalLogger.AddComment("MDPlugin can not list the windows: {0}", e.Message);
                }
                return;
            }
            GlobalLogger.AddComment("MDPlugin window dump of 0x{0:X}", window.Hwnd.ToInt64());
            DumpWindow(window, 1);
        }

        static void DumpWindow(Control window, int depth) {
            GlobalLogger.AddComment("{0}hwnd=0x{1:X} class=\"{2}\" text=\"{3}\" id={4} visible={5}",
                new string(' ', 2 * depth), window.Hwnd.ToInt64(), window.ClassName, window.Text,
                window.ControlID, window.Visible);
            foreach (Control child in window.ControlCollection)
                DumpWindow(child, depth + 1);
        }
    }
}

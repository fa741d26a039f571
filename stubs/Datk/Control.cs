// Stand-in for the maker's DATK toolkit (Microsoft.WindowsCE.Datk, not served): only the members that this suite
// calls. A Control is one window of the device, read from the window-tree file that DATK_WINDOWS names
// (format in WindowFinder.cs).
using System;
using System.Collections;
using System.Drawing;

namespace Microsoft.WindowsCE.Datk
{
    /// <summary>
    /// Window style bits (the Win32 WS_ values).
    /// </summary>
    [Flags]
    public enum WindowStyles : uint
    {
        WS_VISIBLE = 0x10000000
    }

    /// <summary>
    /// One window of the device.
    /// </summary>
    public class Control
    {
        private ArrayList children = new ArrayList();

        internal Control(Control parent, IntPtr hwnd, string className, string text, int controlID,
                         uint style, string processName, int width, int height)
        {
            Parent = parent;
            Hwnd = hwnd;
            ClassName = className;
            Text = text;
            ControlID = controlID;
            Style = style;
            ProcessName = processName;
            ClientRectangle = new Rectangle(0, 0, width, height);
            if (parent != null)
            {
                parent.children.Add(this);
            }
        }

        public IntPtr Hwnd { get; private set; }
        public string ClassName { get; private set; }
        public string Text { get; private set; }
        /// <summary>The control ID; -1 for a window that has none.</summary>
        public int ControlID { get; private set; }
        /// <summary>The full path of the window's process, e.g. \Windows\ctlpnl.exe.</summary>
        public string ProcessName { get; private set; }
        public Rectangle ClientRectangle { get; private set; }
        /// <summary>The parent window; null for a top-level window.</summary>
        public Control Parent { get; private set; }
        internal uint Style { get; private set; }

        /// <summary>The child windows (Control), in z-order.</summary>
        public ArrayList ControlCollection
        {
            get { return children; }
        }

        /// <summary>False when this window or one of its ancestors lacks WS_VISIBLE.</summary>
        public bool Visible
        {
            get { return HasStyle(WindowStyles.WS_VISIBLE) && (Parent == null || Parent.Visible); }
        }

        public bool HasStyle(WindowStyles style)
        {
            return ((WindowStyles)Style & style) == style;
        }

        /// <summary>
        /// The control's label: the text of the static control just before it among its siblings, or null.
        /// </summary>
        internal string Label
        {
            get
            {
                int i = Parent == null ? -1 : Parent.children.IndexOf(this);
                if (i < 1)
                {
                    return null;
                }
                Control before = (Control)Parent.children[i - 1];
                bool isStatic = string.Equals(before.ClassName, ClassNames.Static, StringComparison.OrdinalIgnoreCase)
                    || string.Equals(before.ClassName, ClassNames.TTStatic, StringComparison.OrdinalIgnoreCase);
                return isStatic && before.Text.Length > 0 ? before.Text : null;
            }
        }
    }

    /// <summary>
    /// Tells the kinds of a Button window by its BS_ style (the low four bits).
    /// </summary>
    public static class ButtonBase
    {
        public static bool IsCheckBox(Control control)
        {
            int type = ButtonType(control);
            return type == 2 || type == 3 || type == 5 || type == 6; // BS_(AUTO)CHECKBOX, BS_(AUTO)3STATE
        }

        public static bool IsRadioButton(Control control)
        {
            int type = ButtonType(control);
            return type == 4 || type == 9; // BS_RADIOBUTTON, BS_AUTORADIOBUTTON
        }

        private static int ButtonType(Control control)
        {
            if (!string.Equals(control.ClassName, ClassNames.Button, StringComparison.OrdinalIgnoreCase))
            {
                return -1;
            }
            return (int)(control.Style & 0xF);
        }
    }

    /// <summary>
    /// The device's window classes.
    /// </summary>
    public class ClassNames
    {
        public static string Dialog = "Dialog";
        public static string Static = "static";
        public static string TTStatic = "TTSTATIC";
        public static string Edit = "Edit";
        public static string CapEdit = "CAPEDIT";
        public static string SBEdit = "sbedit";
        public static string ListBox = "ListBox";
        public static string BoxSelect = "BOXSELECT";
        public static string Button = "Button";
        public static string TTButton = "TTBUTTON";
        public static string ComboBox = "combobox";
        public static string DropList = "DropList";
        public static string ListView = "SysListView32";
        public static string TreeView = "SysTreeView32";
        public static string TrackBar = "msctls_trackbar32";
        public static string UpDown = "msctls_updown32";
    }
}

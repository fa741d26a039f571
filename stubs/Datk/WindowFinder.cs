// Stand-in for the maker's DATK toolkit (Microsoft.WindowsCE.Datk, not served): WindowFinder, over the device's
// windows. These come from the window-tree file that the environment variable DATK_WINDOWS names, read afresh at
// each call:
//   <windows active="0x1000">              active: hwnd of the active top-level window (CurrentActiveControl)
//     <window hwnd="0x1000" class="Dialog" text="Owner" process="\Windows\ctlpnl.exe" width="240" height="320">
//       <window hwnd="0x1001" class="static" text="Name:" />
//       <window hwnd="0x1002" class="Edit" id="1001" style="0x50810080" />
//     </window>
//   </windows>
// Numbers are decimal or 0x hex. Defaults: text "", id -1 (none), style 0x10000000 (WS_VISIBLE),
// process that of the parent, width and height 0.
using System;
using System.Collections;
using System.Globalization;
using System.IO;
using System.Xml;

namespace Microsoft.WindowsCE.Datk
{
    /// <summary>
    /// Finds windows by their properties; unset properties (null, ControlID -1, Visible true) match any window.
    /// </summary>
    public class WindowFinder
    {
        public const string WindowsVariable = "DATK_WINDOWS";

        public WindowFinder()
        {
            ControlID = -1;
            Visible = true;
        }

        public string ClassName { get; set; }
        public int ControlID { get; set; }
        public string Text { get; set; }
        /// <summary>The text of the static control just before the window.</summary>
        public string Label { get; set; }
        public string ProcessName { get; set; }
        /// <summary>False: only windows that are not visible.</summary>
        public bool Visible { get; set; }
        /// <summary>What the window's parent must match.</summary>
        public WindowFinder ParentFinder { get; set; }

        /// <summary>The active top-level window, as the window-tree file's root names it.</summary>
        public static Control CurrentActiveControl
        {
            get
            {
                IntPtr active;
                foreach (Control c in Load(out active))
                {
                    if (c.Hwnd == active)
                    {
                        return c;
                    }
                }
                throw new DatkException("The window-tree file names no active window of its own");
            }
        }

        /// <summary>
        /// A finder for the window hwnd: with optimal the fewest properties that find the fewest windows,
        /// else every property the window has. ArgumentException when the device has no such window.
        /// </summary>
        public static WindowFinder BuildFinder(IntPtr hwnd, bool optimal)
        {
            IntPtr active;
            ArrayList all = Load(out active);
            foreach (Control c in all)
            {
                if (c.Hwnd == hwnd)
                {
                    return Build(c, optimal, all);
                }
            }
            throw new ArgumentException("No window has the hwnd " + hwnd, "hwnd");
        }

        /// <summary>Every window that matches; when none and throwIfNone, WindowNotFoundException.</summary>
        public ArrayList FindControls(bool throwIfNone)
        {
            IntPtr active;
            return Find(Load(out active), false, throwIfNone);
        }

        /// <summary>Every top-level window that matches; when none and throwIfNone, WindowNotFoundException.</summary>
        public ArrayList FindForms(bool throwIfNone)
        {
            IntPtr active;
            return Find(Load(out active), true, throwIfNone);
        }

        private ArrayList Find(ArrayList all, bool forms, bool throwIfNone)
        {
            ArrayList found = new ArrayList();
            foreach (Control c in all)
            {
                if ((!forms || c.Parent == null) && Matches(c))
                {
                    found.Add(c);
                }
            }
            if (found.Count == 0 && throwIfNone)
            {
                Control window = ParentFinder == null ? null : (Control)ParentFinder.Find(all, false, true)[0];
                throw new WindowNotFoundException("No window matches the finder", window);
            }
            return found;
        }

        private bool Matches(Control c)
        {
            return (ClassName == null || string.Equals(ClassName, c.ClassName, StringComparison.OrdinalIgnoreCase))
                && (ControlID == -1 || ControlID == c.ControlID)
                && (Text == null || Text == c.Text)
                && (Label == null || Label == c.Label)
                && (ProcessName == null || ProcessName == c.ProcessName)
                && (Visible || !c.Visible)
                && (ParentFinder == null || (c.Parent != null && ParentFinder.Matches(c.Parent)));
        }

        private static WindowFinder Build(Control c, bool optimal, ArrayList all)
        {
            WindowFinder full = new WindowFinder();
            full.ClassName = c.ClassName;
            full.ControlID = c.ControlID;
            full.Text = c.Text.Length > 0 ? c.Text : null;
            full.Label = c.Label;
            full.ProcessName = c.ProcessName.Length > 0 ? c.ProcessName : null;
            full.Visible = c.Visible;
            full.ParentFinder = c.Parent == null ? null : Build(c.Parent, optimal, all);
            if (!optimal)
            {
                return full;
            }
            // The full finder finds the fewest windows; take the smallest set of its properties that finds as few.
            int fewestFound = full.Find(all, false, false).Count;
            WindowFinder best = full;
            int fewestSet = 8;
            for (int mask = 0; mask < 128; mask++)
            {
                int set = 0;
                for (int m = mask; m != 0; m >>= 1)
                {
                    set += m & 1;
                }
                if (set < fewestSet)
                {
                    WindowFinder f = new WindowFinder();
                    if ((mask & 1) != 0) f.ClassName = full.ClassName;
                    if ((mask & 2) != 0) f.ControlID = full.ControlID;
                    if ((mask & 4) != 0) f.Text = full.Text;
                    if ((mask & 8) != 0) f.Label = full.Label;
                    if ((mask & 16) != 0) f.ProcessName = full.ProcessName;
                    if ((mask & 32) != 0) f.Visible = full.Visible;
                    if ((mask & 64) != 0) f.ParentFinder = full.ParentFinder;
                    if (f.Find(all, false, false).Count == fewestFound)
                    {
                        best = f;
                        fewestSet = set;
                    }
                }
            }
            return best;
        }

        /// <summary>Every window of the window-tree file, parents before children.</summary>
        private static ArrayList Load(out IntPtr active)
        {
            string path = Environment.GetEnvironmentVariable(WindowsVariable);
            if (string.IsNullOrEmpty(path))
            {
                throw new DatkException(WindowsVariable + " is not set: it must name the device's window-tree file");
            }
            try
            {
                XmlDocument doc = new XmlDocument();
                doc.Load(path);
                ArrayList all = new ArrayList();
                foreach (XmlElement e in doc.DocumentElement.SelectNodes("window"))
                {
                    Add(all, e, null);
                }
                string a = doc.DocumentElement.GetAttribute("active");
                active = new IntPtr(a.Length > 0 ? Number(a) : 0);
                return all;
            }
            catch (Exception e) when (e is IOException || e is XmlException || e is FormatException
                                      || e is OverflowException || e is UnauthorizedAccessException)
            {
                throw new DatkException("Cannot read the window-tree file " + path + ": " + e.Message, e);
            }
        }

        private static void Add(ArrayList all, XmlElement e, Control parent)
        {
            string process = e.HasAttribute("process") ? e.GetAttribute("process")
                             : parent == null ? "" : parent.ProcessName;
            Control c = new Control(parent, new IntPtr(Number(e.GetAttribute("hwnd"))), e.GetAttribute("class"),
                e.GetAttribute("text"), e.HasAttribute("id") ? Number(e.GetAttribute("id")) : -1,
                e.HasAttribute("style") ? (uint)Number(e.GetAttribute("style")) : (uint)WindowStyles.WS_VISIBLE,
                process, e.HasAttribute("width") ? Number(e.GetAttribute("width")) : 0,
                e.HasAttribute("height") ? Number(e.GetAttribute("height")) : 0);
            all.Add(c);
            foreach (XmlElement child in e.SelectNodes("window"))
            {
                Add(all, child, c);
            }
        }

        private static int Number(string s)
        {
            if (s.StartsWith("0x", StringComparison.OrdinalIgnoreCase))
            {
                return int.Parse(s.Substring(2), NumberStyles.HexNumber, CultureInfo.InvariantCulture);
            }
            return int.Parse(s, CultureInfo.InvariantCulture);
        }
    }
}

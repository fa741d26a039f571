/*
 * Builds RCML files from a window tree with WindowWalker and RcmlWriter, or through RcmlSnap's
 * private Main, then reads each page back as one pipe-joined line. Each test writes the tree into
 * its own folder. Snap writes and rereads out.rcml there, so a second Snap in the same test can
 * rebuild from, or compare against, the first. Rebuild keeps hand-edited names and help from the
 * old file. NoteUnavailableControls adds a comment for each old control no longer written.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Reflection;
using System.Xml;
using Microsoft.MobileDevices.Tools.RcmlBuilder;
using Microsoft.WindowsCE.Datk;
using Xunit;

namespace Microsoft.MobileDevices.Tests
{
    // RcmlSnap and RcmlBuilder over a window tree written here and named by DATK_WINDOWS,
    // which the DATK stand-in reads at each call.
    public class RcmlTests : IDisposable
    {
        // a top-level window with a label and the dialog that RcmlSnap snaps by default; {0}: the dialog's controls
        const string Tree = "<windows active='0x100'><window hwnd='0x100' class='Desktop Frame' process='\\Windows\\poutlook.exe' width='240' height='320'>"
            + "<window hwnd='0x110' class='static' text='Outer' id='50'/>"
            + "<window hwnd='0x200' class='Dialog' text='Edit contact' width='200' height='268'>{0}</window></window></windows>";
        /// <summary>
        /// The two Buttons differ only in style. 0x207 and the GroupBox 0x208 have style '0' and
        /// are not listed, while the Edit inside the GroupBox is listed and marked obscured.
        /// 0x206's class comes out as CONTROL with the CLASS kept.
        /// </summary>
        const string Controls = "<window hwnd='0x201' class='static' text='Name:' id='1000'/>"
            + "<window hwnd='0x202' class='Edit' id='1001'/>"
            + "<window hwnd='0x203' class='Button' text='send mail' id='1002' style='0x10000003'/>"
            + "<window hwnd='0x204' class='Button' text='Home' id='1003' style='0x10000009'/>"
            + "<window hwnd='0x205' class='TTBUTTON' text='OK' id='1'/>"
            + "<window hwnd='0x206' class='Weird' id='1004'/>"
            + "<window hwnd='0x207' class='static' text='Not shown' id='1005' style='0'/>"
            + "<window hwnd='0x208' class='GroupBox' id='1006' style='0'><window hwnd='0x209' class='Edit' id='1007'/></window>"
            + "<window hwnd='0x20a' class='ListBox' text='a list with a text of more than thirty letters' id='1008'/>";

        /// <summary>
        /// One folder per test instance, so out.rcml from another test is never read.
        /// </summary>
        readonly string dir = Path.Combine(Path.GetTempPath(), "rcml-" + Guid.NewGuid().ToString("N"));

        public RcmlTests()
        {
            Directory.CreateDirectory(dir);
            Environment.SetEnvironmentVariable(WindowFinder.WindowsVariable, Path.Combine(dir, "windows.xml"));
        }

        public void Dispose()
        {
            Environment.SetEnvironmentVariable(WindowFinder.WindowsVariable, null);
            Directory.Delete(dir, true);
        }

        /// <summary>
        /// string.Format fills {0} with the controls, placing them inside the dialog 0x200.
        /// </summary>
        void Windows(string controls)
        {
            File.WriteAllText(Path.Combine(dir, "windows.xml"), string.Format(Tree, controls));
        }

        // writes the RCML of the active window's tree and returns its controls, "ELEMENT ID FRIENDLYNAME [CSHELP] [OBSCURED]"
        string Snap(int ancestry, RcmlWriter.Options options)
        {
            WindowWalker walker = new WindowWalker(ancestry);
            RcmlWriter writer = new RcmlWriter(walker.RootControl);
            // Given without an extension, the name becomes out.rcml in dir.
            writer.OutFile = Path.Combine(dir, "out"); // out.rcml
            // InFile is the same file, so options that read an old snapshot read the one the
            // previous Snap wrote.
            writer.InFile = writer.OutFile;
            writer.WriteRcml(walker.RcmlControls, options);
            return Read(writer.OutFile);
        }

        static string Read(string file)
        {
            XmlDocument doc = new XmlDocument();
            doc.Load(file);
            List<string> controls = new List<string>();
            XmlElement page = (XmlElement)doc.SelectSingleNode("/RCML/FORM/PAGE");
            controls.Add("PAGE " + page.GetAttribute("WIDTH") + "x" + page.GetAttribute("HEIGHT"));
            // Selects, in document order, the page's elements that have an ID and the comments
            // written for unavailable controls.
            foreach (XmlNode n in page.SelectNodes("*[@ID]|comment()[starts-with(., 'Unavailable')]"))
            {
                XmlElement e = n as XmlElement;
                // Example: a label with empty CLASS, CSHELP and OBSCURED gives "LABEL  1000
                // NameLabel  "; replacing double spaces and trimming yields "LABEL 1000
                // NameLabel". Comments keep their text as written.
                controls.Add(e == null ? n.Value : (e.Name + " " + e.GetAttribute("CLASS") + " " + e.GetAttribute("ID") + " " + e.GetAttribute("FRIENDLYNAME")
                    + " " + e.GetAttribute("CSHELP") + " " + e.GetAttribute("OBSCURED")).Replace("  ", " ").Trim());
            }
            return string.Join("|", controls);
        }

        static void Edit(string file, string from, string to)
        {
            File.WriteAllText(file, File.ReadAllText(file).Replace(from, to));
        }

        [Fact]
        public void RcmlSnapKeepsHandEditsAndNotesRemovedControls()
        {
            Windows(Controls);
            string cwd = Environment.CurrentDirectory;
            Environment.CurrentDirectory = dir; // a path that starts with '/' would be a switch to CommandLine
            try
            {
                // RcmlSnap's Main is private, so it is found by reflection.
                MethodInfo main = Assembly.Load("RcmlSnap").GetType("Microsoft.MobileDevices.Tools.RcmlSnap").GetMethod("Main", BindingFlags.Static | BindingFlags.NonPublic);
                main.Invoke(null, new object[] { new string[] { "-silent", "-filename", "snap", "-appname", "App" } });
                Assert.Contains("APPNAME=\"App\"", File.ReadAllText(Path.Combine(dir, "snap.rcml")));
                // This is a hand edit between runs; the second run must keep "Ok" for the OK
                // button.
                Edit(Path.Combine(dir, "snap.rcml"), "FRIENDLYNAME=\"OKButton\"", "FRIENDLYNAME=\"Ok\"");
                // The second run finds 0x206 gone, so its old entry ends the page as an
                // Unavailable comment.
                Windows(Controls.Replace("<window hwnd='0x206' class='Weird' id='1004'/>", ""));
                main.Invoke(null, new object[] { new string[] { "-silent", "-filename", "snap", "-appname", "App" } });
                string snap = Read(Path.Combine(dir, "snap.rcml"));
                Assert.Contains("|BUTTON 1 Ok|", snap);
                Assert.EndsWith("|Unavailable control: <CONTROL CLASS=\"Weird\" ID=\"1004\" TEXT=\"\" FRIENDLYNAME=\"TODORenameThis\" CSHELP=\"\" />", snap);
            }
            finally
            {
                Environment.CurrentDirectory = cwd;
            }
        }

        [Fact]
        public void InnermostDialogMapsClassesAndNamesControls()
        {
            // The outer label 0x110 lies outside the innermost dialog and is left out. A friendly
            // name is the text without spaces or the colon, shortened when long, plus a suffix for
            // the kind. A control with no text gets a generic name such as TextBox.
            Windows(Controls);
            Assert.Equal("PAGE 200x268|LABEL 1000 NameLabel|EDIT 1001 TextBox|CHECKBOX 1002 SendmailCheckBox|RADIOBUTTON 1003 HomeRadioButton"
                + "|BUTTON 1 OKButton|CONTROL Weird 1004 TODORenameThis|EDIT 1007 TextBox true|LISTBOX 1008 AlistwithatextofmorethanListBox",
                Snap(WindowWalker.InnermostAncestry, RcmlWriter.Options.None));
        }

        [Fact]
        public void AncestryChoosesTheRoot()
        {
            // Here 0x200 holds a label and a nested dialog 0x300. Innermost is therefore 0x300 and
            // one level up is 0x200. Five levels goes past the top and stops at 0x100, as
            // OutermostAncestry does.
            Windows("<window hwnd='0x201' class='static' text='Name:' id='1000'/>"
                + "<window hwnd='0x300' class='Dialog' text='Pick' width='100' height='50'><window hwnd='0x301' class='Button' text='Cancel' id='2'/></window>");
            Assert.Equal("PAGE 100x50|BUTTON 2 CancelButton", Snap(WindowWalker.InnermostAncestry, RcmlWriter.Options.None));
            Assert.Equal("PAGE 200x268|LABEL 1000 NameLabel", Snap(1, RcmlWriter.Options.None));
            Assert.Equal("PAGE 240x320|LABEL 50 OuterLabel", Snap(5, RcmlWriter.Options.None));
            Assert.Equal("PAGE 240x320|LABEL 50 OuterLabel", Snap(WindowWalker.OutermostAncestry, RcmlWriter.Options.None));
            // EntireTree lists every window, with nested dialogs as CONTROL Dialog and ID -1; the
            // other choices list only the root's own controls.
            Assert.Equal("PAGE 240x320|LABEL 50 OuterLabel|CONTROL Dialog -1 EditcontactTODORenameThis|LABEL 1000 NameLabel"
                + "|CONTROL Dialog -1 PickTODORenameThis|BUTTON 2 CancelButton", Snap(WindowWalker.EntireTree, RcmlWriter.Options.None));
            Assert.Throws<InvalidOperationException>(() => Snap(-3, RcmlWriter.Options.None));
        }

        [Fact]
        public void RebuildRereadsNamesAndHelpFromThePage()
        {
            Windows(Controls);
            // This first snapshot is what the Rebuild call below reads back from out.rcml.
            Snap(0, RcmlWriter.Options.None);
            // The friendly name and help of 1001 are changed by hand.
            Edit(Path.Combine(dir, "out.rcml"), "ID=\"1001\" TEXT=\"\" FRIENDLYNAME=\"TextBox\" CSHELP=\"\"", "ID=\"1001\" TEXT=\"\" FRIENDLYNAME=\"NameBox\" CSHELP=\"The name\"");
            // 1004 is now hidden, and with Rebuild alone it is dropped without a note.
            Windows(Controls.Replace("id='1004'/>", "id='1004' style='0'/>"));
            Assert.Equal("PAGE 200x268|LABEL 1000 NameLabel|EDIT 1001 NameBox The name|CHECKBOX 1002 SendmailCheckBox|RADIOBUTTON 1003 HomeRadioButton"
                + "|BUTTON 1 OKButton|EDIT 1007 TextBox true|LISTBOX 1008 AlistwithatextofmorethanListBox",
                Snap(0, RcmlWriter.Options.Rebuild));
        }

        [Fact]
        public void NoteUnavailableControlsNotesTheOldControlsThatAreNotWritten()
        {
            // The text holds "--" to show how it is written into an XML comment.
            Windows(Controls.Replace("text='Name:'", "text='-- a --'"));
            Snap(0, RcmlWriter.Options.None);
            // 1000 is gone, 1004 lost WS_VISIBLE: both are noted, as comments that must not hold "--"
            Windows(Controls.Replace("<window hwnd='0x201' class='static' text='Name:' id='1000'/>", "").Replace("id='1004'/>", "id='1004' style='0'/>"));
            // XML forbids "--" inside a comment, so each pair is written with a space between the
            // dashes.
            Assert.EndsWith("|LISTBOX 1008 AlistwithatextofmorethanListBox"
                + "|Unavailable control: <LABEL ID=\"1000\" TEXT=\"- - a - -\" FRIENDLYNAME=\"- -a- -Label\" CSHELP=\"\" />"
                + "|Unavailable control: <CONTROL CLASS=\"Weird\" ID=\"1004\" TEXT=\"\" FRIENDLYNAME=\"TODORenameThis\" CSHELP=\"\" />",
                Snap(0, RcmlWriter.Options.NoteUnavailableControls));
        }

        [Fact]
        public void RebuildNeedsTheOldFile()
        {
            Windows(Controls);
            // The fresh folder has no out.rcml to rebuild from.
            Assert.Throws<InvalidOperationException>(() => Snap(0, RcmlWriter.Options.Rebuild));
        }

        [Fact]
        public void OutFileNameComesFromProcessAndClassWhenNotGiven()
        {
            Windows(Controls);
            RcmlWriter writer = new RcmlWriter(new WindowWalker(WindowWalker.OutermostAncestry).RootControl);
            // An empty name makes the writer build one from the process file name and the root's
            // class without its space, ending in ".RCML"; a given name gets ".rcml".
            writer.OutFile = "";
            Assert.Equal("poutlook.exeDesktopFrame.RCML", writer.OutFile);
            writer.OutFile = "name";
            Assert.Equal("name.rcml", writer.OutFile);
        }
    }
}

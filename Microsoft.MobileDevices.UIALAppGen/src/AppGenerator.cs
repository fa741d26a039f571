/*
 * Generates one C# source file that wraps an abstraction-layer application's dialogs. Main checks
 * arguments and calls CreateApp, which parses every .cs file of a folder into a DialogData, keeps
 * those whose tag and namespace yield a friendly name, app and project, and writes AssemblyInfo.cs
 * from resources when missing. WriteFile then emits an application class with a launcher and
 * lazily recreated dialog properties, plus a test suite whose one BVT test verifies each dialog's
 * controls. The main window class name is static state shared by all DialogData instances, given
 * on the command line or found by scanning.
 */
using System;
using System.Text;
using System.IO;
using System.Text.RegularExpressions;
using System.Collections;

namespace Microsoft.MobileDevices.UIALAppGen
{
    /// <summary>
    /// Names read from one .cs file; later matching lines overwrite earlier ones, and the file is
    /// valid only when all three names are non-empty.
    /// </summary>
    public class DialogData
    {
        //---------------------------------------------------
        //---------------------------------------------------
        //
        // Keep track of the names of stuff
        //
        private string friendly = null;
        private string app = null;
        private string project = null;
        private bool valid = false;

        //---------------------------------------------------
        //---------------------------------------------------
        //
        // Public intefaces
        //
        public bool IsValid { get { return valid; } }
        public string App { get { return app; } }
        /// <summary>
        /// App "Inbox" gives AppApp "InboxApp" and AppIdn "InboxIdn"; friendly "Compose" gives
        /// Dialog "ComposeDialog" and DialogIdn "ComposeDialogIdn".
        /// </summary>
        public string AppApp { get { return app + "App"; } }
        public string AppIdn { get { return app + "Idn"; } }
        public string Project { get { return project; } }
        public string DialogIdn { get { return friendly + "DialogIdn"; } }
        public string Dialog { get { return friendly + "Dialog"; } }

        //---------------------------------------------------
        //---------------------------------------------------
        //
        // Find main wnd dialog class file name?
        //
        static public bool FindMainWndDialogName = true;
        /// <summary>
        /// Static, so one name is shared by every file scanned in the process and is not reset
        /// between CreateApp calls.
        /// </summary>
        static private string mainWndDialogName = null;
        static public string MainWndDialogName
        {
            get { return mainWndDialogName; }
            set { mainWndDialogName = value; }
        }

        //---------------------------------------------------
        //---------------------------------------------------
        //
        // New from a .cs file
        //
        public DialogData( string file ) { LoadCSFile( file ); }

        //---------------------------------------------------
        //---------------------------------------------------
        //
        // Extract from a line
        //
        public void Extract( string line, string regex, ref string var )
        {
            // Only the first capture group is kept, and var keeps its value when the line does not
            // match, so a value found earlier survives later lines.
            Match m = Regex.Match(line, regex);
            if (m.Success)
            {
                var = m.Groups[1].Value;
            }
        }

        //---------------------------------------------------
        //---------------------------------------------------
        //
        // Load a .cs file and extract info
        //
        public void LoadCSFile( string file )
        {
            StreamReader r = new StreamReader(file);
            string rdata = r.ReadToEnd();
            r.Close();
            // Splitting on '\n' leaves any trailing '\r' on each line, which the \s patterns treat
            // as whitespace.
            string[] lines = rdata.Split('\n');

            foreach (string line in lines)
            {
                // A tag line such as "//@FRIENDLY:Compose" sets friendly to "Compose"; the value
                // stops at the first whitespace.
                Extract(line, @"//@FRIENDLY:(\S+)", ref friendly);

                if (FindMainWndDialogName == true)
                {
                    string mwd = null;
                    // Captures a name ending in MainDialog from a line such as "    public class
                    // InboxMainDialog : Dialog"; a second match in any scanned file, even the same
                    // one, throws, unless a name given on the command line turned this scan off.
                    Extract( line, @"\s+public\s+class* (.*MainDialog)\s+.*", ref mwd );
                    if ((mwd != null) && (mainWndDialogName != null))
                    {
                        throw new UIALException("found a second main window dialog, only one allowed!");
                    }
                    if ((mwd != null) && (mainWndDialogName == null))
                    {
                        mainWndDialogName = mwd;
                    }
                }

                // For "namespace Microsoft.MobileDevices.AbstractionLayer.Inbox.PocketPC" the
                // first pattern sets project to "PocketPC" and the second sets app to "Inbox".
                Extract(line, @"namespace Microsoft\.MobileDevices\.AbstractionLayer\.\w+\.(\w+)\s*", ref project);
                Extract(line, @"namespace Microsoft\.MobileDevices\.AbstractionLayer\.(\w+)\.\w+\s*", ref app);
            }

            // Files lacking any name stay invalid and are skipped by CreateApp, though their main
            // dialog scan above still counts.
            if ((project != null) && (project != "") && (app != null) && (app != "") && (friendly != null) && (friendly != ""))
            {
                valid = true;
            }
        }
    }

    public class UIALException : Exception
    {
        public UIALException(string msg) : base(msg) { }
    }
    
    class AppGenerator
    {
        //---------------------------------------------------
        //---------------------------------------------------
        //
        // Lower case first char of a string (for readability in the output file)
        //
        static public string FirstLowerCase(string str)
        {
            // Lowers only the first character, so "ComposeDialog" becomes the backing field name
            // "composeDialog"; an empty string comes back unchanged and null throws when Length is
            // read.
            string r = str;
            if (str.Length == 1) 
            {
                r = str.ToLower();
            }
            else if (str.Length > 1)
            {
                r = str.Substring(0,1).ToLower() + str.Substring(1,str.Length-1);
            }

            return r;
        }

        //---------------------------------------------------
        //---------------------------------------------------
        //
        // Write output (.cs) file data out
        //
        static public void WriteFile( string path, string name, DialogData[] datas )
        {
            // Both checks run before the output file is opened, so a failing run leaves any
            // existing output untouched.
            if (datas.Length == 0) { throw new UIALException("No .cs files found that were in a recognizable format.\nMake sure the identifier tags at the top of the .cs documents are correct.\n"); }
            if (DialogData.MainWndDialogName == null) { throw new UIALException("No class named *MainDialog found; give the main window class name.\n"); }

            // Created relative to the current directory, not path, replacing any existing file.
            StreamWriter     w = new StreamWriter(name);
            w.WriteLine("using System;");
            w.WriteLine("using System.Data;");
            w.WriteLine("using Microsoft.MobileDevices.Harness;");
            w.WriteLine("using Logging = Microsoft.WindowsCE.Logging;");
            w.WriteLine("using Logger = Microsoft.MobileDevices.Utils.GlobalLogger;");
            w.WriteLine("using Mtk   = Microsoft.MobileDevices.MobilityToolKit;");
            w.WriteLine();
            // Namespace, application class and test suite names all come from the first valid file
            // only.
            w.WriteLine("namespace Microsoft.MobileDevices.AbstractionLayer." + datas[0].App + "." + datas[0].Project);
            w.WriteLine("{");
            w.WriteLine("public class " + datas[0].AppApp);
            w.WriteLine("{");
            w.WriteLine("public static readonly Mtk.IdnString " + datas[0].AppIdn + "     = new Mtk.IdnString(\"outres.dll\", \"unknown\");");
            w.WriteLine("public static readonly Mtk.IdnString " + datas[0].App + "MainIdn = new Mtk.IdnString(\"outres.dll\", \"unknown\");");

            w.WriteLine();
            w.WriteLine("static " + datas[0].AppApp + "()\n{\n}");
            w.WriteLine();
            w.WriteLine("public static void Launch()");
            w.WriteLine("{");
            w.WriteLine("Mtk.PocketPC.ApplicationManager.LaunchApplication(" + datas[0].AppIdn + ");");
            w.WriteLine("mainDialog = new " + DialogData.MainWndDialogName + "();");
            w.WriteLine("}");
            w.WriteLine();
            // MainDialog, like each dialog property below, makes a new instance when its field is
            // null or IsValid is false, so a dialog that is no longer valid is wrapped again on
            // the next access.
            string mwdStr = "public static " + DialogData.MainWndDialogName + " MainDialog";
            w.WriteLine(mwdStr);
            w.WriteLine("{");
            w.WriteLine("get");
            w.WriteLine("{");
            w.WriteLine("if((mainDialog == null) || (!mainDialog.IsValid))");
            w.WriteLine("{");
            w.WriteLine("mainDialog = new " + DialogData.MainWndDialogName + "();");
            w.WriteLine("}");
            w.WriteLine("return mainDialog;");
            w.WriteLine("}");
            w.WriteLine("}");
            w.WriteLine();

            foreach (DialogData data in datas)
            {
                // For "ComposeDialog" this emits property ComposeDialog backed by static field
                // composeDialog, declared after this loop.
                w.WriteLine("public static " + data.Dialog + " " + data.Dialog);
                w.WriteLine("{");
                w.WriteLine("get");
                w.WriteLine("{");
                w.WriteLine("if((" + FirstLowerCase(data.Dialog) + " == null) || (!" + FirstLowerCase(data.Dialog) + ".IsValid))");
                w.WriteLine("{");
                w.WriteLine("" + FirstLowerCase(data.Dialog) + " = new " + data.Dialog + "();");
                w.WriteLine("}");
                w.WriteLine("return " + FirstLowerCase(data.Dialog) + ";");
                w.WriteLine("}");
                w.WriteLine("}");
                w.WriteLine();
            }

            w.WriteLine("static " + DialogData.MainWndDialogName + " mainDialog;");
            foreach (DialogData data in datas)
            {
                w.WriteLine("static " + data.Dialog + " " + FirstLowerCase(data.Dialog) + ";");
            }

            w.WriteLine();
            w.WriteLine("}");
            w.WriteLine();

            w.WriteLine("public class " + datas[0].App + "AbstractionLayerTests : Harness.Core.TestSuite");
            w.WriteLine("{");
            w.WriteLine("");
            w.WriteLine("[TestCaseAttribute(\"Check each control is wrapped successfully\", Type = TestType.BVT)]");
            w.WriteLine("public Logging.LogResult AbstractionLayerBVT()");
            w.WriteLine("{");
            w.WriteLine("Logging.LogResult result = Logging.LogResult.Fail;");
            w.WriteLine("");
            w.WriteLine("#region Open " + datas[0].App + "");
            w.WriteLine("Logger.AddComment(\"Open " + datas[0].App + "\");");
            w.WriteLine("" + datas[0].AppApp + ".Launch();");
            w.WriteLine("#endregion");
            w.WriteLine("      ");
            w.WriteLine("#region Smoke the AL");
            w.WriteLine("Logger.AddComment(\"Check all controls In " + datas[0].App + "\");");
            w.WriteLine("" + datas[0].AppApp + ".MainDialog.VerifyAllControls();");
            w.WriteLine("// Launch other UI, and smoke that, too");
            w.WriteLine();
            foreach (DialogData data in datas)
            {
                // Dialogs are verified in datas order, after the main dialog.
                w.WriteLine("" + datas[0].AppApp + "." + data.Dialog + ".VerifyAllControls();");
            }
            w.WriteLine("#endregion");
            w.WriteLine();

            w.WriteLine("#region Close " + datas[0].App + "");
            w.WriteLine("Mtk.KeyPad.Press(Mtk.KeyPad.Key.Home);");
            w.WriteLine("#endregion");

            w.WriteLine("");
            w.WriteLine("result = Logging.LogResult.Pass;");
            w.WriteLine("return result;");
            w.WriteLine("}");
            w.WriteLine("}");
            w.WriteLine("}");

            w.WriteLine();
            w.Close();
        }

        //---------------------------------------------------
        //---------------------------------------------------
        //
        // Start of the app
        //
        static public void CreateApp( string path, string name, string mainWnd )
        {
            // (1) Check "AssemblyInfo.cs" exists
            string assyInfo       = "AssemblyInfo.cs";
            Boolean assyInfoExists = false;
            

            // (2) Read dialog CS files
            if (mainWnd != null) { 
                // Must come before the files are read, since DialogData scans for a main dialog
                // class only while FindMainWndDialogName is true.
                DialogData.MainWndDialogName = mainWnd; 
                DialogData.FindMainWndDialogName = false;
            }
            // Only the top folder is searched; every .cs file, AssemblyInfo.cs included, is
            // parsed, and AssemblyInfo.cs is detected by an exact, case-sensitive name match.
            string[] files = Directory.GetFiles(path, "*.cs");
            ArrayList alist = new ArrayList();

            foreach (string s in files)
            {
                FileInfo fileInfo = new FileInfo(s);
                if ( assyInfo == fileInfo.Name ) assyInfoExists = true;
                DialogData data = new DialogData(s);
                if (data.IsValid) alist.Add(data);
            }
            if (!assyInfoExists)
            {
                // The default text is the "AssemblyInfo" string of the UIALAppGen.Resources
                // resources in the calling assembly, written into path.
                System.Resources.ResourceManager rm = new System.Resources.ResourceManager("UIALAppGen.Resources", System.Reflection.Assembly.GetCallingAssembly());
                String rmData = rm.GetString("AssemblyInfo", null);
                StreamWriter r = File.CreateText(path + "\\" + assyInfo );
                r.Write(rmData);
                r.Close();
            }

            WriteFile(path, name, (DialogData[]) alist.ToArray(typeof(DialogData)));
        }

        //---------------------------------------------------
        //---------------------------------------------------
        //
        // Usage
        //
        static public void DisplayHelp()
        {
            Console.WriteLine("");
            Console.WriteLine("UIALAppGen -- PSample");
            Console.WriteLine("");
            Console.WriteLine("UIALAppGen <path> <out file> [<main window class name>]");
            Console.WriteLine("  <path>: path that contains all the .cs files");
            Console.WriteLine("  <out file>: file to write to");
            Console.WriteLine("    (ex: Microsoft.MobileDevices.AbstractionLayer.Inbox.PocketPC.cs)");
            Console.WriteLine("  [<main window class name>]: name of the class representing the apps main window");
            Console.WriteLine("    (ex: InboxMainDialog)");
            Console.WriteLine("    (note: if you do not specify this a class with name matching *MainDialog is required)");
            Console.WriteLine("");
        }

        [STAThread]
        static void Main(string[] args)
        {
            // Only UIALException is caught and printed to the error stream; others, such as
            // DirectoryNotFoundException for a missing folder, leave Main uncaught.
            try
            {
                // Takes a folder, an output file and an optional main window class name; any other
                // count only prints usage.
                if ( (args.Length < 2) || (args.Length > 3))
                {
                    DisplayHelp();
                }
                else
                {
                    string path   = args[0];
                    string output = args[1];
                    string master = null;
                    if (args.Length == 3) { master = args[2]; }

                    CreateApp(path, output, master);
                }
            }
            catch( UIALException e )
            {
                Console.Error.WriteLine("ERROR: " + e.Message);
            }
        }
    }
}

/*
 * Reads command-line switches into static settings, walks the window tree at the chosen ancestry
 * level, writes RCML for the controls found, and saves a screen capture next to the output file.
 * Main passes ParseArgs to CommandLine.Parse as a callback, so the static fields are filled in
 * before WindowWalker and RcmlWriter read them. If the output file already exists, it is also
 * given to the writer as the input file so the RCML is updated. Exceptions are caught in Main and
 * reported through LogException.
 */
using System;
using System.Windows.Forms;
using Microsoft.MobileDevices.Tools.RcmlBuilder;
using Microsoft.MobileDevices.Utils;

namespace Microsoft.MobileDevices.Tools
{
    class RcmlSnap
    {
        public static string Usage
        {
            get
            {
                return "RcmlSnap [-filename <filename>] [-appname <appname>] [-silent] [-ancestry <ancestry>]\n";
            }
        }

        public static string FullUsage
        {
            get
            {
                string retVal = Usage + "\n";
                retVal += "\tFileName is the name used for the generated RCML file.  If a file with this name already exists, it will be updated.\n";
                retVal += "\tAppName is the friendly name of your application.\n";
                retVal += "\tSilent flag indicates that no UI should be displayed when the tool is run.\n";
                retVal += "\tAncestry is a measure of how far up the tree you wish to generate rcml.\n";
                retVal += "\tIf you have need of this option you will probably want to use a predefined setting:\n";
                retVal += "\t\tInnermostAncestry (the default) will generate rcml for the innermost Dialog and all of its non-dialog children.\n";
                retVal += "\t\tOutermostAncestry will generate rcml for the outermost top level window and all of its non-dialog children.\n";
                retVal += "\t\tEntireTree will generate rcml for the outermost top level window and all of its children.\n";
                retVal += "\tAn ancestry value of 0 refers to the innermost visible dialog.\n";
                retVal += "\tA value of 1 refers to the parent of the innermost dialog.\n";
                retVal += "\tA value of 2 refers to the grandparent of the innermost dialog.\n";

                return retVal;
            }
        }

        /// <summary>
        /// Suppresses every message box in Main, ParseArgs and LogException, but only from the
        /// point the silent switch is parsed, so an unknown switch seen earlier still shows the
        /// usage box.
        /// </summary>
        private static bool silent = false;
        /// <summary>
        /// Stays 0 unless an ancestry switch sets it to one of the WindowWalker presets or to a
        /// parsed integer.
        /// </summary>
        private static int ancestry = 0;
        private static string appName = "";
        private static string fileName = "";
        /// <summary>
        /// Stays zero, meaning no flags, unless the output file already exists.
        /// </summary>
        private static RcmlWriter.Options options = 0;

        private static CommandLine commandLine;
        static void Main(string[] args)
        {
            try
            {
                commandLine = new CommandLine(args);

                // Must run before the walker is built, because WindowWalker is constructed from
                // the ancestry value this parse sets.
                commandLine.Parse(new CommandLine.ParseArgs(ParseArgs));

                WindowWalker w = new WindowWalker(ancestry);
                RcmlWriter rcmlWriter = new RcmlWriter(w.RootControl);

                // Rebuilds the invocation by putting the tool name in front of the re-joined
                // arguments.
                rcmlWriter.CommandLine = "RcmlSnap " + commandLine.ToString();
                rcmlWriter.AppName = appName;
                rcmlWriter.OutFile = fileName;
                // An existing file becomes the writer's input as well, and the
                // NoteUnavailableControls flag is set for that update.
                if (System.IO.File.Exists(rcmlWriter.OutFile))
                {
                    rcmlWriter.InFile = rcmlWriter.OutFile;
                    options = RcmlWriter.Options.NoteUnavailableControls;
                }

                rcmlWriter.WriteRcml(w.RcmlControls, options);
                if (!silent)
                {
                    MessageBox.Show("Generated " + rcmlWriter.OutFile, "Rcml snapped");
                }
                // MessageBox.Show is modal, so without the silent switch the capture happens only
                // after the box is dismissed, for example "form.rcml" gives "form.bmp".
                Capture.CaptureScreen(System.IO.Path.ChangeExtension(rcmlWriter.OutFile, "bmp"));
            }
            catch (MissingMethodException e)
            {
                // A missing method is reported with an extra hint, and other exceptions are
                // reported with no extra message.
                LogException("Make sure you have run copyNative if you are running this on a device", e);
            }
            catch (Exception e)
            {
                LogException("", e);
            }
        }
        
        /// <summary>
        /// Called once per parsed switch with its lowercased-insensitive name and value. Returns
        /// false only for a null command. Known switches set a static field and return true, and an
        /// unknown one ends the process.
        /// </summary>
        static bool ParseArgs(string command, string data)
        {
            if (null == command)
            {
                return false;
            }
            switch (command.ToLower())
            {
                case "silent":
                    silent = true;
                    break;
                case "filename":
                    fileName = data;
                    break;
                case "appname":
                    appName = data;
                    break;
                case "ancestry":
                    switch (data.ToLower())
                    {
                        case "innermostancestry":
                            ancestry = WindowWalker.InnermostAncestry;
                            break;
                        case "outermostancestry":
                            ancestry = WindowWalker.OutermostAncestry;
                            break;
                        case "entiretree":
                            ancestry = WindowWalker.EntireTree;
                            break;
                        default:
                            // A value that is not a preset is read as an integer, so "-ancestry 2"
                            // gives 2. A non-numeric value is logged, ancestry keeps its earlier
                            // value, and parsing goes on.
                            try
                            {
                                ancestry = int.Parse(data);
                            }
                            catch (FormatException e)
                            {
                                LogException(string.Format("Invalid argument \"-{0} {1}\"\n{2}", command, data, Usage), e);
                            }
                            break;
                    }
                    break;
                default:
                    // Logs the full help and exits with code 1 instead of returning to the parser.
                    GlobalLogger.AddComment(FullUsage);
                    if (!silent)
                    {
                        MessageBox.Show(Usage);
                    }
                    Environment.Exit(1);
                    break;
            }
            return true;
        }

        /// <summary>
        /// Writes the exception message to the global log, adding the extra message on its own line
        /// only when it is non-empty, then shows the exception type and message in a box unless
        /// silent.
        /// </summary>
        private static void LogException(string message, Exception e)
        {
            if (null != e)
            {
                GlobalLogger.AddComment("Encountered exception:\n" + e.Message + (message.Length > 0 ? "\n" + message : ""));
            }

            if (!silent)
            {
                MessageBox.Show("Encountered exception: " + e.GetType() + "\n" + message, "Exception", MessageBoxButtons.OK, MessageBoxIcon.Exclamation, MessageBoxDefaultButton.Button1);
            }
        }
    }
}

/*
 * Generates C# source text that configures a WindowFinder to locate the window whose handle is
 * given on the command line. Main parses the arguments through CheckArguments, asks
 * WindowFinder.BuildFinder for a finder, and runs FindControls and FindForms to warn when the
 * search is ambiguous or empty. It then rewrites matching class names into ClassNames field
 * references and renders the finder and its parent chain with DisplayFinderRoot. The text goes to
 * the console and is appended to generatedFinder.txt. TranslateClassNames must run before
 * rendering, because DisplayFinder decides whether to quote ClassName by looking for the
 * ClassNames type name in it.
 */
using System;
using System.IO;
using System.Text;
using System.Reflection;
using System.Windows.Forms;
using System.Collections;
using System.Globalization;
using Microsoft.WindowsCE.Datk;
using Microsoft.MobileDevices.MobilityToolKit;

namespace GenFinder
{
    internal class GenerateBuildFinder
    {
        private static Type classNamesType = typeof(ClassNames);
        /// <summary>
        /// Every public static field of ClassNames; TranslateClassNames compares each field's value
        /// with a finder's class name to find a symbolic replacement.
        /// </summary>
        private static FieldInfo[] fields = classNamesType.GetFields(
                                                    BindingFlags.Public | BindingFlags.Static);
        private static string[] helpSwitches = new string[] { "/h", "/?", "-h", "-?" };
        private const string notOptimalFlag = "-notOptimal";
        private const string defaultName = "generatedFinder";
        private const string outputFile = "generatedFinder.txt";
        private const string constructorFormat = "{0} = new WindowFinder();\r\n";
        /// <summary>
        /// Emits the value as a quoted verbatim string literal, for text properties and
        /// untranslated class names.
        /// </summary>
        private const string propertyFormatString = "{0}.{1} = @\"{2}\";\r\n";
        /// <summary>
        /// Emits the value unquoted, for booleans, integers and ClassNames field references.
        /// </summary>
        private const string propertyFormat = "{0}.{1} = {2};\r\n";
        private const string warningFormat = "Warning: this finder generated more than one "
                                            + "result when {0}() was called.  The following "
                                            + "hwnds were found:\r\n";
        private const string indexFormat = "The index to be used with {0}() is {1}\r\n";
        private const string indexWarningFormat = "The index to be used with {0}() could not be "
                                            + "found";
        
        static void Main(string[] args)
        {
            IntPtr hwnd = IntPtr.Zero;
            WindowFinder finder = null;
            string formString = "";
            string nameString = defaultName;
            bool optimal = true;
            
            // Tries \Release first, creating the file if it is absent; an IOException there
            // switches output to the root directory.
            string fileName = "\\Release\\" + outputFile;
            try
            {
                if (!File.Exists(fileName))
                {
                    File.Create(fileName).Close();
                }
            }
            catch (IOException)
            {
                fileName = "\\" + outputFile;
            }
            // hwnd stays zero when help was requested or parsing failed, and Main then stops here.
            CheckArguments(args, out hwnd, ref nameString, ref optimal);
            
            // Provide debugging information on
            // desktop version by leaving console
            // calls.
            if (hwnd == IntPtr.Zero)
                return;

            try
            {
                // BuildFinder throws ArgumentException when the handle is not found and
                // DatkException for other failures; both end the run after a message.
                finder = WindowFinder.BuildFinder(hwnd, optimal);
            }
            catch (ArgumentException)
            {
                string format = "The specified hwnd {0} could not be found, make sure you can"
                                + " see the control on the screen";
                DisplayMessage(format, hwnd);
                return;
            }
            catch (DatkException err)
            {
                string format = "The finder could not be generated:\n{0}";
                DisplayMessage(format, err.Message);
                return;
            }

            // A null list is skipped silently; more than one result gets the handle list and
            // index, and zero results get a warning line.
            ArrayList foundControls = finder.FindControls(false);
            if (foundControls != null)
            {
                if (foundControls.Count > 1)
                {
                    formString += DisplayIndexWarning(hwnd, foundControls, "FindControls");
                }
                else if (foundControls.Count < 1)
                {
                    formString += "Warning: this finder did not find any controls with"
                                + " FindControls()\r\n";
                }
            }
            ArrayList foundForms = finder.FindForms(false);
            if (foundForms != null)
            {
                if (foundForms.Count > 1)
                {
                    formString += DisplayIndexWarning(hwnd, foundForms, "FindForms");
                }
                else if (foundForms.Count < 1)
                {
                    formString += "Warning: this finder did not find any forms with"
                                + " FindForms()\r\n";
                }
            }
            // Must precede rendering so translated class names are emitted unquoted.
            TranslateClassNames(finder);
            formString += DisplayFinderRoot(finder, nameString);
            Console.WriteLine(formString);
            // Opened in append mode, so output from repeated runs accumulates in the same file.
            StreamWriter outfile = new StreamWriter(fileName, true);
            outfile.WriteLine(formString);
            outfile.Flush();
            outfile.Close();
        }

        /// <summary>
        /// Accepts one to three arguments with the handle first; otherwise prints usage and leaves
        /// hwnd at zero. A 0x or 0X prefix forces hex, and other text is tried as decimal and then
        /// as hex. For example, "10" is decimal 10, while "1A2B" fails decimal and becomes 0x1A2B,
        /// which is 6699.
        /// </summary>
        private static void CheckArguments(string[] args, out IntPtr hwnd, ref string name,
                                            ref bool optimal)
        {
            hwnd = IntPtr.Zero;
            ArrayList helpCodes = new ArrayList(helpSwitches);
            
            if (args.Length < 1 || args.Length > 3 || helpCodes.Contains(args[0]))
            {
                Console.WriteLine(Usage());
                MessageBox.Show(Usage(), "GenFinder");
                return;
            }

            try
            {
                if (args[0].StartsWith("0x") || args[0].StartsWith("0X"))
                {
                    // Strips the prefix in place, so the later copy of args holds the bare hex
                    // digits.
                    args[0] = args[0].Remove(0,2);
                    // Parsing as int means values above int.MaxValue raise OverflowException and
                    // are reported.
                    hwnd = new IntPtr(int.Parse(args[0], 
                                        NumberStyles.HexNumber));
                }
                else
                {
                    try
                    {
                        hwnd = new IntPtr(int.Parse(args[0]));
                    }
                    catch (FormatException)
                    {
                        hwnd = new IntPtr(int.Parse(args[0],
                                         NumberStyles.HexNumber));

                    }
                }

                ArrayList enteredArgs = new ArrayList(args);
                // The flag may appear in any position after the handle; once it is removed, the
                // second remaining entry is the name. For example, "0x1234 -notOptimal myFinder"
                // leaves ["1234", "myFinder"], giving myFinder.
                if (enteredArgs.Contains(notOptimalFlag))
                {
                    optimal = false;
                    enteredArgs.Remove(notOptimalFlag);
                }
                if (enteredArgs.Count > 1)
                {
                    name = enteredArgs[1].ToString();
                }
            }
            catch (FormatException)
            {
                // hwnd is still zero when parsing threw, so Main returns after this message.
                DisplayMessage("GenerateWindowFinder: The hwnd needs to be an integer"
                                   + " - find this using pspy");
            }
            catch (OverflowException)
            {
                string format = "GenerateWindowFinder: The hwnd needs to be an integer between"
                                + " {0} and {1}";
                DisplayMessage(format, int.MinValue, int.MaxValue);
            }
        }

        /// <summary>
        /// Prefixes only the outermost constructor line with the type, turning it into a
        /// declaration; parent finders are plain assignments to the ParentFinder property.
        /// </summary>
        private static string DisplayFinderRoot(WindowFinder finder, string name)
        {
            StringBuilder result = new StringBuilder("WindowFinder ");
            return result.Append(DisplayFinder(finder, name)).ToString();
        }

        /// <summary>
        /// Writes the constructor line, then assignments only for non-default values: Visible when
        /// false, ControlID when not -1, and ClassName, Label, Text and ProcessName when non-null.
        /// It recurses into ParentFinder with the name extended, so a grandparent becomes
        /// generatedFinder.ParentFinder.ParentFinder.
        /// </summary>
        private static string DisplayFinder(WindowFinder finder, string name)
        {
            StringBuilder result = new StringBuilder();
            Type type = finder.GetType();
            // Read through reflection as objects so all three share one loop; each non-null value
            // is emitted as a verbatim string.
            PropertyInfo[] properties = { type.GetProperty("Label"),
                                          type.GetProperty("Text"),
                                          type.GetProperty("ProcessName") };
            result.AppendFormat(CultureInfo.CurrentUICulture, constructorFormat, 
                                                             name);
            
            if (!finder.Visible)
                result.AppendFormat(CultureInfo.CurrentUICulture, propertyFormat,
                                                                 name,
                                                                 "Visible", "false");
            if (finder.ControlID != -1)
            {
                result.AppendFormat(CultureInfo.CurrentUICulture, propertyFormat,
                    name, "ControlID", finder.ControlID);
            }
            if (finder.ClassName != null)
            {
                // A name that contains the full ClassNames type name was produced by
                // TranslateClassNames and must stay an unquoted field reference.
                if (finder.ClassName.IndexOf(classNamesType.ToString()) >= 0)
                {
                    result.AppendFormat(CultureInfo.CurrentUICulture, propertyFormat,
                        name, "ClassName", finder.ClassName);
                }
                else
                {
                    result.AppendFormat(CultureInfo.CurrentUICulture, propertyFormatString,
                        name, "ClassName", finder.ClassName);
                }
            }
            foreach (PropertyInfo pi in properties)
            {
                object propertyValue = pi.GetValue(finder, null);
                if (propertyValue != null)
                {
                    result.AppendFormat(CultureInfo.CurrentUICulture, propertyFormatString, 
                        name, pi.Name, propertyValue);
                }
            }
            if (finder.ParentFinder != null)
            {
                result.Append(DisplayFinder(finder.ParentFinder, name + ".ParentFinder"));
            }
            return result.ToString();
        }

        /// <summary>
        /// Lists every found handle and reports the position of the one matching hwnd, which is the
        /// last match if there are several. For example, found handles 0x100, 0x200 and 0x300 with
        /// target 0x200 give index 1. When no handle matches, an index warning is appended instead.
        /// </summary>
        private static string DisplayIndexWarning(IntPtr hwnd, ArrayList found,
                                                    string methodName)
        {
            string result = string.Format(warningFormat, methodName);
            int index = -1;
            for (int i = 0; i < found.Count; i++)
            {
                // Each entry is cast to a Datk Control to read its Hwnd.
                IntPtr foundhwnd = ((Microsoft.WindowsCE.Datk.Control)found[i]).Hwnd;
                result += foundhwnd + "\r\n";
                if (foundhwnd == hwnd)
                {
                    index = i;
                }
            }
            if (index < 0)
            {
                result += string.Format(indexWarningFormat, methodName);
            }
            else
            {
                result += string.Format(indexFormat, methodName, index);
            }
            return result;
        }

        /// <summary>
        /// Walks the finder and its parents, replacing each class name with
        /// "FullTypeName.FieldName" of the first ClassNames field whose value equals it. A name
        /// with no matching field is left unchanged, and a null finder ends the recursion.
        /// </summary>
        private static void TranslateClassNames(WindowFinder result)
        {
            if (result == null)
                return;
            foreach (FieldInfo f in fields)
            {
                if (f.GetValue(null).Equals(result.ClassName))
                {
                    result.ClassName = classNamesType.ToString() + "." + f.Name;
                    break;
                }
            }
            TranslateClassNames(result.ParentFinder);
        }

        /// <summary>
        /// Every error path uses this, so the message and the usage text reach the console and the
        /// message reaches a message box.
        /// </summary>
        private static void DisplayMessage(string format, params object[] args)
        {
            string message = string.Format(format, args);
            Console.WriteLine(message);
            Console.WriteLine(Usage());
            MessageBox.Show(message, "GenFinder");
        }
        /// <summary>
        /// Built as plain text so the same string can be printed and shown in a message box.
        /// </summary>
        private static string Usage()
        {
            string output = "Usage: GenerateWindowFinder hwnd [finderName]";
            output += "[-notOptimal]\r\n";
            output += "       hwnd: The hwnd of the control that should "
                      + "be found by the window finder\r\n";
            output += "       finderName: the name of the finder variable "
                      + "that is generated\r\n";
            output += "       -notOptimal: will generate finder with all"
                      + " possible search parameters set\r\n";
            output += "       Tool generates code to configure a DATK WindowFinder"
                      + " to find a control ";
            output += "with the specified hwnd.  The output code is sent"
                      + " to the console and also ";
            output += "put in generatedFinder.txt in \\Release if it exists,"
                      + " or \\ otherwise.\r\n";
            return output;
        }
    }
}

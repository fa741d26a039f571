/*
 * Drives GenFinder's private entry point and argument parser by reflection, capturing what they
 * print. GenFinder.exe is run as a separate process for the error cases. Each test instance gets
 * its own temporary folder, used as the current directory and as the home of the window tree.
 * Dispose puts the directory and the variable back and deletes the folder. Expected text mixes the
 * literal \r\n line ends GenFinder writes with a final Environment.NewLine.
 */
using System;
using System.Collections;
using System.Diagnostics;
using System.IO;
using System.Reflection;
using Microsoft.WindowsCE.Datk;
using Xunit;

namespace Microsoft.MobileDevices.Tests
{
    // GenFinder's class and methods are private: reached by reflection. Its windows come from a window-tree file
    // written here and named by DATK_WINDOWS, which the DATK stand-in reads at each call.
    public class GenFinderTests : IDisposable
    {
        /// <summary>
        /// 0x1000 is the active top window. 0x1003 and 0x1004 are identical Buttons, so a finder by
        /// class alone matches both. 0x1006 repeats 0x1002's class and id inside the dialog 0x1005.
        /// </summary>
        const string Tree =
            "<windows active='0x1000'>" +
            " <window hwnd='0x1000' class='MainWnd' text='Owner' process='\\Windows\\app.exe'>" +
            "  <window hwnd='0x1001' class='static' text='Name:'/>" +
            "  <window hwnd='0x1002' class='Edit' id='1001'/>" +
            "  <window hwnd='0x1003' class='Button' style='0x50010000'/>" +
            "  <window hwnd='0x1004' class='Button' style='0x50010000'/>" +
            "  <window hwnd='0x1005' class='Dialog' text='Notes' style='0'>" +
            "   <window hwnd='0x1006' class='Edit' id='1001'/>" +
            "  </window>" +
            " </window>" +
            "</windows>";
        const string NoForms = "Warning: this finder did not find any forms with FindForms()\r\n";
        /// <summary>
        /// Loaded with throwOnError true, so a missing GenFinder assembly fails when the class
        /// loads instead of giving null later.
        /// </summary>
        static readonly Type gen = Type.GetType("GenFinder.GenerateBuildFinder, GenFinder", true);
        readonly string dir = Path.Combine(Path.GetTempPath(), "genfinder-" + Guid.NewGuid().ToString("N"));
        readonly string cwd = Environment.CurrentDirectory;

        public GenFinderTests()
        {
            Directory.CreateDirectory(dir);
            File.WriteAllText(Path.Combine(dir, "windows.xml"), Tree);
            Environment.SetEnvironmentVariable(WindowFinder.WindowsVariable, Path.Combine(dir, "windows.xml"));
            // without MONO_IOMAP, "\Release\generatedFinder.txt" is a plain file name in the current folder
            Environment.CurrentDirectory = dir;
        }

        public void Dispose()
        {
            // The directory is restored before the folder is deleted, so later tests don't run
            // inside a removed folder.
            Environment.CurrentDirectory = cwd;
            Environment.SetEnvironmentVariable(WindowFinder.WindowsVariable, null);
            Directory.Delete(dir, true);
        }

        /// <summary>
        /// Console.Out is swapped only for the call and restored in finally, even when Invoke
        /// throws, so a failing test doesn't leave output captured.
        /// </summary>
        static string Main(params string[] args)
        {
            TextWriter console = Console.Out;
            StringWriter output = new StringWriter();
            Console.SetOut(output);
            try
            {
                gen.GetMethod("Main", BindingFlags.NonPublic | BindingFlags.Static).Invoke(null, new object[] { args });
            }
            finally
            {
                Console.SetOut(console);
            }
            return output.ToString();
        }

        [Fact]
        public void MainPrintsTheOptimalFinderAndAppendsItToTheOutputFile()
        {
            // 0x1002 is the Edit. The optimal finder needs only the label 0x1001 beside it,
            // "Name:".
            string printed = Main("0x1002", "nameFinder");

            Assert.Equal(NoForms + "WindowFinder nameFinder = new WindowFinder();\r\n"
                + "nameFinder.Label = @\"Name:\";\r\n" + Environment.NewLine, printed);
            // the file that GenFinder chose, resolved as it resolved it: \Release when that exists, else \
            string file = File.Exists("\\Release\\generatedFinder.txt") ? "\\Release\\generatedFinder.txt" : "\\generatedFinder.txt";
            // Assert.EndsWith takes the expected ending first: the file must end with exactly what
            // was printed.
            Assert.EndsWith(printed, File.ReadAllText(file));
        }

        /// <summary>
        /// "4098" is read as decimal and "0X1002" as hex with an upper-case prefix, and both give
        /// 4098. "10A2" has no prefix yet gives 0x10A2. A finder name may follow the hwnd, and
        /// -notOptimal clears optimal whether it comes before the name or last.
        /// </summary>
        [Theory]
        [InlineData(new[] { "4098" }, 4098, "generatedFinder", true)]
        [InlineData(new[] { "0X1002", "myFinder" }, 4098, "myFinder", true)]
        [InlineData(new[] { "0x1002", "-notOptimal", "myFinder" }, 4098, "myFinder", false)]
        [InlineData(new[] { "10A2", "-notOptimal" }, 0x10A2, "generatedFinder", false)]
        public void ArgumentsGiveTheHwndNameAndOptimal(string[] args, int hwnd, string name, bool optimal)
        {
            // The last three slots are the by-reference arguments; Invoke writes their new values
            // back into this array. The starting values match what the cases without a name or
            // -notOptimal expect.
            object[] parameters = { args, null, "generatedFinder", true };
            gen.GetMethod("CheckArguments", BindingFlags.NonPublic | BindingFlags.Static).Invoke(null, parameters);

            Assert.Equal(new IntPtr(hwnd), parameters[1]);
            Assert.Equal(name, parameters[2]);
            Assert.Equal(optimal, parameters[3]);
        }

        [Fact]
        public void SeveralFoundGiveTheIndexWarningAndClassNamesAreTranslated()
        {
            // 4100 is 0x1004, the second Button. A search by class finds 4099 and 4100, so the
            // warning gives index 1. A known class such as Button is written as a ClassNames
            // constant.
            string printed = Main("4100", "b");

            Assert.Equal("Warning: this finder generated more than one result when FindControls() was called.  "
                + "The following hwnds were found:\r\n4099\r\n4100\r\nThe index to be used with FindControls() is 1\r\n"
                + NoForms + "WindowFinder b = new WindowFinder();\r\n"
                + "b.ClassName = Microsoft.WindowsCE.Datk.ClassNames.Button;\r\n" + Environment.NewLine, printed);

            // These are the same two Buttons, but the call asks about 0x1002, which is not among
            // them, so no index can be given.
            ArrayList buttons = new WindowFinder { ClassName = "Button" }.FindControls(false);
            string warning = (string)gen.GetMethod("DisplayIndexWarning", BindingFlags.NonPublic | BindingFlags.Static)
                .Invoke(null, new object[] { new IntPtr(0x1002), buttons, "FindControls" });
            Assert.EndsWith("4100\r\nThe index to be used with FindControls() could not be found", warning);
        }

        [Fact]
        public void NotOptimalWritesEveryPropertyUpTheParents()
        {
            // Every level is written out. 0x1006 has no style, but its dialog 0x1005 has style
            // '0', and both get Visible = false. The top window's class MainWnd is written as a
            // plain string.
            string printed = Main("0x1006", "-notOptimal", "f");

            Assert.Equal(NoForms + "WindowFinder f = new WindowFinder();\r\n"
                + "f.Visible = false;\r\nf.ControlID = 1001;\r\n"
                + "f.ClassName = Microsoft.WindowsCE.Datk.ClassNames.Edit;\r\n"
                + "f.ProcessName = @\"\\Windows\\app.exe\";\r\n"
                + "f.ParentFinder = new WindowFinder();\r\nf.ParentFinder.Visible = false;\r\n"
                + "f.ParentFinder.ClassName = Microsoft.WindowsCE.Datk.ClassNames.Dialog;\r\n"
                + "f.ParentFinder.Text = @\"Notes\";\r\nf.ParentFinder.ProcessName = @\"\\Windows\\app.exe\";\r\n"
                + "f.ParentFinder.ParentFinder = new WindowFinder();\r\n"
                + "f.ParentFinder.ParentFinder.ClassName = @\"MainWnd\";\r\n"
                + "f.ParentFinder.ParentFinder.Text = @\"Owner\";\r\n"
                + "f.ParentFinder.ParentFinder.ProcessName = @\"\\Windows\\app.exe\";\r\n" + Environment.NewLine, printed);
        }

        // These end in a message box: GenFinder.exe runs in its own process without a display, where the message
        // box fails after the console lines instead of waiting for a click; without MONO_IOMAP, in this test's
        // folder, its "\generatedFinder.txt" is a plain file name there.
        [Theory]
        [InlineData("", "Usage: GenerateWindowFinder hwnd")]
        [InlineData("0x1002 a b c", "Usage: GenerateWindowFinder hwnd")]
        [InlineData("hello", "The hwnd needs to be an integer - find this using pspy")]
        [InlineData("99999999999", "The hwnd needs to be an integer between -2147483648 and 2147483647")]
        [InlineData("0x2222", "The specified hwnd 8738 could not be found")]
        [InlineData("0x1002 nofile", "The finder could not be generated:\nCannot read the window-tree file")]
        public void WrongArgumentsAndWindowsAreReported(string args, string message)
        {
            // Cases: no argument, or four, gives the usage text; 99999999999 exceeds an int;
            // 0x2222, that is 8738, is not in the tree.
            ProcessStartInfo start = new ProcessStartInfo("mono",
                "\"" + Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "GenFinder.exe") + "\" " + args)
                { UseShellExecute = false, RedirectStandardOutput = true, RedirectStandardError = true, WorkingDirectory = dir };
            // The child inherits this process's environment, including the window-tree variable
            // set in the constructor; only DISPLAY and MONO_IOMAP are taken out.
            start.EnvironmentVariables.Remove("DISPLAY");
            start.EnvironmentVariables.Remove("MONO_IOMAP");
            // Only the nofile case points the variable at a file that doesn't exist, to reach the
            // tree-reading error.
            if (args.EndsWith("nofile"))
            {
                start.EnvironmentVariables[WindowFinder.WindowsVariable] = Path.Combine(dir, "none.xml");
            }
            using (Process p = Process.Start(start))
            {
                // Stderr is drained in the background so the child can't stall on a full error
                // pipe while stdout is read to the end.
                p.StandardError.ReadToEndAsync();
                string output = p.StandardOutput.ReadToEnd();
                p.WaitForExit();
                // Every occurrence of the program's name prefix is removed, so the message can be
                // matched from its start.
                Assert.StartsWith(message, output.Replace("GenerateWindowFinder: ", ""));
            }
        }
    }
}

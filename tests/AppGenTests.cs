/*
 * Tests the dialog-to-app generator and the area generator by invoking each one's private static
 * Main through reflection while capturing console output and error. Each test gets its own
 * temporary folder. The Dialog helper writes a minimal dialog source whose tag and namespace the
 * generator parses. RunMain resets DialogData's static main-dialog fields before every run,
 * because they persist between calls. The AreaGen tests switch the current directory, because that
 * program writes its output there.
 */
using System;
using System.IO;
using System.Reflection;
using Microsoft.MobileDevices.UIALAppGen;
using Xunit;

namespace Microsoft.MobileDevices.Tests
{
    // Main of both programs changes the console, the current folder or static state: run alone
    [CollectionDefinition("AppGen", DisableParallelization = true)]
    public class AppGenCollection { }

    /// <summary>
    /// Joining this collection is what keeps these tests from running in parallel with one another.
    /// </summary>
    [Collection("AppGen")]
    public class AppGenTests : IDisposable
    {
        /// <summary>
        /// xUnit makes a new instance for each test, so every test gets a fresh folder with a
        /// unique name.
        /// </summary>
        readonly string dir = Path.Combine(Path.GetTempPath(), "appgen-" + Guid.NewGuid().ToString("N"));

        public AppGenTests() { Directory.CreateDirectory(dir); }

        public void Dispose() { Directory.Delete(dir, true); }

        // AppGenerator and AreaGenerator are internal and their Main private: called through reflection
        static string[] RunMain(Assembly asm, string type, params string[] args)
        {
            // The statics survive from earlier runs; clearing the name and re-enabling the search
            // keeps one test's main dialog out of the next.
            DialogData.MainWndDialogName = null;
            DialogData.FindMainWndDialogName = true;
            // Both writers are swapped, and the finally block restores them even when Invoke
            // throws, so a failing run leaves the console intact.
            TextWriter oldOut = Console.Out, oldErr = Console.Error;
            StringWriter o = new StringWriter(), e = new StringWriter();
            Console.SetOut(o);
            Console.SetError(e);
            try
            {
                // The args array is wrapped in an object array so that Main receives it as its
                // single string[] parameter instead of as separate arguments.
                asm.GetType(type).GetMethod("Main", BindingFlags.Static | BindingFlags.NonPublic).Invoke(null, new object[] { args });
            }
            finally
            {
                Console.SetOut(oldOut);
                Console.SetError(oldErr);
            }
            // Index 0 holds standard output and index 1 standard error; the tests look for help
            // text in the first and errors in the second.
            return new string[] { o.ToString(), e.ToString() };
        }

        static string[] UIALAppGen(params string[] args)
        {
            return RunMain(typeof(DialogData).Assembly, "Microsoft.MobileDevices.UIALAppGen.AppGenerator", args);
        }

        static string[] AreaGen(params string[] args)
        {
            // AreaGen is loaded by assembly name from the test's probing path rather than through
            // a type reference.
            return RunMain(Assembly.Load("AreaGen"), "AreaGen.AreaGenerator", args);
        }

        string Dialog(string folder, string friendly, string cls)
        {
            Directory.CreateDirectory(folder);
            string file = Path.Combine(folder, cls + ".cs");
            // The first line carries the friendly tag; the namespace segments after
            // AbstractionLayer give the app (Inbox) and the project (PocketPC), as
            // DialogDataReadsFriendlyAppAndProject checks.
            File.WriteAllText(file, "//@FRIENDLY:" + friendly + "\nusing System;\n\nnamespace Microsoft.MobileDevices.AbstractionLayer.Inbox.PocketPC\n{\n    public class "
                + cls + " : Dialog\n    {\n    }\n}\n");
            return file;
        }

        [Fact]
        public void UIALAppGenWritesAppClassAndAssemblyInfo()
        {
            string src = Path.Combine(dir, "src"), outFile = Path.Combine(dir, "InboxApp.cs");
            Dialog(src, "InboxMain", "InboxMainDialog");
            Dialog(src, "Compose", "ComposeDialog");

            // No main class is given, so the generator searches for the class whose name ends in
            // MainDialog, which here is InboxMainDialog.
            string[] con = UIALAppGen(src, outFile);

            Assert.Equal("", con[1]);
            string app = File.ReadAllText(outFile);
            Assert.Contains("namespace Microsoft.MobileDevices.AbstractionLayer.Inbox.PocketPC", app);
            Assert.Contains("public class InboxApp", app);
            Assert.Contains("public static InboxMainDialog MainDialog", app);
            Assert.Contains("public static ComposeDialog ComposeDialog", app);
            Assert.Contains("static ComposeDialog composeDialog;", app);
            Assert.Contains("InboxApp.ComposeDialog.VerifyAllControls();", app);
            // AssemblyInfo.cs is created in the source folder when absent; the next test checks
            // that an existing one is left unchanged.
            Assert.Contains("[assembly: AssemblyVersion(\"1.0.0.0\")]", File.ReadAllText(Path.Combine(src, "AssemblyInfo.cs")));
        }

        [Fact]
        public void UIALAppGenKeepsExistingAssemblyInfo()
        {
            string src = Path.Combine(dir, "src");
            Dialog(src, "InboxMain", "InboxMainDialog");
            File.WriteAllText(Path.Combine(src, "AssemblyInfo.cs"), "// mine\n");

            UIALAppGen(src, Path.Combine(dir, "out.cs"));

            Assert.Equal("// mine\n", File.ReadAllText(Path.Combine(src, "AssemblyInfo.cs")));
        }

        [Fact]
        public void UIALAppGenMainClassArgumentSkipsTheMainDialogSearch()
        {
            string src = Path.Combine(dir, "src"), outFile = Path.Combine(dir, "out.cs");
            Dialog(src, "InboxMain", "InboxMainDialog");
            Dialog(src, "OtherMain", "OtherMainDialog");

            // Two classes end in MainDialog here; naming one as the third argument avoids the
            // second-main-dialog error.
            string[] con = UIALAppGen(src, outFile, "OtherMainDialog");

            Assert.Equal("", con[1]);
            Assert.Contains("public static OtherMainDialog MainDialog", File.ReadAllText(outFile));
        }

        [Fact]
        public void DialogDataReadsFriendlyAppAndProject()
        {
            DialogData.MainWndDialogName = null;
            DialogData.FindMainWndDialogName = true;
            DialogData d = new DialogData(Dialog(dir, "InboxMain", "InboxMainDialog"));

            Assert.True(d.IsValid);
            Assert.Equal("Inbox", d.App);
            Assert.Equal("PocketPC", d.Project);
            Assert.Equal("InboxMainDialog", d.Dialog);
            // Because the search flag is set, constructing DialogData records the main dialog name
            // in the static field as a side effect.
            Assert.Equal("InboxMainDialog", DialogData.MainWndDialogName);
        }

        [Fact]
        public void DialogDataWithoutFriendlyTagIsNotValid()
        {
            string file = Path.Combine(dir, "Plain.cs");
            File.WriteAllText(file, "namespace Microsoft.MobileDevices.AbstractionLayer.Inbox.PocketPC\n{\n}\n");

            Assert.False(new DialogData(file).IsValid);
        }

        [Fact]
        public void UIALAppGenReportsFolderWithoutDialogs()
        {
            File.WriteAllText(Path.Combine(dir, "Helper.cs"), "namespace Other { class Helper { } }\n");
            string outFile = Path.Combine(dir, "out.cs");

            string[] con = UIALAppGen(dir, outFile);

            // The folder holds only a file without the friendly tag, so nothing is recognised, an
            // error goes to standard error and no output file is written.
            Assert.StartsWith("ERROR: No .cs files found that were in a recognizable format.", con[1]);
            Assert.False(File.Exists(outFile));
        }

        [Fact]
        public void UIALAppGenReportsNoneOrTwoMainDialogs()
        {
            string src = Path.Combine(dir, "src"), outFile = Path.Combine(dir, "out.cs");
            Dialog(src, "Compose", "ComposeDialog");
            Assert.Equal("ERROR: No class named *MainDialog found; give the main window class name.", UIALAppGen(src, outFile)[1].Trim());
            Assert.False(File.Exists(outFile));

            // The new files go in the parent folder, beside src, so this second run sees two
            // classes named like a main dialog.
            Dialog(dir, "InboxMain", "InboxMainDialog");
            Dialog(dir, "OtherMain", "OtherMainDialog");

            string[] con = UIALAppGen(dir, outFile);

            Assert.Equal("ERROR: found a second main window dialog, only one allowed!", con[1].Trim());
            Assert.False(File.Exists(outFile));
        }

        [Theory]
        [InlineData(1)]
        [InlineData(4)]
        public void UIALAppGenWrongArgumentCountShowsHelp(int count)
        {
            // The array holds nulls; counts 1 and 4 fall outside the two- and three-argument
            // forms, so the help text is printed to standard output.
            string[] con = UIALAppGen(new string[count]);

            Assert.Contains("UIALAppGen <path> <out file> [<main window class name>]", con[0]);
        }

        string InFolder(string folder, Func<string[]> run)
        {
            string old = Environment.CurrentDirectory;
            Directory.CreateDirectory(folder);
            Environment.CurrentDirectory = folder;
            try { return run()[0]; }
            finally { Environment.CurrentDirectory = old; }
        }

        [Fact]
        public void AreaGenWritesDefaultAreaLibrary()
        {
            string outDir = Path.Combine(dir, "out");

            // No -s option is given, so the settings path is defaulted, and the console reports
            // it.
            string con = InFolder(outDir, () => AreaGen("-p", "CalView"));

            Assert.Contains("Defaulting Setting.xml path to", con);
            string cs = File.ReadAllText(Path.Combine(outDir, "Area.cs"));
            Assert.Contains("namespace Microsoft.MobileDevices.Areas.CalView", cs);
            Assert.Contains("public class CalViewArea", cs);
            Assert.Contains("<AssemblyName>Microsoft.MobileDevices.Areas.CalView</AssemblyName>", File.ReadAllText(Path.Combine(outDir, "AreaLib.csproj")));
        }

        [Fact]
        public void AreaGenReplacesEveryPlaceholderOfTheNamedFilesOnly()
        {
            string tpl = Path.Combine(dir, "tpl"), outDir = Path.Combine(dir, "out");
            Directory.CreateDirectory(tpl);
            File.WriteAllText(Path.Combine(tpl, "Settings.xml"), "<Files><File Name=\"a.txt\"/></Files>");
            // The expected text keeps {1} and { } unchanged, so only {0} is replaced: here by
            // Inbox, once as is and once in InboxTests.
            File.WriteAllText(Path.Combine(tpl, "a.txt"), "{0} and {0}Tests, {1} { }");
            File.WriteAllText(Path.Combine(tpl, "b.txt"), "{0}");

            string con = InFolder(outDir, () => AreaGen("-p", "Inbox", "-s", tpl));

            Assert.Contains("Generated: ", con);
            Assert.Equal("Inbox and InboxTests, {1} { }", File.ReadAllText(Path.Combine(outDir, "a.txt")));
            // b.txt is not listed in Settings.xml, so it is not generated, even though it sits in
            // the template folder.
            Assert.False(File.Exists(Path.Combine(outDir, "b.txt")));
        }

        [Fact]
        public void AreaGenWrongArgumentCountShowsUsage()
        {
            string outDir = Path.Combine(dir, "out");

            // -s is given without a value, so usage is printed and the output folder stays empty.
            string con = InFolder(outDir, () => AreaGen("-p", "Inbox", "-s"));

            Assert.StartsWith("AreaGen usage:", con);
            Assert.Empty(Directory.GetFiles(outDir));
        }
    }
}

/*
 * Exercises Plugin and PluginOptions in three areas. Options are saved to and loaded from the
 * config file beside the plugin assembly. Pre-capture handlers are loaded by assembly path, type
 * and method. Windows are dumped when a WindowNotFoundException is reported. The constructor and
 * Dispose delete that file so every test starts without one. Logged captures the console output
 * where the plugin writes its log. CaptureHandlers records each handler call in a static list that
 * the constructor clears.
 */
using System;
using System.Collections.Generic;
using System.IO;
using Microsoft.MobileDevices.MobilityToolKit;
using Microsoft.MobileDevices.Tools;
using Microsoft.MobileDevices.TuxNet.Core;
using Microsoft.WindowsCE.Datk;
using Xunit;

namespace Microsoft.MobileDevices.Tests
{
    // The TuxNet plugin (002): its options file beside the plugin assembly, the pre-capture handlers and the
    // window dump on WindowNotFoundException, through Plugin's own code.
    public class PluginTests : IDisposable
    {
        /// <summary>
        /// The path is fixed by where the plugin assembly was loaded from, so every test touches
        /// the same file.
        /// </summary>
        static readonly string configPath = Path.Combine(Path.GetDirectoryName(typeof(Plugin).Assembly.Location),
            "Microsoft.MobileDevices.Tools.Plugin.config");
        static List<string> calls { get { return CaptureHandlers.Calls; } }

        /// <summary>
        /// Public and static so the plugin can reach it by this assembly's path and its full name,
        /// which for a nested type joins the enclosing class with a '+'.
        /// </summary>
        public static class CaptureHandlers
        {
            public static readonly List<string> Calls = new List<string>();
            public static void First(string title) { Calls.Add("First " + title); }
            public static void Second(string title) { Calls.Add("Second " + title); }
        }

        public PluginTests()
        {
            File.Delete(configPath);
            calls.Clear();
        }

        public void Dispose()
        {
            File.Delete(configPath);
        }

        static Handler NewHandler(string assembly, string type, string method, bool enabled)
        {
            Handler h = new Handler();
            h.Assembly = assembly;
            h.Type = type;
            h.Method = method;
            h.Enabled = enabled;
            return h;
        }

        // Initializes a plugin over the given options as TuxNet does; returns what it logged
        static string Initialize(PluginOptions options, out Plugin plugin)
        {
            // The options are saved before Initialize, which the tests rely on to read them from
            // the file.
            PluginOptions.Save(options);
            plugin = new Plugin();
            // nonPublic true lets Activator use a constructor that isn't public.
            TestEventWatcher watcher = (TestEventWatcher)Activator.CreateInstance(typeof(TestEventWatcher), true);
            // An out parameter can't be used inside a lambda, so the plugin is copied to a local
            // first.
            Plugin p = plugin;
            return Logged(() => p.Initialize(watcher));
        }

        static string Logged(Action action)
        {
            TextWriter old = Console.Out;
            StringWriter o = new StringWriter();
            Console.SetOut(o);
            try { action(); }
            finally { Console.SetOut(old); }
            return o.ToString();
        }

        [Fact]
        public void FirstLoadWritesTheDefaultsAndLaterLoadsReadTheFile()
        {
            // No file exists yet, so Load writes one holding the defaults checked below.
            PluginOptions o = PluginOptions.Load();
            Assert.True(File.Exists(configPath));
            Assert.Equal(Display.OrientationOperations.NoChange, o.Orientation);
            Assert.True(o.DumpWindowsOnException);
            Assert.True(o.CaptureSceenOnException);
            Assert.Empty(o.PreCapturePlugIns);

            o.Orientation = Display.OrientationOperations.Angle180;
            o.CaptureSceenOnException = false;
            o.PreCapturePlugIns = new Handler[] { NewHandler("a.dll", "T", "M", true) };
            PluginOptions.Save(o);
            PluginOptions r = PluginOptions.Load();
            Assert.Equal(Display.OrientationOperations.Angle180, r.Orientation);
            Assert.True(r.DumpWindowsOnException);
            Assert.False(r.CaptureSceenOnException);
            Assert.Equal("a.dll T M True", string.Join(" ", r.PreCapturePlugIns[0].Assembly, r.PreCapturePlugIns[0].Type,
                r.PreCapturePlugIns[0].Method, r.PreCapturePlugIns[0].Enabled));
        }

        [Fact]
        public void EnabledHandlersRunWithTheTitleAndBadOnesAreLoggedAndSkipped()
        {
            string me = typeof(PluginTests).Assembly.Location, type = typeof(CaptureHandlers).FullName;
            PluginOptions options = new PluginOptions();
            // Indexes 0 and 5 are good. Indexes 1 to 3 fail on the assembly, the type and the
            // method in turn. Index 4 is disabled.
            options.PreCapturePlugIns = new Handler[] {
                NewHandler(me, type, "First", true),
                NewHandler("/nonexistent/None.dll", type, "First", true),
                NewHandler(me, "No.Such.Type", "First", true),
                NewHandler(me, type, "NoSuchMethod", true),
                NewHandler(me, type, "First", false),
                NewHandler(me, type, "Second", true),
            };
            Plugin plugin;
            string init = Initialize(options, out plugin);
            Assert.Contains("Enabled Handler 4", init);
            Assert.DoesNotContain("Enabled Handler 5", init);

            string log = Logged(() => plugin.PreScreenCapture("Home"));
            // Only the two good enabled handlers ran, in array order, each given the title. The
            // three that failed are logged and skipped without stopping the rest.
            Assert.Equal(new[] { "First Home", "Second Home" }, calls);
            Assert.Contains("Can not load assembly : '/nonexistent/None.dll'", log);
            Assert.Contains("Can not get type 'No.Such.Type'", log);
            Assert.Contains("Can not find method NoSuchMethod", log);

            // A second capture calls both handlers again, so the earlier failures don't drop the
            // good handlers.
            Logged(() => plugin.PreScreenCapture("Again"));
            Assert.Equal(new[] { "First Home", "Second Home", "First Again", "Second Again" }, calls);
        }

        [Theory]
        [InlineData(true)]
        [InlineData(false)]
        public void WindowNotFoundDumpsTheWindowTreeOnlyWhenEnabled(bool dump)
        {
            // A two-level tree: the Dialog has no id or style, and the Edit has id 7 and style 0.
            string windows = Path.GetTempFileName();
            File.WriteAllText(windows, "<windows><window hwnd=\"0x10\" class=\"Dialog\" text=\"Owner\">"
                + "<window hwnd=\"0x11\" class=\"Edit\" id=\"7\" style=\"0\"/></window></windows>");
            Environment.SetEnvironmentVariable(WindowFinder.WindowsVariable, windows);
            try
            {
                PluginOptions options = new PluginOptions();
                options.DumpWindowsOnException = dump;
                options.CaptureSceenOnException = false;
                Plugin plugin;
                Initialize(options, out plugin);
                // Dispose's MethodInfo is passed as the method that threw.
                string log = Logged(() => plugin.OnException(typeof(PluginTests).GetMethod("Dispose"),
                    new WindowNotFoundException("missing", null)));
                // Each level is indented two more spaces. A missing id prints as -1 and a missing
                // text as empty, and the Edit with style 0 dumps visible=False.
                Assert.Equal(dump, log.Contains("  hwnd=0x10 class=\"Dialog\" text=\"Owner\" id=-1 visible=True"));
                Assert.Equal(dump, log.Contains("    hwnd=0x11 class=\"Edit\" text=\"\" id=7 visible=False"));
                // Screen capture is off, so nothing is captured in either case.
                Assert.DoesNotContain("Captured screen", log);
            }
            finally
            {
                // Cleared in finally so the variable doesn't leak into other tests.
                Environment.SetEnvironmentVariable(WindowFinder.WindowsVariable, null);
                File.Delete(windows);
            }
        }
    }
}

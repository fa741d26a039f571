/*
 * Runs a small test suite through TestHarness and checks the order of calls and the log it writes.
 * Further tests cover option parsing from the command line and from files, selecting and saving
 * test lists, result summaries and logger filtering. TuxTrialSuite records each call in the static
 * Calls string, which Run resets before each harness run. LoggerServer's settings are static, so
 * tests set them as needed. Dispose closes the log and puts those settings back before deleting
 * the folder.
 */
using System;
using System.IO;
using Microsoft.MobileDevices.TuxNet;
using Microsoft.MobileDevices.TuxNet.Core;
using Microsoft.MobileDevices.Utils;
using Microsoft.WindowsCE.Logging;
using Xunit;

namespace Microsoft.MobileDevices.Tests
{
    // A test suite of this assembly, for TuxNet to run
    [TestCaseInit("Init")]
    public class TuxTrialSuite : TestSuite
    {
        /// <summary>
        /// Every suite method appends to it, and tests read it after a run.
        /// </summary>
        public static string Calls = "";
        public TuxTrialSuite(ITestHarness harness) : base(harness) { }
        public override void Begin() { Calls += "Begin;"; }
        public override void End() { Calls += "End;"; }
        /// <summary>
        /// Named by TestCaseInit and called before each test case, as the Init between First and
        /// Second in the expected calls shows.
        /// </summary>
        public void Init() { Calls += "Init;"; }

        /// <summary>
        /// p is the saved parameter value, and harness.User comes from -user.
        /// </summary>
        [TestCase("passes", ID = 901, Type = TestType.BVT, Groups = new string[] { "fast" })]
        [Parameter("p")]
        public LogResult First(string p) { Calls += "First " + p + " " + harness.User + ";"; return LogResult.Pass; }

        /// <summary>
        /// Returns Abort, so the harness reports the remaining cases as aborted without calling
        /// them.
        /// </summary>
        [TestCase("aborts", ID = 902, Type = TestType.Performance, Groups = new string[] { "fast", "slow" }, Weight = 2)]
        public LogResult Second() { Calls += "Second;"; return LogResult.Abort; }

        [TestCase("aborted", ID = 903, Type = TestType.Stress)]
        public LogResult Third() { Calls += "Third;"; return LogResult.Pass; }

        /// <summary>
        /// Throwing TestSkippedException makes the result Skip.
        /// </summary>
        [TestCase("skips", ID = 904, Type = TestType.UnitTest)]
        public LogResult Skips() { throw new TestSkippedException("not on this device"); }
    }

    // a test case whose string parameter has no [Parameter]: its saved default is ""
    public class TuxDefaultsSuite
    {
        /// <summary>
        /// Not a TestSuite: it is used only to build a test list from its method.
        /// </summary>
        [TestCase("named", ID = 905)]
        public LogResult Named(string name) { return LogResult.Pass; }
    }

    // TuxNet's logger, options and random generator are static: run alone
    [CollectionDefinition("TuxNet", DisableParallelization = true)]
    public class TuxNetCollection { }

    [Collection("TuxNet")]
    public class TuxNetTests : IDisposable
    {
        /// <summary>
        /// The location of this assembly, which holds the suites the harness loads.
        /// </summary>
        static readonly string asm = typeof(TuxTrialSuite).Assembly.Location;
        readonly string dir = Path.Combine(Path.GetTempPath(), "tuxnet-" + Guid.NewGuid().ToString("N"));

        public TuxNetTests() { Directory.CreateDirectory(dir); }

        public void Dispose()
        {
            // Closed before dir is deleted, since the log file lives there.
            LoggerServer.Close();
            // Puts back each logger setting these tests change.
            LoggerServer.Path = LogUtils.VirtualRelease;
            LoggerServer.FileName = "results";
            LoggerServer.Level = GlobalLogger.VerboseLevel.Debug;
            LoggerServer.TimeStamp = true;
            Directory.Delete(dir, true);
        }

        [Fact]
        public void HarnessRunsTheSuiteAndAbortsTheRestAfterAnAbort()
        {
            // values that start with '/' are switches to CommandLine: the assembly by a relative name, the log by LoggerServer.Path
            string log = Run("-user", "bob");
            // Trace: Begin; Init before First with p and bob; Init before Second, which aborts.
            // Third and Skips are not called, and then End runs.
            Assert.Equal("Begin;Init;First p bob;Init;Second;End;", TuxTrialSuite.Calls);
            Assert.Contains("TuxTrialSuite.First = Pass", log);
            Assert.Contains("TuxTrialSuite.Second = Abort", log);
            Assert.Contains("TuxTrialSuite.Third = Abort (Prior test case returned LogResult.Abort)", log);
        }

        [Fact]
        public void TestThatThrowsTestSkippedExceptionIsSkipped()
        {
            // Only Skips runs.
            Assert.Contains("TuxTrialSuite.Skips = Skip", Run("-tests", "Skips"));
        }

        [Fact]
        public void RunUntilTriesUpToItsMaximumAndAtLeastOnce()
        {
            // First always passes, so running until a Fail uses all 3 tries; with 0 it still runs
            // once. Run resets Calls, so each count covers a single run.
            Run("-tests", "First", "-rununtil", "Fail:3");
            Assert.Equal(3, System.Text.RegularExpressions.Regex.Matches(TuxTrialSuite.Calls, "First").Count);
            Run("-tests", "First", "-rununtil", "Fail:0");
            Assert.Single(System.Text.RegularExpressions.Regex.Matches(TuxTrialSuite.Calls, "First"));
        }

        // runs TuxTrialSuite through TestHarness as App.Main does, and returns the log
        string Run(params string[] options)
        {
            // Reset so Calls holds only this run.
            TuxTrialSuite.Calls = "";
            // With -logfile run, the log goes to run.log in dir.
            LoggerServer.Path = dir;
            string cwd = Environment.CurrentDirectory;
            // The assembly is named by file only, so the current directory must be its folder
            // until the run ends.
            Environment.CurrentDirectory = Path.GetDirectoryName(asm);
            try
            {
                string[] args = { "-assembly", Path.GetFileName(asm), "-suites", "TuxTrialSuite", "-logfile", "run" };
                new TestHarness(System.Linq.Enumerable.ToArray(System.Linq.Enumerable.Concat(args, options))).Execute();
            }
            finally
            {
                Environment.CurrentDirectory = cwd;
            }
            return File.ReadAllText(Path.Combine(dir, "run.log"));
        }

        [Fact]
        public void OptionsParseTheCommandLine()
        {
            // Lists are split at ';', and -priority 1 maps to BelowNormal.
            Options o = Options.Load(new string[] { "-assembly", "a.dll", "-suites", "S1;S2", "-testid", "1;2", "-loglevel", "Copious",
                "-rununtil", "Pass:3", "-nobegin", "-priority", "1", "-repeat", "2", "-stress" });
            Assert.Equal("a.dll", o.AssemblyName);
            Assert.Equal(new string[] { "S1", "S2" }, o.SuiteList);
            Assert.Equal(new string[] { "1", "2" }, o.TestIdList);
            Assert.Equal(GlobalLogger.VerboseLevel.Copious, o.LogLevel);
            Assert.Equal(LogResult.Pass, o.RunUntil.Result);
            Assert.Equal(3u, o.RunUntil.MaxTries);
            Assert.True(o.DisableSuiteBegin && o.Stress && !o.DisableSuiteEnd);
            Assert.Equal(System.Threading.ThreadPriority.BelowNormal, o.Priority);
            Assert.Equal(2, o.Repeat);

            // A log level may be a number: 1 is Info. -rununtil without a count allows
            // uint.MaxValue tries.
            Assert.Equal(GlobalLogger.VerboseLevel.Info, Options.Load(new string[] { "-loglevel", "1" }).LogLevel);
            RunUntilInfo untilFail = Options.Load(new string[] { "-rununtil", "Fail" }).RunUntil;
            Assert.Equal(LogResult.Fail, untilFail.Result);
            Assert.Equal(uint.MaxValue, untilFail.MaxTries);
            // These are rejected: a three-part -rununtil, an unknown switch, a value where a
            // switch is expected, and -@ without a file.
            Assert.Throws<ArgumentException>(() => Options.Load(new string[] { "-rununtil", "Pass:1:2" }));
            Assert.Throws<ArgumentException>(() => Options.Load(new string[] { "-bogus" }));
            Assert.Throws<ArgumentException>(() => Options.Load(new string[] { "assembly", "a.dll" }));
            Assert.Throws<ArgumentException>(() => Options.Load(new string[] { "-@" }));
        }

        [Fact]
        public void OptionsComeFromATxtOrAnXmlFileAndTheCommandLineOverrides()
        {
            string txt = Path.Combine(dir, "cmd.txt");
            // The quotes keep the space in the assembly name, and the trailing line end is
            // accepted.
            File.WriteAllText(txt, "-assembly \"my tests.dll\" -suites S1 -shuffle\r\n");
            Options o = Options.Load(new string[] { "-@", txt });
            Assert.Equal("my tests.dll", o.AssemblyName);
            Assert.Equal(new string[] { "S1" }, o.SuiteList);
            Assert.True(o.Shuffle);
            // Command-line values after the file override the file's values.
            o = Options.Load(new string[] { "-@", txt, "-suites", "S2" });
            Assert.Equal("my tests.dll", o.AssemblyName);
            Assert.Equal(new string[] { "S2" }, o.SuiteList);

            string xml = Path.Combine(dir, "opts.xml");
            // The XML file holds serialized Options, and -repeat on the command line then replaces
            // its Repeat.
            File.WriteAllText(xml, "<Options><AssemblyName>x.dll</AssemblyName><Repeat>4</Repeat><SuiteList><string>A</string></SuiteList></Options>");
            o = Options.Load(new string[] { "-@", xml, "-repeat", "5" });
            Assert.Equal("x.dll", o.AssemblyName);
            Assert.Equal(new string[] { "A" }, o.SuiteList);
            Assert.Equal(5, o.Repeat);
            // A missing options file raises IOException.
            Assert.Throws<IOException>(() => Options.Load(new string[] { "-@", Path.Combine(dir, "none.txt") }));
        }

        static string[] Selected(TestRunInfo info)
        {
            info.AssemblyName = asm;
            info.SuiteNames = new string[] { "TuxTrialSuite" };
            // One assembly with one suite, so the first of each is the only one.
            TestCaseConfiguration[] cases = TestListBuilder.CreateTestList(info).GetAssemblies()[0].GetSuites()[0].GetTestCases();
            return Array.ConvertAll(cases, c => c.Name);
        }

        [Fact]
        public void TestListSelectsByTypeGroupIdAndName()
        {
            Assert.Equal(new string[] { "First", "Second", "Third", "Skips" }, Selected(new TestRunInfo()));
            Assert.Equal(new string[] { "Second" }, Selected(new TestRunInfo { TestTypes = new string[] { "performance" } }));
            Assert.Equal(new string[] { "First", "Second" }, Selected(new TestRunInfo { TestGroups = new string[] { "fast" } }));
            // Selected by id, the cases follow the order of the ids given.
            Assert.Equal(new string[] { "Third", "First" }, Selected(new TestRunInfo { TestIds = new string[] { "903", "901" } }));
            // Names and ids add up: Third comes by name and First by id, while the unknown name
            // Nope is ignored.
            Assert.Equal(new string[] { "Third", "First" }, Selected(new TestRunInfo { TestNames = new string[] { "Third", "Nope" }, TestIds = new string[] { "901" } }));
            // Type names match in any case, as "performance" shows; an unknown type throws.
            Assert.Throws<ArgumentException>(() => Selected(new TestRunInfo { TestTypes = new string[] { "Nightly" } }));
        }

        [Fact]
        public void SavedTestListKeepsWeightsAndParameters()
        {
            string file = Path.Combine(dir, "list.xml");
            // Built from the methods' attributes and saved; reading the file back must keep Weight
            // 2 and First's parameter.
            TestListBuilder.CreateTestList(Array.ConvertAll(new string[] { "First", "Second" }, n => typeof(TuxTrialSuite).GetMethod(n)), asm).Save(file);
            TestSuiteConfiguration suite = new TestConfiguration(file).GetAssemblies()[0].GetSuite("TuxTrialSuite");
            Assert.Equal(2.0, suite.GetTestCase("Second").Weight);
            Assert.Equal(new object[] { "p" }, suite.GetTestCase("First").GetParameters(typeof(TuxTrialSuite).GetMethod("First").GetParameters()));
            Assert.Empty(suite.GetTestCase("Second").GetParameters(new System.Reflection.ParameterInfo[0]));
            // With the saved value removed, First's parameter is read as null.
            File.WriteAllText(file, File.ReadAllText(file).Replace("<String>p</String>", ""));
            Assert.Equal(new object[] { null }, new TestConfiguration(file).GetAssemblies()[0].GetSuite("TuxTrialSuite").GetTestCase("First").GetParameters(typeof(TuxTrialSuite).GetMethod("First").GetParameters()));
            System.Reflection.MethodInfo named = typeof(TuxDefaultsSuite).GetMethod("Named");
            TestSuiteConfiguration defaults = TestListBuilder.CreateTestList(new[] { named }, asm).GetAssemblies()[0].GetSuite("TuxDefaultsSuite");
            // Unlike the removed value above, the saved default is read back as an empty string,
            // not null.
            Assert.Equal(new object[] { "" }, defaults.GetTestCase("Named").GetParameters(named.GetParameters()));
        }

        [Fact]
        public void StringToTestTypeAcceptsEveryType()
        {
            foreach (TestType type in Enum.GetValues(typeof(TestType)))
                Assert.Equal(type, TestCaseAttribute.StringToTestType(type.ToString().ToUpper()));
            Assert.Throws<ArgumentException>(() => TestCaseAttribute.StringToTestType("Nightly"));
        }

        [Fact]
        public void ResultSummaryIsTheGravestResult()
        {
            LogResultManager results = new LogResultManager();
            // An empty manager sums to Pass.
            Assert.Equal(LogResult.Pass, results.Summary);
            results.Add(null, LogResult.Inconclusive);
            Assert.Equal(LogResult.Inconclusive, results.Summary);
            results.Fail("broken");
            results.Add("skipped", LogResult.Skip);
            // The Fail outranks both the earlier Inconclusive and the later Skip.
            Assert.Equal(LogResult.Fail, results.Summary);
            results.Clear();
            Assert.Equal(LogResult.Pass, results.Summary);
        }

        [Fact]
        public void LoggerDropsCommentsAboveItsLevelAndAddsTheExtension()
        {
            LoggerServer.Path = dir;
            LoggerServer.FileName = "levels";
            LoggerServer.TimeStamp = false;
            // At Info level, the Debug comment below is dropped.
            LoggerServer.Level = GlobalLogger.VerboseLevel.Info;
            GlobalLogger.AddComment("shown {0}", 1);
            GlobalLogger.AddComment(GlobalLogger.VerboseLevel.Debug, "hidden {0}", 2);
            // With no arguments the braces are kept as written, not treated as a format string.
            GlobalLogger.AddComment("{kept as it is}");
            // Logged as "*** TEST id: name = result (reason)".
            LoggerServer.LogFormat.LogTestResult(7, "S.T", LogResult.Skip, "why");
            LoggerServer.Close();
            // Timestamps are off so the lines match exactly, and the file name gets .log added.
            Assert.Equal(new string[] { "shown 1", "{kept as it is}", "*** TEST 7: S.T = Skip (why)" }, File.ReadAllLines(Path.Combine(dir, "levels.log")));
        }
    }
}

/*
 * Exercises the device utility library against a simulated device held in a per-test temporary
 * folder, one xUnit fact per area: XML, command-line parsing, files, logging, timing, random data,
 * device information, registry, shared data, processes, network shares, screen capture, input
 * modes and performance logs. The constructor creates the folder and points CEDEVICE_DIR into it,
 * and tests change further CEDEVICE_* variables through Set. Set keeps the first original value of
 * each variable, and Dispose restores those values, clears the cached DeviceInfo state and deletes
 * the folder. Tests that change the device's language or product call FreshDevice before the
 * library reads the device again.
 */
using System;
using System.Collections;
using System.IO;
using System.Reflection;
using System.Text;
using System.Threading;
using System.Xml;
using Microsoft.MobileDevices.SystemInformation;
using Microsoft.MobileDevices.Utils;
using Microsoft.MobileDevices.Utils.CePerf;
using Microsoft.MobileDevices.Utils.TTracker;
using Microsoft.MobileDevices.Utils.Xml;
using Microsoft.WindowsCE.Win32API;
using Xunit;
using Reg = Microsoft.MobileDevices.Utils.Registry;
using UProcess = Microsoft.MobileDevices.Utils.Process;

namespace Microsoft.MobileDevices.Tests
{
    // Microsoft.MobileDevices.Utils on the device stand-in (stubs/device, set through CEDEVICE_* variables)
    public class UtilsTests : IDisposable
    {
        /// <summary>
        /// Dark is given an explicit value so the XML round trip shows the enum is written and read
        /// by name rather than by number.
        /// </summary>
        public enum Shade { Light, Dark = 7 }
        /// <summary>
        /// Mixes public fields, a property, an enum and an array so one serialize and deserialize
        /// pass covers each kind of member.
        /// </summary>
        public class Sample { public int Count; public string Name; public Shade Shade; public string[] Tags; public int Size { get; set; } }

        /// <summary>
        /// The GUID makes the folder unique per test instance, so tests never see each other's
        /// files or device state.
        /// </summary>
        readonly string dir = Path.Combine(Path.GetTempPath(), "utils-" + Guid.NewGuid().ToString("N"));
        /// <summary>
        /// Maps each variable name to its value before the first Set in this test; a null value
        /// means the variable was unset and is removed again on restore.
        /// </summary>
        readonly Hashtable saved = new Hashtable();

        /// <summary>
        /// xUnit builds a new instance for every fact, so each test starts with its own empty
        /// folder and device.
        /// </summary>
        public UtilsTests()
        {
            Directory.CreateDirectory(dir);
            Set("CEDEVICE_DIR", P("device")); // a device of its own: registry, clock, named objects
        }

        public void Dispose()
        {
            foreach (DictionaryEntry e in saved)
                Environment.SetEnvironmentVariable((string)e.Key, (string)e.Value);
            // Clears the cache after restoring the variables, so the next test's first DeviceInfo
            // read sees that test's environment rather than this one's.
            FreshDevice();
            Directory.Delete(dir, true);
        }

        /// <summary>
        /// Paths are built with Path.Combine and so use the host separator, while some library
        /// results below use backslashes.
        /// </summary>
        string P(params string[] parts) { return Path.Combine(dir, Path.Combine(parts)); }

        void Set(string name, string value)
        {
            // Only the first call records the original, so a test that sets the same variable
            // twice still gets the pre-test value back in Dispose.
            if (!saved.ContainsKey(name))
                saved[name] = Environment.GetEnvironmentVariable(name);
            Environment.SetEnvironmentVariable(name, value);
        }

        // DeviceInfo.Device keeps what it read once
        static void FreshDevice()
        {
            // Setting the private static field to null forces the next access to read the
            // CEDEVICE_* variables again instead of returning the device read earlier.
            typeof(DeviceInfo).GetField("device", BindingFlags.NonPublic | BindingFlags.Static).SetValue(null, null);
        }

        [Fact]
        public void XmlHelperRoundTrips()
        {
            XmlHelper.Serialize(P("s.xml"), new Sample { Count = 3, Name = "n", Shade = Shade.Dark, Tags = new[] { "a", "b" }, Size = 9 });
            Sample s = (Sample)XmlHelper.Deserialize(typeof(Sample), P("s.xml"));
            Assert.Equal("3 n Dark a,b 9", string.Join(" ", s.Count, s.Name, s.Shade, string.Join(",", s.Tags), s.Size));
            File.WriteAllText(P("h.xml"), "<?xml version=\"1.0\"?>\n<Sample><Count>4</Count></Sample>"); // written by hand
            Assert.Equal(4, ((Sample)XmlHelper.Deserialize(typeof(Sample), P("h.xml"))).Count);
            // Deserializing gives a two-element array, so the null in the middle is dropped rather
            // than kept as an empty entry.
            XmlHelper.Serialize(P("n.xml"), new Sample { Tags = new[] { "a", null, "b" } }); // a null element is left out, as a null member is
            Assert.Equal(new[] { "a", "b" }, ((Sample)XmlHelper.Deserialize(typeof(Sample), P("n.xml"))).Tags);
            // Serialize with only an object and no file path is expected to reject an ArrayList.
            Assert.Throws<ArgumentException>(() => XmlHelper.Serialize(new ArrayList()));
            Assert.Equal(Shade.Dark, XmlHelper.StringToEnum(typeof(Shade), "Dark"));
            // Parsing is case-sensitive, so "dark" does not match Dark.
            Assert.Throws<ArgumentException>(() => XmlHelper.StringToEnum(typeof(Shade), "dark"));
        }

        [Fact]
        public void XmlDocumentExBuildsAndCompares()
        {
            XmlDocumentEx doc = new XmlDocumentEx(P("d.xml"));
            XmlNode item = doc.AddNode(doc.CreateRoot("root"), "item", "one");
            doc.AddAttribute(item, "id", 1);
            doc.AddNodeToRoot("item", "two");
            doc.Save();
            XmlDocumentEx copy = new XmlDocumentEx(doc.FileName);
            copy.Load();
            Assert.Equal("<root><item id=\"1\">one</item><item>two</item></root>", copy.OuterXml);
            Assert.True(doc.ContentsEquals(copy) && doc.ContentsEqualsUsingNodeComparison(copy));
            // Passing the first item's own attributes picks it out: the second item has no id
            // attribute, so only one element matches.
            Assert.Equal("one", Assert.Single(copy.GetElementsByAttributes(null, "item", item.Attributes)).InnerText);
            copy.DocumentElement.LastChild.InnerText = "three";
            // Only the copy's second item text changed, yet both the string comparison and the
            // node-by-node comparison report a difference.
            Assert.False(doc.ContentsEquals(copy) || doc.ContentsEqualsUsingNodeComparison(copy));
            XmlDocumentEx a = new XmlDocumentEx(), b = new XmlDocumentEx(), c = new XmlDocumentEx();
            a.LoadXml("<?xml version=\"1.0\"?><root><item>one</item></root>");
            b.LoadXml("<?xml version=\"1.0\"?><root><item>one</item></root>");
            c.LoadXml("<?xml version=\"1.0\"?><root><item>two</item></root>");
            Assert.True(a.ContentsEquals(b) && a.ContentsEqualsUsingNodeComparison(b));
            Assert.False(a.ContentsEquals(c) || a.ContentsEqualsUsingNodeComparison(c));
            a.AddNodeToRoot("item", "more");
            Assert.Equal("more", a.DocumentElement.LastChild.InnerText);
            b.LoadXml("<?xml version=\"1.0\"?><root/>");
            c.LoadXml("<?xml version=\"1.0\"?><root/>");
            Assert.True(b.ContentsEquals(c));
            Assert.False(a.ContentsEquals(c));
            // The attributes come from the last element f (b="2" a="1"). The first i matches with
            // the same values in another order, the second has the values swapped, the third has
            // other names, the fourth has none, and f itself is excluded by the element name "i".
            b.LoadXml("<r><i a=\"1\" b=\"2\">match</i><i b=\"1\" a=\"2\"/><i x=\"2\" y=\"1\"/><i/><f b=\"2\" a=\"1\"/></r>");
            Assert.Equal("match", Assert.Single(b.GetElementsByAttributes(null, "i", b.DocumentElement.LastChild.Attributes)).InnerText);
        }

        [Fact]
        public void CommandLinePassesCommandsWithData()
        {
            ArrayList seen = new ArrayList();
            // Both / and - mark a command; a following word without a prefix becomes its data, so
            // v, followed directly by /tool, gets empty data. The callback always returns true, so
            // every pair is passed on.
            Assert.True(new CommandLine(new[] { "/dev", "manual", "-v", "/tool", "Prod" }).Parse((c, d) => seen.Add(c + "=" + d) >= 0));
            Assert.Equal(new[] { "dev=manual", "v=", "tool=Prod" }, seen.ToArray());
            // With no arguments the callback is never called and Parse returns false.
            Assert.False(new CommandLine().Parse((c, d) => c != null));
            // A first argument without a / or - prefix is rejected.
            Assert.Throws<ArgumentException>(() => new CommandLine(new[] { "dev" }).Parse((c, d) => true));
            seen.Clear();
            // The callback returns false for "bad", which stops parsing: c is never reported and
            // Parse returns false.
            Assert.False(new CommandLine(new[] { "/a", "x", "/bad", "/c", "y" }).Parse((c, d) => seen.Add(c) >= 0 && c != "bad"));
            Assert.Equal(new[] { "a", "bad" }, seen.ToArray());
        }

        [Fact]
        public void MiscFindsCopiesAndConverts()
        {
            Directory.CreateDirectory(P("a", "b"));
            File.WriteAllText(P("a", "b", "x.log"), "");
            File.WriteAllText(P("a", "b", "x1.log"), "");
            // The search descends into subfolders; x1.log is not returned because the name must
            // match exactly. The result uses a backslash separator.
            Assert.EndsWith("b\\x.log", Misc.FindFile(dir, "x.log"));
            Assert.Equal("", Misc.FindFile(dir, "y.log"));
            Assert.Throws<DirectoryNotFoundException>(() => Misc.FindFile(P("none"), "x.log"));
            // x.log and x1.log both exist, so the first free numbered name is x2.log.
            Assert.Equal(P("a", "b", "x2.log"), Misc.GenerateFilename(P("a", "b", "x.log")));
            // Decimal 255 becomes FF and 0 stays 0, with no padding to two digits.
            Assert.Equal("FF0", Misc.GetHexFromString("255") + Misc.GetHexFromString("0"));
            // %1 and %2 become {0} and {1}, !d! becomes the :d format, %n a newline, %% a single
            // percent, and literal braces are doubled so string.Format keeps them.
            Assert.Equal("File {0} has {1:d} lines\n{{x}} 100%", Misc.FormatMessageToStringFormat("File %1 has %2!d! lines%n{x} 100%%"));
            Assert.True(Misc.ImplementsInterface(typeof(ArrayList), typeof(IList)) && !Misc.ImplementsInterface(typeof(Sample), typeof(IList)));
            Assert.Equal(DateTime.FromOADate(36585.75), Misc.VariantTimeToDateTime(36585.75));
            MemoryStream to = new MemoryStream();
            Misc.CopyStream(new MemoryStream(new byte[3000]), to);
            Assert.Equal(3000, to.Length);
            Assert.Empty(Misc.GetStorageCards()); // no root folder is a storage card here
        }

        [Fact]
        public void FilesWriteAndReadBesideTheLibrary()
        {
            // A bare file name given to Files is placed in the library's application folder, so
            // the test builds the same full path to read and delete it.
            string name = Guid.NewGuid().ToString("N") + ".txt", file = Path.Combine(Misc.GetAppFolder(), name);
            try
            {
                Assert.True(Files.WriteTextFile(name, "zero\none two\nthree"));
                Assert.Equal("zero\none two\nthree", Files.ReadTextFile(name));
                Assert.Equal("one two three", Files.GetLineFromFile(file, 1) + " " + Files.GetLineFromFileContaining(file, "hr"));
                // The file has three lines (0 to 2), so index 3 is past the end and gives null.
                Assert.Null(Files.GetLineFromFile(file, 3));
            }
            finally { File.Delete(file); }
            // After the file is deleted, reading returns null rather than throwing.
            Assert.Null(Files.ReadTextFile(name));
            Directory.CreateDirectory(P("from", "sub"));
            File.WriteAllText(P("from", "sub", "f"), "x");
            // The copy is recursive: the file in sub arrives under to/sub, a folder that did not
            // exist before.
            Files.CFCopyDirectory(P("from"), P("to"));
            Assert.Equal("x", File.ReadAllText(P("to", "sub", "f")));
        }

        [Fact]
        public void LogWritesByLevelAndDebugMessageBoxIsQuiet()
        {
            StringBuilder sb = new StringBuilder();
            Log log = new Log(false) { Verbose = 1, DebugOut = false, WD = s => sb.Append(s) };
            log.WriteLine("a {0}", 1);
            // Level 2 exceeds Verbose 1, so this line is dropped, while Warning at level 1 is
            // written with its prefix.
            log.WriteLine(2, "hidden");
            log.Warning(1, "w");
            log.Error("e");
            // WD receives each line with a CRLF ending; DebugOut is off so nothing goes to the
            // debugger.
            Assert.Equal("a 1\r\nWarning: w\r\nError: e\r\n", sb.ToString());
            DebugMessageBox.Show("inactive: not shown");
            DebugHelper.WriteObject("a string has an indexer");
            DebugHelper.Write(new object[] { 1, null });
            // Writing an array indents its elements, and the level must be back at zero
            // afterwards.
            Assert.Equal(0, System.Diagnostics.Debug.IndentLevel);
            // When inactive, Verify answers true without asking.
            Assert.True(DebugMessageBox.Verify("inactive: not asked"));
        }

        [Fact]
        public void StopWatchMeasures()
        {
            StopWatch w = new StopWatch();
            w.Start(TimeSpan.FromMilliseconds(40));
            Assert.False(w.Finished());
            Thread.Sleep(60);
            Assert.True(w.Finished());
            // Start on a running watch throws, even after its timeout has passed.
            Assert.Throws<InvalidOperationException>(() => w.Start());
            w.Stop();
            Assert.Throws<InvalidOperationException>(() => w.Stop());
            w.Reset();
            // Reset clears the elapsed time after the watch has been stopped.
            Assert.Equal(TimeSpan.Zero, w.Elapsed);
        }

        [Fact]
        public void RandomGenRepeatsForASeed()
        {
            // Setting Seed rebuilds the generator, so the same seed yields the same address twice.
            RandomGen.Seed = 5;
            string first = RandomGen.Rand.NextEmailAddress();
            RandomGen.Seed = 5;
            Assert.Equal(first, RandomGen.Rand.NextEmailAddress());
            DateTime start, end;
            RandomGen.Rand.NextMeetingSlot(new DateTime(2000, 1, 1), new DateTime(2000, 2, 1), 30, out start, out end);
            Assert.True(start.Minute % 30 == 0 && start.Second == 0 && (end - start).TotalMinutes == 30);
            // A negative byte count is rejected.
            Assert.Throws<ArgumentException>(() => RandomGen.Rand.NextBytes(-1));
            ArrayList orders = new ArrayList();
            for (int i = 0; i < 20; i++)
            {
                object[] pair = { 1, 2 };
                RandomGen.Rand.Shuffle(pair);
                if (!orders.Contains(pair[0])) orders.Add(pair[0]);
            }
            // Twenty shuffles of a pair all give the same order with chance 2 × (1/2)^20, about
            // two in a million, so seeing both first values proves the shuffle varies.
            Assert.Equal(2, orders.Count); // either order
        }

        [Fact]
        public void RandomStringUsesTheDeviceLanguage()
        {
            Set("CEDEVICE_LCID", "1041");
            RandomString r = new RandomString();
            Assert.Equal(PlatformLanguage.Japanese, r.Language);
            // With language 1041 the device reports Japanese and generated text stays in the range
            // U+3040 to U+30FF.
            foreach (char c in r.NextString(10, 20))
                Assert.InRange(c, '\u3040', '\u30FF');
            foreach (char c in r.NextStringDelimited(20, 21, ',', 5))
                Assert.True(c == ',' || (c >= '\u3040' && c <= '\u30FF'));
            Set("CEDEVICE_LCID", "9999");
            RandomString all = new RandomString();
            Assert.Equal(PlatformLanguage.All, all.Language);
            // Changing all's language after construction must not affect r, which keeps Japanese.
            all.Language = PlatformLanguage.Russian; // each instance keeps its own language
            foreach (char c in r.NextString(10, 20))
                Assert.InRange(c, '\u3040', '\u30FF');
            // Even over the whole Unicode range no surrogate halves are produced.
            Assert.DoesNotContain(r.NextString(UnicodeRange.All, 500, 501), char.IsSurrogate);
        }

        [Fact]
        public void ProblemStringsOfTheDeviceLanguage()
        {
            Set("CEDEVICE_LCID", "1041");
            // The problem strings read DeviceInfo, so the cache is cleared to pick up 1041.
            FreshDevice();
            string general = InternationalProblemString.GetProblemString();
            Assert.Equal(28, general.Length); // special symbols, trail bytes, boundary characters, double-byte space
            Assert.Equal("\u301C\u30BD\u4E9C\u3000", "" + general[0] + general[9] + general[21] + general[27]);
            Assert.Equal("\u3000", InternationalProblemString.ProblemStringForType(ProblemCharacterType.DoubleByteSpace));
            Assert.StartsWith("\u30BD\u8868\u80FD", InternationalProblemString.ProblemStringForScenario(TestScenario.Filename));
            // For 1033 both the scenario string and the trail-byte string are "TestString", so the
            // concatenation is that text twice.
            Assert.Equal("TestString", InternationalProblemString.ProblemStringForScenario("1033", TestScenario.Network) + InternationalProblemString.ProblemStringForType("1033", ProblemCharacterType.TrailByte));
        }

        [Fact]
        public void ProblemStringOfUnknownLanguageIsEnglish()
        {
            // The unknown-language warning is written to the console, so output is captured here
            // and restored in finally even if the assertion fails.
            TextWriter old = Console.Out;
            StringWriter o = new StringWriter();
            Console.SetOut(o);
            try { Assert.Equal("The quick brown fox jumps under the lazy dog. ", InternationalProblemString.ProblemStringForScenario("9999", TestScenario.TextDisplay)); }
            finally { Console.SetOut(old); }
            // Language 9999 falls back to the English sentence and reports the unsupported
            // language.
            Assert.Contains("[Warning] Language 9999 is not supported", o.ToString());
        }

        [Fact]
        public void DeviceInfoTellsTheDevice()
        {
            Set("CEDEVICE_LCID", "1041");
            Set("CEDEVICE_SKU", "CDMA");
            Set("CEDEVICE_PRODUCT", "SmartPhone");
            Set("CEDEVICE_FEATURE_C0020003", "1");
            DeviceInfo d = new DeviceInfo();
            // LanguageHex is the LCID as four hex digits: 1041 is 0x411, written 0411.
            Assert.Equal("1041 0411 CDMA SmartPhone", string.Join(" ", d.Language, d.LanguageHex, d.SKU, d.Product));
            Assert.True(d.IsSmartPhone && d.IsPhoneCDMA && d.isEastAsia() && d.VibrateSupported);
            Assert.False(d.IsPocketPC || d.GPRSSupported || d.IsKeyboardPresent);
            uint one = 1;
            // The keyboard flag is read from this registry value on each access, so the same
            // instance reports true after the write.
            Reg.WriteRegDword(Reg.HKEY_CURRENT_USER, "Software\\Microsoft\\Shell", "HasKeyboard", ref one);
            Assert.True(d.IsKeyboardPresent);
            Assert.Equal("1.0", VersionDetail.VersionDetails.RadioVersion); // the stand-in's default
            Set("CEDEVICE_SKU", new string('x', 1000)); // more than the device's buffer holds
            // An SKU longer than the device buffer is reported as Unknown rather than truncated.
            Assert.Equal("Unknown", new DeviceInfo().SKU);
        }

        [Fact]
        public void DeviceDataFromTheDeviceOrXml()
        {
            DeviceData d = new DeviceData();
            // With no CEDEVICE language, SKU or product set, the device defaults are 1033, GSM and
            // PocketPC, and the name comes from the device information.
            Assert.Equal("1033 GSM PocketPC " + new Microsoft.WindowsCE.DeviceInformation().Name, string.Join(" ", d.Language, d.SKU, d.Platform, d.Name));
            string xml = "";
            foreach (string n in new[] { "DeviceID", "Language", "SKU", "ProductBuild", "OSBuild", "Product", "Platform", "CPU", "Name" })
                xml += "<" + n + ">" + n + "</" + n + ">";
            File.WriteAllText(P("d.xml"), "<Device>" + xml + "</Device>");
            // Each element's text is its own name, so every property shows which element it was
            // read from.
            d = new DeviceData(P("d.xml"));
            Assert.Equal("DeviceID SKU OSBuild CPU", string.Join(" ", d.DeviceID, d.SKU, d.OSBuild, d.CPU));
        }

        [Fact]
        public void DiskFreeSpaceAndMemory()
        {
            DiskFreeSpace f = new DiskFreeSpace(dir);
            Assert.True(f.TotalNumberOfBytes >= f.TotalNumberOfFreeBytes && f.FreeBytesAvailable > 0);
            // A folder that does not exist is rejected with ArgumentException.
            Assert.Throws<ArgumentException>(() => new DiskFreeSpace(P("none")));
            Memory.MEMORYSTATUS m = new Memory.MEMORYSTATUS();
            Memory.GlobalMemoryStatus(ref m);
            Assert.True(m.dwTotalPhys >= m.dwAvailPhys && m.dwAvailPhys > 0);
        }

        [Fact]
        public void SystemTimeArithmeticAndTheDeviceClock()
        {
            DateTime when = new DateTime(2024, 2, 28, 23, 30, 0, 5);
            Misc.SYSTEMTIME t = when;
            // SYSTEMTIME.Ticks is in FILETIME units, so it equals the date's file time when
            // treated as UTC.
            Assert.Equal((ulong)new DateTime(when.Ticks, DateTimeKind.Utc).ToFileTimeUtc(), t.Ticks);
            Assert.Equal(t, (Misc.SYSTEMTIME)(Misc.FILETIME)t);
            Assert.Equal(when.AddHours(1), (DateTime)(t + TimeSpan.FromHours(1)));
            // 28 February 2024 is a Wednesday; one day later, in the leap year, is Thursday 29
            // February, and the day of week is recomputed.
            Assert.Equal((ushort)DayOfWeek.Thursday, t.AddTicks(TimeSpan.TicksPerDay).wDayOfWeek);
            // A default SYSTEMTIME has month and day zero, which is not a valid date, so
            // conversion to FILETIME throws.
            Assert.Throws<System.ComponentModel.Win32Exception>(() => (Misc.FILETIME)new Misc.SYSTEMTIME());
            // The largest value converts to ticks and back unchanged.
            Assert.Equal(Misc.SYSTEMTIME.MaxValue, (Misc.SYSTEMTIME)Misc.SYSTEMTIME.MaxValue.Ticks);
            Assert.True(Math.Abs((Misc.GetLocalTime() - DateTime.Now).TotalSeconds) < 5);
            ((Misc.SYSTEMTIME)new DateTime(2030, 1, 2, 3, 4, 5)).MakeCurrentTime();
            // The clock set on the line before belongs to the simulated device, and local time now
            // reads about 2030 within five seconds.
            Assert.True(Math.Abs((Misc.GetLocalTime() - new DateTime(2030, 1, 2, 3, 4, 5)).TotalSeconds) < 5);
        }

        [Fact]
        public void ShortcutsBootAppsAndResets()
        {
            Assert.True(Misc.SHCreateShortcut(P("a.lnk"), "\\Windows\\a.exe"));
            // The shortcut file holds the target's length, a #, and the target: "\Windows\a.exe"
            // has 14 characters.
            Assert.Equal("14#\\Windows\\a.exe", File.ReadAllText(P("a.lnk")));
            Assert.NotEqual(0, Misc.RegisterAppToLaunchAtBoot("\\Windows\\a.exe", 90));
            StringBuilder sb = new StringBuilder(100);
            // Registering with order 90 writes the program path under HKLM Init as Launch90.
            Assert.True(Reg.ReadRegString(Reg.HKEY_LOCAL_MACHINE, "Init", "Launch90", sb, 100));
            Assert.Equal("\\Windows\\a.exe", sb.ToString());
            Misc.HardReset(); // only recorded by the stand-in
            Misc.SoftReset();
        }

        [Fact]
        public void RegistryReadsWritesAndEnumerates()
        {
            uint hk = Reg.HKEY_CURRENT_USER, n = 42, r = 0;
            StringBuilder sb = new StringBuilder(20);
            Assert.True(Reg.CreateRegKey(hk, "Software\\T\\A") && Reg.CreateRegKey(hk, "Software\\T\\B"));
            Assert.True(Reg.WriteRegString(hk, "Software\\T", "S", "text", 5) && Reg.WriteRegDword(hk, "Software\\T", "N", ref n));
            Assert.True(Reg.ReadRegString(hk, "Software\\T", "S", sb, 20) && Reg.ReadRegDword(hk, "Software\\T", "N", ref r));
            Assert.Equal("text 42", sb + " " + r);
            // Reading a value that does not exist returns false.
            Assert.False(Reg.ReadRegString(hk, "Software\\T", "None", sb, 20));
            Assert.True(Reg.DeleteRegKey(hk, "Software\\T\\A"));
            Reg.RegistryKeyEnumerator keys = new Reg.RegistryKeyEnumerator(hk, "Software\\T");
            // After A is deleted only B remains, so a second Next returns false.
            Assert.True(keys.Next() && keys.KeyName == "B" && !keys.Next());
            Assert.ThrowsAny<Exception>(() => new Reg.RegistryKeyEnumerator(hk, "Software\\None"));
        }

        [Fact]
        public void RegistryHelperKeepsEachType()
        {
            using (RegistryHelper h = new RegistryHelper())
            {
                uint created, d;
                string s;
                string[] multi;
                // No key is open yet, so setting a value reports an invalid handle.
                Assert.Equal(RegistryHelper.ERROR_INVALID_HANDLE, h.SetDwordValue("d", 1));
                Assert.Equal(0, h.CreateKey(RegistryHelper.HKEY_LOCAL_MACHINE, "Software\\H", out created));
                Assert.Equal(0, h.SetStringValue("s", "\u263A") + h.SetMultiStringValue("m", new[] { "a", "b" }) + h.SetDwordValue("d", 7));
                Assert.Equal(0, h.QueryStringValue("s", out s) + h.QueryMultiStringValue("m", out multi) + h.QueryDwordValue("d", out d));
                Assert.Equal("\u263A a,b 7", string.Join(" ", s, string.Join(",", multi), d));
                // Reading a DWORD value as a string fails with -1 instead of converting it.
                Assert.Equal(-1, h.QueryStringValue("d", out s)); // of another type
                // DeleteValue returns 0, then reading the removed value returns -1, so the sum is
                // -1.
                Assert.Equal(-1, h.DeleteValue("s") + h.QueryStringValue("s", out s));
            }
        }

        [Fact]
        public void DataShareResizesDeletesAndEnumerates() // across processes: DeviceTests
        {
            using (DataShare one = new DataShare("utils-share"))
            using (DataShare two = new DataShare("utils-share"))
            {
                // Both instances open the same named share, so writes through either are seen by
                // the other.
                one["a"] = "first";
                one["b"] = 2;
                one["c"] = "gone";
                // a grows past its first size and then shrinks back to "x", and setting c to null
                // removes it, leaving two entries.
                two["a"] = "longer than first";
                two["c"] = null;
                two["a"] = "x";
                // The snapshot from one shows the values written through two.
                IDictionary all = one.GetSnapshot();
                Assert.Equal("2 x 2", all.Count + " " + all["a"] + " " + all["b"]);
                // Enumerating two yields the same keys and values as the snapshot.
                foreach (DictionaryEntry e in two)
                    Assert.Equal(all[e.Key], e.Value);
                // the table's used size is an unsigned short: 6 header bytes, a and b 8 each, then 4 + 2 * 3 for "big"
                Assert.Throws<ArgumentOutOfRangeException>(() => one["big"] = new string('v', (65536 - 6 - 8 - 8 - 4 - 6) / 2));
                // 32752 characters at two bytes each is 65504, plus the 32 bytes already counted
                // gives 65536, one past the unsigned short limit; the failed write leaves the
                // existing entries untouched.
                Assert.Equal("x 2", two["a"] + " " + two["b"]);
            }
        }

        [Fact]
        public void ProcessRunsPrograms()
        {
            string file = P("out.txt");
            // CreateProcessWait returns only after the command ends, so the file is ready on the
            // next line.
            UProcess.CreateProcessWait("sh -c \"echo ran > " + file + "\"");
            Assert.Equal("ran\n", File.ReadAllText(file));
            Assert.Equal(3, UProcess.CreateProcessExitCode("sh -c \"exit 3\""));
            UProcess.CreateProcess("\"/bin/sh\" -c \"sleep 0.3; echo bg > " + file + "\"");
            // CreateProcess does not wait: the background command sleeps 0.3 seconds first, so the
            // file still holds the old text here.
            Assert.Equal("ran\n", File.ReadAllText(file));
            Thread.Sleep(1000);
            Assert.Equal("bg\n", File.ReadAllText(file));
            // A 200 ms wait on a five-second command throws.
            Assert.Throws<Win32APIException>(() => UProcess.CreateProcessWait("sleep 5", 200));
            Assert.Throws<ArgumentException>(() => UProcess.CreateProcess("\"unclosed"));
            Assert.True(File.Exists(UProcess.GetProcessName()));
            // Results: "true" ends normally; the 300 ms limit with -1 gives TIMEOUT; the 5000 ms
            // limit with a 300 ms second value gives HUNG; a missing program gives FAIL.
            Assert.Equal("OK TIMEOUT HUNG FAIL", string.Join(" ", UProcess.CreateProcessDebug("true"), UProcess.CreateProcessDebug("sleep 5", 300, -1),
                UProcess.CreateProcessDebug("sleep 5", 5000, 300), UProcess.CreateProcessDebug("\\no\\such.exe")));
        }

        [Fact]
        public void MountNetworkShareMountsUncPaths()
        {
            Directory.CreateDirectory(P("shares", "server", "share", "sub"));
            Directory.CreateDirectory(P("shares", "build-srv", "drop"));
            File.WriteAllText(P("shares", "server", "share", "sub", "f.txt"), "on share");
            Set("CEDEVICE_SHARES", P("shares"));
            Set("CEDEVICE_NETWORK", P("Network"));
            // The mount root is given without a leading slash, and the returned path is that root
            // with a leading backslash and backslash separators.
            string net = dir.TrimStart('/') + "/Network";
            Assert.Equal("\\" + net + "\\mountPoint0\\sub\\f.txt", Network.MountNetworkShare("\\\\server\\share\\sub\\f.txt", net, "d\\u", "p"));
            Assert.Equal("on share", File.ReadAllText(P("Network", "mountPoint0", "sub", "f.txt")));
            // Each mount takes the next numbered mount point, so the second share is mountPoint1.
            Assert.Equal("\\" + net + "\\mountPoint1", Network.MountNetworkShare("\\\\build-srv\\drop", net, "d\\u", "p"));
            // A share that does not exist under CEDEVICE_SHARES throws.
            Assert.Throws<Win32APIException>(() => Network.MountNetworkShare("\\\\server\\none", net, "d\\u", "p"));
        }

        [Fact]
        public void CaptureScreenWritesABitmap()
        {
            // A screen can be captured only when a display is set.
            if (Environment.GetEnvironmentVariable("DISPLAY") != null) // under Xvfb
            {
                byte[] bmp = File.ReadAllBytes(Capture.CaptureScreen(P("s.bmp"), new RECT { left = 10, top = 10, right = 60, bottom = 40 }));
                // The rectangle is 50 by 30 pixels; each row is 50 × 3 = 150 bytes padded to 152,
                // and 54 bytes of BMP headers come first.
                Assert.True(bmp.Length == 54 + 30 * 152 && bmp[0] == 'B' && bmp[1] == 'M');
                // s.bmp already exists, so the full-screen capture is written to s1.bmp.
                Assert.Equal(P("s1.bmp"), Capture.CaptureScreen(P("s.bmp")));
            }
            // Pointing at a display that cannot be reached makes the capture throw its own
            // exception type.
            Set("DISPLAY", ":9999");
            Assert.Throws<Capture.CaptureScreenException>(() => Capture.CaptureScreen(P("t.bmp")));
        }

        [Fact]
        public void FindFileByDisplayNameSearchesSubfolders()
        {
            Directory.CreateDirectory(P("a", "b"));
            File.WriteAllText(P("a", "b", "Report.pdf"), "");
            // The display name is the file name without its extension, found in a subfolder.
            Assert.Equal(P("a", "b", "Report.pdf"), CeUtils.FindFileByDisplayName(dir, "Report"));
            Assert.Equal("", CeUtils.FindFileByDisplayName(dir, "Other"));
        }

        [Fact]
        public void InputModesOnSmartphoneOnly()
        {
            IntPtr window = new IntPtr(77);
            Set("CEDEVICE_PRODUCT", "PocketPC");
            FreshDevice();
            // Input modes are refused on a PocketPC device.
            Assert.Throws<PlatformNotSupportedException>(() => Input.GetInputMode(window, true));
            Assert.Throws<PlatformNotSupportedException>(() => Input.SetInputMode(window, IMEInputMode.IM_NUMBERS));
            Set("CEDEVICE_PRODUCT", "SmartPhone");
            FreshDevice();
            // The product changed, so the cache is cleared again before the SmartPhone calls.
            Assert.True(Input.SetInputMode(window, IMEInputMode.IM_NUMBERS));
            Assert.Equal(IMEInputMode.IM_NUMBERS, Input.GetInputMode(window, true));
            // With false the default mode is returned instead of the one just set.
            Assert.Equal(IMEInputMode.IM_SPELL, Input.GetInputMode(window, false)); // the default mode
        }

        [Fact]
        public void PerfSessionsTrackersAndLogs()
        {
            // Starts recording the session to perf.log; the flush writes its state line.
            CePerfSession.Control("UtilsTest", true, P("perf.log"));
            CePerfSession.FlushAndClear("UtilsTest", true, true);
            Assert.Contains("\tUtilsTest\tRecording\t", File.ReadAllText(P("perf.log")));
            // Parsing writes perf.csv beside the log, with the scenario name quoted.
            Assert.True(Perf.ParsePerfLog("Scenario", P("perf.log"), true, false, false));
            Assert.Contains("\"Scenario\",", File.ReadAllText(P("perf.csv")));
            CePerfSession.Control("UtilsBad", true, P("no", "perf.log"));
            // The log folder does not exist, so the flush throws.
            Assert.Throws<Exception>(() => CePerfSession.FlushAndClear("UtilsBad", true, false));
            // The handle returned here is used for logging and unregistering; logging must be
            // enabled before data is written.
            uint h = TTrackerSession.TTRegisterForLogging(P("tt.txt"));
            TTrackerSession.TTLoggingEnable(true);
            TTrackerSession.TTLogData(h, "tag", TTrackerOptions.TTrackerProcess);
            TTrackerSession.TTUnRegister(h);
            // The tag header, then process lines, then a count line, ending the file.
            Assert.Matches("^=== tag ===\nProcess 1 (.*\n)*[0-9]+ processes\n$", File.ReadAllText(P("tt.txt")));
            // Registration with a log in a missing folder throws at once.
            Assert.Throws<Exception>(() => TTrackerSession.TTRegisterForLogging(P("no", "tt.txt")));
        }
    }
}

/*
 * Checks that a DataShare value, an Event signal and Mutex ownership created under one name are
 * seen by a second process. A helper program is compiled once from helperSource, and each test
 * starts it with mono. Each test then reads the helper's exit code and, through the static output
 * field, what it printed. Every test picks a fresh name, so objects left by other tests or earlier
 * runs never collide.
 */
using System;
using System.Diagnostics;
using System.IO;
using Microsoft.MobileDevices.Utils;
using Xunit;

namespace Microsoft.MobileDevices.Tests
{
    // Named objects of the device stand-in (stubs/device) shared between two processes, through Utils:
    // the second process is a small program compiled here with mcs and run with mono.
    public class DeviceTests
    {
        /// <summary>
        /// a[0] picks the mode. In share mode it prints the key's current value before storing the
        /// new one, so one run shows both directions. In event mode it exits 0 when SetEvent
        /// succeeds. Any other mode exits 0 only when the mutex is taken without waiting.
        /// </summary>
        const string helperSource = @"using System; using Microsoft.MobileDevices.Utils;
class Helper { static int Main(string[] a) {
    if (a[0] == ""share"") using (DataShare d = new DataShare(a[1])) { Console.Write(d[a[2]]); d[a[2]] = a[3]; return 0; }
    if (a[0] == ""event"") return new Event(a[1]).SetEvent() ? 0 : 1;
    return new Mutex(a[1]).WaitOne(0) ? 0 : 1; } }";

        /// <summary>
        /// Compiled on first use and kept for the rest of the run; the helper references the
        /// DataShare assembly by its path.
        /// </summary>
        static readonly Lazy<string> helper = new Lazy<string>(() =>
        {
            string dir = Path.Combine(Path.GetTempPath(), "devicetests-" + Guid.NewGuid().ToString("N"));
            Directory.CreateDirectory(dir);
            File.WriteAllText(Path.Combine(dir, "helper.cs"), helperSource);
            string exe = Path.Combine(dir, "helper.exe");
            Run("mcs", "-nologo -out:\"" + exe + "\" -r:\"" + typeof(DataShare).Assembly.Location + "\" \"" + Path.Combine(dir, "helper.cs") + "\"");
            return exe;
        });

        /// <summary>
        /// Holds the stdout of the latest Run; tests read it right after Helper returns.
        /// </summary>
        static string output;

        static int Run(string program, string args)
        {
            ProcessStartInfo start = new ProcessStartInfo(program, args) { UseShellExecute = false, RedirectStandardOutput = true };
            // MONO_PATH points at the assembly's folder so the compiled helper can load it when
            // run with mono.
            start.EnvironmentVariables["MONO_PATH"] = Path.GetDirectoryName(typeof(DataShare).Assembly.Location);
            using (System.Diagnostics.Process p = System.Diagnostics.Process.Start(start))
            {
                // Stdout is read to the end before WaitForExit, so the child can't stall on a full
                // pipe.
                output = p.StandardOutput.ReadToEnd();
                p.WaitForExit();
                return p.ExitCode;
            }
        }

        static int Helper(params string[] args)
        {
            // Arguments are joined with spaces and not quoted, so none may hold a space; this is
            // why the helper writes "from-the-helper" with dashes.
            return Run("mono", "\"" + helper.Value + "\" " + string.Join(" ", args));
        }

        static string Name() { return "devicetests-" + Guid.NewGuid().ToString("N"); }

        [Fact]
        public void DataShareValuesCrossBetweenProcesses()
        {
            string name = Name();
            using (DataShare share = new DataShare(name))
            {
                share["key"] = "from the test";
                Assert.Equal(0, Helper("share", name, "key", "from-the-helper"));
                Assert.Equal("from the test", output);
                Assert.Equal("from-the-helper", share["key"]);
            }
        }

        [Fact]
        public void EventSetByAnotherProcessIsSeen()
        {
            string name = Name();
            // stop stays open for the whole test, so the set done by the exited helper persists
            // here, unlike in the next test.
            Event stop = new Event(name);
            Assert.False(stop.WaitOne(0));
            Assert.Equal(0, Helper("event", name));
            Assert.True(stop.WaitOne(5000));
            Assert.True(stop.WaitOne(0)); // manual reset: it stays set
            Assert.True(stop.ResetEvent());
            Assert.False(stop.WaitOne(0));
        }

        [Fact]
        public void ObjectThatNobodyHoldsStartsAfresh()
        {
            string name = Name();
            Assert.Equal(0, Helper("event", name)); // set, then the helper exits and lets it go
            Assert.False(new Event(name).WaitOne(0));
        }

        [Fact]
        public void MutexHeldHereBlocksAnotherProcessUntilReleased()
        {
            string name = Name();
            Mutex mutex = new Mutex(name);
            Assert.True(mutex.WaitOne(1000));
            // The test holds the mutex, so the helper's zero-wait try fails and it exits 1.
            Assert.Equal(1, Helper("mutex", name));
            mutex.ReleaseMutex();
            Assert.Equal(0, Helper("mutex", name)); // the helper exits owning it: abandoned
            // The helper ended while owning the mutex, yet the wait here still succeeds within a
            // second.
            Assert.True(mutex.WaitOne(1000));
        }
    }
}

using System;
using System.Xml.Serialization;
using System.Reflection;

using System.IO;
using Microsoft.MobileDevices.Utils;
using Microsoft.MobileDevices.TuxNet.Core;
using Xml = Microsoft.MobileDevices.Utils.Xml;
using Microsoft.MobileDevices.VisualDiff;
using Microsoft.WindowsCE.Datk;

namespace Microsoft.MobileDevices.Tools {
    public partial class Plugin : ITestHarnessPlugin {
        PluginOptions options;

        // array of assembly/type/method handlers to be run
        // during capturing a screen; used if VisualDiff is
        // in use by C2MD, to change the playback screen to
        // a representation of the result (i.e. a screen with
        // a blue or red background)
        MethodInfo[] onScreenCaptureMethodInfo;

        public void Initialize(TestEventWatcher testEventWatcher) {
            int count = 0;
            bool hookedIntoPreScreenCaptureEvent = false;

            // load plugin options
            options = PluginOptions.Load();

            // orient playback device screen to allow for
            // capture of the whole screen (some devices, such
            // as the heater browser, start in portrait)
            MobilityToolKit.Display.RotateScreen(options.Orientation);

            DeviceData d = new DeviceData();
            string xs = Xml.XmlHelper.Serialize(d);
            GlobalLogger.AddComment("{0}", xs);

            // register a handler for unexpected exceptions
            testEventWatcher.OnException += new TestEventWatcher.ExceptionHandler(OnException);

            // if there are any OnScreenCaptures registered then attach
            // to VisualDiff.SnapShotCreator's OnScreenCapture event;
            // if this is using a post-release wrapper (which right now
            // is int'l stuff) then store the wrapper name / assembly /
            // method info for use when loading the method in OnScreenCapture
            int imax = options.PreCapturePlugIns.Length;
            for (int i=0; i<imax; i++) {
                if (options.PreCapturePlugIns[i].Enabled) {

                    // if this is the first handler then hook up to the event
                    if (hookedIntoPreScreenCaptureEvent == false) {
                        GlobalLogger.AddComment("MDPlugin registering for visual diff screen capture event");
                        SnapShotCreator.PreCaptureEvent += new SnapShotCreator.PreCaptureHandler(PreScreenCapture);
                        hookedIntoPreScreenCaptureEvent = true;
                    }
                    GlobalLogger.AddComment("Enabled Handler {0}", count++);
                    GlobalLogger.AddComment("  Assembly : [ {0} ]", options.PreCapturePlugIns[i].Assembly);
                    GlobalLogger.AddComment("  Type     : [ {0} ]", options.PreCapturePlugIns[i].Type);
                    GlobalLogger.AddComment("  Method   : [ {0} ]", options.PreCapturePlugIns[i].Method);
                }
            }
            
            // initialize our array of MethodInfo objects to be
            // used during OnScreenCapture handlers
            onScreenCaptureMethodInfo = new MethodInfo[imax];
        }

        // called just before the screen capture takes place during a comparison image creation;
        // used if this is configured to do some kind of screen change for comparison screenshots
        // (such as changing the playback image to red or blue in int'l utilty wrappers)
        public void PreScreenCapture(string title) {
            string mname;
            string tname;
            string aname;

            GlobalLogger.AddComment("OnScreenCapture({0}) triggered", title);

            // call all pre capture defined methods
            for (int i=0, imax=options.PreCapturePlugIns.Length; i<imax; i++) {
                if (options.PreCapturePlugIns[i].Enabled) {
                    // store up the things we need to know
                    aname = options.PreCapturePlugIns[i].Assembly;
                    tname = options.PreCapturePlugIns[i].Type;
                    mname = options.PreCapturePlugIns[i].Method;
            
                    // try to get a MethodInfo object pointing to the selected handler,
                    // store it in the MethodInfo array for future direct access
                    if (onScreenCaptureMethodInfo[i] == null) {
                        // load assembly
                        Assembly a = null;
                        try {
                            a = Assembly.LoadFrom(aname);
                        }
                        catch(Exception e) {
                            GlobalLogger.AddComment("Can not load assembly : '{0}': '{1}'",
                                aname, e.Message);
                            continue;
                        }

                        // load assembly's selected type (i.e. wrapper)
                        Type t = null;
                        try {
                            t = a.GetType(tname);
                            if (t == null)
                                throw new ApplicationException("Could not find type (assembly.GetType() returns null");
                        }
                        catch (Exception e) {
                            GlobalLogger.AddComment("Can not get type '{0}' in assembly '{1}' ({2})",
                                tname, aname, e.Message);
                            continue;
                        }            

                        // get the method we're going to call from the selected type
                        try {
                            onScreenCaptureMethodInfo[i] = t.GetMethod(mname);
                            if (onScreenCaptureMethodInfo[i] == null)
                                throw new ApplicationException("Could not find method (type.GetMethod() returned null)");
                        }
                        catch (Exception e) {
                            GlobalLogger.AddComment("Can not find method {0} [type '{1}' in assembly '{2}'] ({3})",
                                mname, tname, aname, e.Message);
                            continue;
                        }
                    }

                    // call the selected method to get it to modify the
                    // device screen (i.e. change it to a red or blue 
                    // background for current image detection wrappers)
                    try {
                        onScreenCaptureMethodInfo[i].Invoke(null, new object[]{title});
                    }
                    catch (Exception e) {
                        GlobalLogger.AddComment("Can not run method {0} [type '{1}' in assembly '{2}'] ({3})",
                            mname, tname, aname, e.Message);
                    }
                }
            }
        }

        public void OnException(MethodInfo method, Exception e) {
            if (e.GetType() == typeof(WindowNotFoundException)) {
                WindowNotFoundException wnfe = (WindowNotFoundException)e;
                if (options.DumpWindowsOnException)
                    DumpWindow(wnfe.Window);
            }

            if (options.CaptureSceenOnException) {
                string path = Path.Combine(LoggerServer.Path, method.ReflectedType.FullName
                    + "." + method.Name + ".bmp");
                try {
                    path = Capture.CaptureScreen(path);
                    GlobalLogger.AddComment("Captured screen to {0}", path);
                }
                catch (Capture.CaptureScreenException ce) {
                    GlobalLogger.AddComment("Exception in CaptureScreen: {0}", ce.Message);
                }
            }
        }
    }

    public class Handler {
        [XmlAttribute()]
        public string Assembly = null;

        [XmlAttribute()]
        public string Type = null;

        [XmlAttribute()]
        public string Method = null;

        [XmlAttribute()]
        public bool Enabled = false;
    }

    public class PluginOptions {
        const string optionsFileName = "Microsoft.MobileDevices.Tools.Plugin.config";

        public MobilityToolKit.Display.OrientationOperations Orientation;

        public bool DumpWindowsOnException = true;
        public bool CaptureSceenOnException = true;

        public Handler[] PreCapturePlugIns = new Handler[0];

        //
        // PluginOptions.GetConfigPath()
        //
        static private string GetConfigPath() {
            // The path is the assembly's directory plus the options file name
            string p = Assembly.GetExecutingAssembly().GetModules()[0].FullyQualifiedName;
            p = Path.GetDirectoryName(p);
            p = Path.Combine(p, optionsFileName);
            return p;
        }

        //
        // PluginOptions.Load()
        //
        static public PluginOptions Load() {
            PluginOptions o;
            string path = GetConfigPath();
            GlobalLogger.AddComment("MDPlugin looking for options file {0}", path);

            if (File.Exists(path)) {
                GlobalLogger.AddComment("MDPlugin loading options from {0}", path);
                o = (PluginOptions)Xml.XmlHelper.Deserialize(typeof(PluginOptions), path);
            }
            else {
                GlobalLogger.AddComment("MDPlugin using default options");
                o = new PluginOptions();
                Save(o);
            }
            return o;
        }

        static public void Save(PluginOptions options) {
            Xml.XmlHelper.Serialize(GetConfigPath(), options);
        }
    }
}

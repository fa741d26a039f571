// Stand-in for the maker's VisualDiff toolkit (not served): only the members that this suite calls.
// TakeSnapShot raises PreCaptureEvent with the title, then captures the screen through Utils' Capture.
using System;
using Microsoft.MobileDevices.Utils;

namespace Microsoft.MobileDevices.VisualDiff
{
    public sealed class SnapShotCreator
    {
        public delegate void PreCaptureHandler(string title);

        public static event PreCaptureHandler PreCaptureEvent;

        private SnapShotCreator() { }

        /// <summary>
        /// Takes a snapshot of the screen into file (a free name beside it if taken) after raising PreCaptureEvent.
        /// </summary>
        /// <returns>The file the screen was written to</returns>
        public static string TakeSnapShot(string title, string file)
        {
            if (PreCaptureEvent != null)
                PreCaptureEvent(title);
            string path = Capture.CaptureScreen(file);
            GlobalLogger.AddComment("SnapShot '{0}' taken to {1}", title, path);
            return path;
        }
    }
}

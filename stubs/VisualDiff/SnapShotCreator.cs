// Stand-in for the maker's VisualDiff toolkit (not served): only the members that this suite calls.
using System;
using Microsoft.MobileDevices.Utils;

namespace Microsoft.MobileDevices.VisualDiff
{
    public sealed class SnapShotCreator
    {
        public delegate void PreCaptureHandler(string title);

        public static event PreCaptureHandler PreCaptureEvent;

        private SnapShotCreator() { }
    }
}

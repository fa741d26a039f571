// Stand-in for the maker's MobilityToolKit (not served): only the members that this suite calls.
using System;
using Microsoft.MobileDevices.Utils;

namespace Microsoft.MobileDevices.MobilityToolKit
{
    public sealed class Display
    {
        /// <summary>
        /// How to orient the screen; the first leaves it as it is.
        /// </summary>
        public enum OrientationOperations
        {
            NoChange = 0,
            Angle0,
            Angle90,
            Angle180,
            Angle270,
        }

        private Display() { }

        public static void RotateScreen(OrientationOperations operation)
        {
            // TODO(plugin helper): keep the orientation where the device stand-in keeps it, and log it
            GlobalLogger.AddComment("RotateScreen: {0}", operation);
        }
    }
}

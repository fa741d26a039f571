// Stand-in for the maker's MobilityToolKit (not served): only the members that this suite calls.
// The screen's orientation is kept where a Windows CE device keeps it: the DWORD "Angle" (0, 90, 180, 270)
// under HKEY_LOCAL_MACHINE\System\GDI\Rotation, in the device stand-in's registry.
using System;
using Microsoft.MobileDevices.Utils;

namespace Microsoft.MobileDevices.MobilityToolKit
{
    public sealed class Display
    {
        private const string RotationKey = @"System\GDI\Rotation";
        private const string AngleValue = "Angle";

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

        /// <summary>
        /// Sets the device's screen orientation (HKLM\System\GDI\Rotation, Angle) and logs it; NoChange leaves it.
        /// </summary>
        public static void RotateScreen(OrientationOperations operation)
        {
            if (operation == OrientationOperations.NoChange)
            {
                GlobalLogger.AddComment("RotateScreen: NoChange, the screen stays as it is");
                return;
            }
            uint angle = (uint)(operation - OrientationOperations.Angle0) * 90;
            if (Registry.WriteRegDword(Registry.HKEY_LOCAL_MACHINE, RotationKey, AngleValue, ref angle))
                GlobalLogger.AddComment("RotateScreen: {0}, screen angle set to {1}", operation, angle);
            else
                GlobalLogger.AddComment("RotateScreen: {0}, could not set the screen angle", operation);
        }
    }
}

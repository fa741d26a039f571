/*
 * Exposes facts about the running device through a lazily created shared instance,
 * DeviceInfo.Device. The string facts come from qa.dll exports and are cached in instance fields
 * on first read, with "Unknown" standing in when a call reports failure. Product drives IsPocketPC
 * and IsSmartPhone, which in turn gate the resolution checks and the coordinate multipliers built
 * on them. Registry reads, screen bounds and aygshell feature-level queries are evaluated on every
 * access, except the resolution flags and the persistent root, which are cached.
 */
using System;
using System.Text;
using System.Drawing;
using System.Xml.Serialization;
using System.Runtime.InteropServices;
using System.Windows.Forms;
using System.Globalization;
using System.IO;

using Microsoft.WindowsCE;
using Microsoft.WindowsCE.Logging;
using Microsoft.MobileDevices.Utils;

namespace Microsoft.MobileDevices.Utils {
    /// <summary>
    /// Every non-static field below is a per-instance cache, so only readers sharing the instance
    /// handed out by Device share the cached values.
    /// </summary>
    public class DeviceInfo : DeviceInformation {
        // Controls if vibrate is supported or not.
        private const uint SHDFLI_VIBRATION = 0xC0020003u;
        
        // Describes that vibrate should be set to off
        private const uint SHDFL_NOVIBRATION = 0;

        // Describes that vibrate should be set to on
        private const uint SHDFL_VIBRATION = 1 << 0;        

        // Controls the phone features that the device includes.
        private const uint SHDFLI_PHONE = 0xC0020005u;
        
        // Describes if the device supports GPRS.
        private const uint SHDFL_PHONE_SUPPORTGPRS = (1 << 14);

        /// <summary>
        /// Fallback returned by the Get* helpers when the native call returns false; the property
        /// caches store it too, so a failed lookup is not retried on later reads.
        /// </summary>
        private const string unknown = "Unknown";

        // Controls the Multiple Lines (Outgoing, Voice Mail, Forwarding)
        private const uint SHDFLI_ML_EX = 0xC002000Cu;

        // Describes that there is no support for this multiple service
        // line feature.
        private const uint SHDFL_NOML_EX = 0;

        // Describes that there is support for Multiple Outgoing Lines.
        private const uint SHDFL_ML_OUTGOING = (1 << 0);

        // Describes that there is support for Multiple Voice Mail Lines.
        private const uint SHDFL_ML_VMAIL = (1 << 1);

        // Describes that there is support for Multiple Forwarding Lines.
        private const uint SHDFL_ML_FORWARD = (1 << 2);

        // Describes that there is support for Multiple Outgoing Lines,
        // Multiple Voice Mail Lines, and Multiple Forwarding lines.
        private const uint SHDFL_ML_ALL = (SHDFL_ML_OUTGOING | SHDFL_ML_VMAIL | SHDFL_ML_FORWARD);

        private string persistentRoot;
        /// <summary>
        /// highRes and medRes hold bool.TrueString or bool.FalseString rather than a bool so that
        /// null can mean not yet computed.
        /// </summary>
        private string highRes;
        private string medRes;
        /// <summary>
        /// Backing field for Device; static, so the instance it holds is shared by every caller of
        /// Device in the process.
        /// </summary>
        private static DeviceInfo device;
        /// <summary>
        /// Static, so a VersionDetail fetched through any DeviceInfo instance is reused by all of
        /// them.
        /// </summary>
        private static VersionDetail versionDetail;
        private string sku;
        private string productBuild;
        private string product;
        private string oemVersion;
        private string softwareVersion;
        private string firmwareVersion;
        private string hardwareVersion;
        private string radioVersion;

        [DllImport(".\\qa.dll")]
        private static extern bool GetSku(StringBuilder buffer, int length);

        [DllImport(".\\qa.dll")]
        private static extern int GetBuildNumber();

        [DllImport(".\\qa.dll")]
        private static extern int GetProduct(StringBuilder buffer, int length);
        [DllImport(".\\qa.dll")]
        private static extern bool GetOemVersion(StringBuilder buffer, int length);
        [DllImport(".\\qa.dll")]
        private static extern bool GetSoftwareVersion(StringBuilder buffer, int length);
        [DllImport(".\\qa.dll")]
        private static extern bool GetFirmWareVersion(StringBuilder buffer, int length);
        [DllImport(".\\qa.dll")]
        private static extern bool GetHardwareVersion(StringBuilder buffer, int length);
        [DllImport(".\\qa.dll")]
        private static extern bool GetRadioVersion(StringBuilder buffer, int length);
        /// <summary>
        /// Imported by ordinal rather than by name; callers treat a nonzero return as success and
        /// only then look at featureLevel.
        /// </summary>
        [DllImport("aygshell.dll",EntryPoint="#96", CharSet=CharSet.Unicode)]
        private static extern int DllSHGetDeviceFeatureLevel(uint index,ref uint featureLevel);



        [XmlIgnore]
        public static DeviceInfo Device
        {
            get
            {
                // Built on the first read and returned unchanged afterwards.
                if (device == null)
                {
                    device = new DeviceInfo();
                }

                return device;
            }
        }
        public string SKU
        {
            get
            {
                // The same pattern repeats for the version strings below: null means unfetched,
                // and whatever the helper returns, including "Unknown", is kept for later reads.
                if (sku == null)
                {
                    sku = GetSku();
                }
                return sku;
            }
        }
        public string OemVersion
        {
            get
            {
                if (oemVersion == null)
                {
                    oemVersion = GetOemVersion();
                }
                return oemVersion;
            }
        }
        public string SoftwareVersion
        {
            get
            {
                if (softwareVersion == null)
                {
                    softwareVersion = GetSoftwareVersion();
                }
                return softwareVersion;
            }
        }
        public string FirmwareVersion
        {
            get
            {
                if (firmwareVersion == null)
                {
                    firmwareVersion = GetFirmwareVersion();
                }
                return firmwareVersion;
            }
        }
        public string HardwareVersion
        {
            get
            {
                if (hardwareVersion == null)
                {
                    hardwareVersion = GetHardwareVersion();
                }
                return hardwareVersion;
            }
        }
        public string RadioVersion
        {
            get
            {
                if (radioVersion == null)
                {
                    radioVersion = GetRadioVersion();
                }
                return radioVersion;
            }
        }
        public string ProductBuild
        {
            get
            {
                if (productBuild == null)
                {
                    // The build number is fetched once and kept as its decimal text, e.g. 12345
                    // becomes "12345".
                    productBuild = GetBuildNumber().ToString();
                }
                return productBuild;
            }
        }
        public string Product
        {
            get
            {
                // Unlike the other caches, an empty string is also refetched, because GetProduct
                // keeps whatever the buffer holds even when the native call fails; while it stays
                // empty, each IsPocketPC or IsSmartPhone check calls into qa.dll again.
                if (product == null || product.Length == 0)
                {
                    product = GetProduct();
                }
                return product;
            }
        }
        
        public bool IsFakeNetwork
        {
            get
            {
                // Read from the registry on every access; a failed read leaves the result false,
                // and the match is exact and case-sensitive.
                bool isFakeNetwork = false;
                int valueLength = 100;
                string regPath = "System\\State\\Phone";
                string regKey = "Current Operator Name";


                StringBuilder sb = new StringBuilder(valueLength);
                if (Registry.ReadRegString(Registry.HKEY_LOCAL_MACHINE, regPath, regKey, sb, valueLength))
                {
                    isFakeNetwork = sb.ToString().Equals("Fake Network");
                }

                return isFakeNetwork;
            }
        }
        
        public bool IsUSRegion
        {
            get
            {
                // Compares the English name of the current region exactly; any other region, or a
                // differently worded name, gives false.
                return System.Globalization.RegionInfo.CurrentRegion.EnglishName.Equals("United States");
            }                   
        }
        public double CoordinateWidthMultiplier
        {
            get
            {
                // Scale factor for x coordinates: 2 for a high-res PocketPC, 240/176 (about 1.364)
                // for a high-res SmartPhone, 320/240 (about 1.333) for a medium-res PocketPC, and
                // 1 otherwise, including a high-res device that is neither product.
                double multiplier = 1;
                if (IsHighRes)
                {
                    if (IsPocketPC)
                    {
                        multiplier = 2;
                    }
                    else if (IsSmartPhone)
                    {
                        multiplier = 240.0 / 176.0;
                    }
                }
                else if (IsMedRes && IsPocketPC)
                {
                    multiplier = 320.0 / 240.0;
                }
                return multiplier;
            }
        }
        public double CoordinateHeightMultiplier
        {
            get
            {
                // Mirrors the width rules except that a high-res SmartPhone uses 320/220, about
                // 1.455; e.g. a y of 110 maps to 160.
                double multiplier = 1;
                if (IsHighRes)
                {
                    if (IsPocketPC)
                    {
                        multiplier = 2;
                    }
                    else if (IsSmartPhone)
                    {
                        multiplier = 320.0 / 220.0;
                    }
                }
                else if (IsMedRes && IsPocketPC)
                {
                    multiplier = 320.0 / 240.0;
                }
                return multiplier;
            }
        }
        public bool IsPocketPC
        {
            get
            {
                // Exact, case-sensitive match on Product, so "pocketpc" or an empty Product counts
                // as neither platform.
                return Product.Equals("PocketPC");
            }
        }
        public bool IsSmartPhone
        {
            get
            {
                return Product.Equals("SmartPhone");
            }
        }
        public string PersistentRoot
        {
            get
            {
                if (persistentRoot == null)
                {
                    int valueLength = 1000;
                    StringBuilder buffer = new StringBuilder(valueLength);
                    // The return value of the read is ignored; if the buffer comes back empty,
                    // Path.Combine yields just "\\". A relative value such as "Data" becomes
                    // "\\Data", while one already starting with a backslash is returned as is.
                    Registry.ReadRegString(Registry.HKEY_LOCAL_MACHINE, "System\\Platform", "DataPath", buffer, valueLength);
                    persistentRoot = buffer.ToString();
                    persistentRoot = Path.Combine("\\", persistentRoot);
                }

                return persistentRoot;
            }
        }
        public bool IsHighRes
        {
            get
            {
                if (highRes == null)
                {
                    // Computed once from the primary screen's right edge, so a later change in
                    // bounds, or a first call made while Product is still empty, leaves the cached
                    // answer in place. E.g. a PocketPC 480 or 640 wide, or a SmartPhone 240 wide,
                    // is high-res.
                    Rectangle r = Screen.PrimaryScreen.Bounds;
                    if (IsPocketPC && (r.Right == 480 || r.Right == 640))
                    {
                        highRes = bool.TrueString;
                    }
                    else if (IsSmartPhone && r.Right == 240)
                    {
                        highRes = bool.TrueString;
                    }
                    else
                    {
                        highRes = bool.FalseString;
                    }
                }
                return highRes.Equals(bool.TrueString);
            }
        }
        public bool IsMedRes
        {
            get
            {
                if (medRes == null)
                {
                    Rectangle r = Screen.PrimaryScreen.Bounds;
                    // Needs a PocketPC with bounds exactly 320 by 320; like IsHighRes, the answer
                    // is cached on first read.
                    if (IsPocketPC && r.Right == 320 && r.Bottom == 320)
                    {
                        medRes = bool.TrueString;
                    }
                    else
                    {
                        medRes = bool.FalseString;
                    }
                }

                return medRes.Equals(bool.TrueString);
            }
        }
        public Rectangle Dimension
        {
            get
            {
                // Screen bounds are read fresh here and in the orientation checks below, unlike
                // the cached resolution flags.
                return Screen.PrimaryScreen.Bounds;
            }
        }
        public bool IsPortrait
        {
            get
            {
                // For one bounds value exactly one of IsPortrait, IsLandscape and IsSquare is
                // true; each reads the bounds again, so separate calls can disagree if the bounds
                // change between them.
                Rectangle r = Screen.PrimaryScreen.Bounds;
                return (r.Right < r.Bottom);
            }
        }
        public bool IsLandscape
        {
            get
            {
                Rectangle r = Screen.PrimaryScreen.Bounds;
                return (r.Right > r.Bottom);
            }
        }
        public bool IsSquare
        {
            get
            {
                Rectangle r = Screen.PrimaryScreen.Bounds;
                return (r.Right == r.Bottom);
            }
        }

        public bool isEastAsia()
        {
            bool isEastAsiaDevice = false;
            // Logs the language and then the verdict on every call. The check compares Language as
            // decimal text against four fixed codes, so a value in another format will not match.
            GlobalLogger.AddComment("Device Language is: {0}", Language);
            // Hebrew and Arabic are treated as European since they only contain bi-directional characters
            if (Language.Equals("2052") || Language.Equals("1028") || Language.Equals("1041") || Language.Equals("1042"))
            {
                isEastAsiaDevice = true;
            }

            if (isEastAsiaDevice)
            {
                GlobalLogger.AddComment("East Asia Device");
            }
            else
            {
                GlobalLogger.AddComment("European Device");
            }

            return isEastAsiaDevice;
        }
        public bool IsKeyboardPresent
        {
            get
            {
                string regPath = "Software\\Microsoft\\Shell";
                uint data = 0;
                bool isKeyboardPresent = false;

                // Only a stored value of exactly 1 counts; a missing value or any other number
                // gives false.
                if (Registry.ReadRegDword(Registry.HKEY_CURRENT_USER, regPath, "HasKeyboard", ref data))
                {
                    if (data == 1)
                    {
                        isKeyboardPresent = true;
                    }
                }
                return isKeyboardPresent;
            }
        }        
        public bool IsPhoneGSM
        {
            get
            {
                // SKU falls back to "Unknown" when the native call fails, which makes this and the
                // CDMA and VoIP-only checks all false.
                return SKU.ToLower().Equals("gsm");
            }
        }
        public bool IsPhoneCDMA
        {
            get
            {
                return SKU.ToLower().Equals("cdma");
            }
        }
        public bool IsPhoneVoIPOnly
        {
            get
            {
                return SKU.ToLower().Equals("voiponly");
            }
        }
        public bool VibrateSupported
        {
            get
            {
                uint vibrateFeature = 0;
                // Requires the feature level to equal SHDFL_VIBRATION exactly, not just to have
                // that bit set; a failed query leaves the result false.
                if (DllSHGetDeviceFeatureLevel(SHDFLI_VIBRATION, ref vibrateFeature) != 0 &&
                     SHDFL_VIBRATION == vibrateFeature)
                {
                    return true;
                }
                return false;
            }
        }
        public bool MultiOutgoingLineSupported
        {
            get
            {
                uint mlex = 0;
                // Here and in GPRSSupported the query must succeed and a single bit is tested, so
                // other bits in the level do not affect the answer.
                if (DllSHGetDeviceFeatureLevel(SHDFLI_ML_EX, ref mlex) != 0 &&
                    (mlex & SHDFL_ML_OUTGOING) != 0)
                {
                    return true;
                }
                return false;
            }
        }
        public bool GPRSSupported
        {
            get
            {
                uint phoneSupport = 0;
                if (DllSHGetDeviceFeatureLevel(SHDFLI_PHONE, ref phoneSupport) != 0 &&
                    (phoneSupport & SHDFL_PHONE_SUPPORTGPRS) != 0)
                {
                    return true;
                }
                return false;
            }
        }
        public VersionDetail VersionDetails
        {
            get
            {
                if(versionDetail == null)
                {
                    // Fetched once from VersionDetail.VersionDetails and kept in the static field.
                    versionDetail = VersionDetail.VersionDetails;
                }
                return versionDetail;
            }
        }




        private string GetSku()
        {
            int valueLength = 1000;
            StringBuilder  buffer = new StringBuilder(valueLength);
            // Each of these helpers uses a 1000-character buffer and returns "Unknown" unless the
            // native call returns true.
            string result = unknown;
            if (GetSku(buffer, valueLength))
            {
                result = buffer.ToString();
            }
            return result;
        }
        private string GetProduct()
        {
            int valueLength = 1000;
            StringBuilder buffer = new StringBuilder(valueLength);
            // The native result is ignored, so this can return an empty string; the Product
            // property handles that by refetching.
            GetProduct(buffer, valueLength);
            return buffer.ToString();
        }

        private string GetOemVersion()
        {
            int valueLength = 1000;
            StringBuilder buffer = new StringBuilder(valueLength);
            string result = unknown;
            if (GetOemVersion(buffer, valueLength))
            {
                result = buffer.ToString();
            }
            return result;
        }
        private string GetSoftwareVersion()
        {
            int valueLength = 1000;
            StringBuilder buffer = new StringBuilder(valueLength);
            string result = unknown;
            if (GetSoftwareVersion(buffer, valueLength))
            {
                result = buffer.ToString();
            }
            return result;
        }
        private string GetFirmwareVersion()
        {
            int valueLength = 1000;
            StringBuilder buffer = new StringBuilder(valueLength);
            string result = unknown;
            if (GetFirmWareVersion(buffer, valueLength))
            {
                result = buffer.ToString();
            }
            return result;
        }
        private string GetHardwareVersion()
        {
            int valueLength = 1000;
            StringBuilder buffer = new StringBuilder(valueLength);
            string result = unknown;
            if (GetHardwareVersion(buffer, valueLength))
            {
                result = buffer.ToString();
            }
            return result;
        }
        private string GetRadioVersion()
        {
            int valueLength = 1000;
            StringBuilder buffer = new StringBuilder(valueLength);
            string result = unknown;
            if (GetRadioVersion(buffer, valueLength))
            {
                result = buffer.ToString();
            }
            return result;
        }


    }
}

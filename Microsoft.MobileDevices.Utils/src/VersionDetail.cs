/*
 * Exposes device firmware, hardware, OEM, radio and software version strings read through native
 * calls into qa.dll, behind one shared instance. The first read of VersionDetails builds that
 * instance, and its constructor fetches a fallback error string from the native wrapper. Each
 * version property queries its native function on first read and caches the StringBuilder. A
 * failed query prepends the fallback error string and logs, and that text is then cached like a
 * real result.
 */
using System;
using System.Runtime.InteropServices;
using System.Text;
using System.Xml.Serialization;
using Microsoft.WindowsCE.Logging;

namespace Microsoft.MobileDevices.Utils
{
	/// <summary>
	/// Wrapper class for VersionDetails dll, qa.dll, which is a C++ wrapper for DEVICEDETAIL.h, which is a part of DM_Server
	/// </summary>
	public class VersionDetail
	{
		[DllImport("qa.dll")]
		private static extern bool GetFirmWareVersion(StringBuilder buffer, int cchCount);
		[DllImport("qa.dll")]
		private static extern bool GetHardwareVersion(StringBuilder buffer, int cchCount);
		[DllImport("qa.dll")]
		private static extern bool GetOemVersion(StringBuilder buffer, int cchCount);
		[DllImport("qa.dll")]
		private static extern bool GetRadioVersion(StringBuilder buffer, int cchCount);
		[DllImport("qa.dll")]
		private static extern bool GetSoftwareVersion(StringBuilder buffer, int cchCount);
		[DllImport("qa.dll")]
		private static extern bool GetDevDetailWrapperErrorString(StringBuilder buffer, int cchCount);

		/// <summary>
		/// Initial capacity of each buffer; the buffer's Capacity is passed to the native call as
		/// the character limit.
		/// </summary>
		const int stringBuilderSize = 255;
		private string versionDetailErrorString = "";
		/// <summary>
		/// Null until the first read of VersionDetails.
		/// </summary>
		private static VersionDetail versionDetail = null;
		/// <summary>
		/// These five buffers stay null until their property is first read. Once set, they are
		/// never queried again, so a failure result persists for the life of the instance.
		/// </summary>
		private StringBuilder firmwareVersion = null;
		private StringBuilder hardwareVersion = null;
		private StringBuilder oemVersion = null;
		private StringBuilder radioVersion = null;
		private StringBuilder softwareVersion = null;

		/// <summary>
		/// Singleton
		/// </summary>
		private VersionDetail()
		{
			StringBuilder erroString = new StringBuilder(stringBuilderSize);
			// If this call fails, the constructor throws and VersionDetails leaves versionDetail
			// null, so the next access retries construction.
			if(!GetDevDetailWrapperErrorString(erroString, erroString.Capacity))
				throw new System.SystemException("Failed P/Invoke into GetDevDetailWrapperErrorString inside QA.DLL");
			else
			{
				versionDetailErrorString = erroString.ToString();
			}
		}

		[XmlIgnore]
		public static VersionDetail VersionDetails
		{
			get
			{
				// The instance is assigned only after the constructor returns, so an exception
				// from it leaves no half-built instance cached.
				if(versionDetail == null)
					versionDetail = new VersionDetail();
				return(versionDetail);
			}
		}

		public string FirmwareVersion
		{
			get
			{
				if(firmwareVersion == null)
				{
					firmwareVersion = new StringBuilder(stringBuilderSize);
					// On failure the error string is inserted at position 0, ahead of anything the
					// native call may have written into the buffer.
					if(!GetFirmWareVersion(firmwareVersion, firmwareVersion.Capacity))
					{
						firmwareVersion.Insert(0, versionDetailErrorString);
						GlobalLogger.AddComment("Failed to get Firmware Version");
					}
				}
				return(firmwareVersion.ToString());
			}
		}

		public string HardwareVersion
		{
			get
			{
				if(hardwareVersion == null)
				{
					hardwareVersion = new StringBuilder(stringBuilderSize);
					if(!GetHardwareVersion(hardwareVersion, hardwareVersion.Capacity))
					{
						hardwareVersion.Insert(0, versionDetailErrorString);
						GlobalLogger.AddComment("Failed to get HardwareVersion Version");
					}
				}
				return(hardwareVersion.ToString());
			}
		}


		public string OemVersion
		{
			get
			{
				if(oemVersion == null)
				{
					oemVersion = new StringBuilder(stringBuilderSize);
					if(!GetOemVersion(oemVersion, oemVersion.Capacity))
					{
						oemVersion.Insert(0, versionDetailErrorString);
						GlobalLogger.AddComment("Failed to get OemVersion Version");
					}
				}
				return(oemVersion.ToString());
			}
		}

		public string RadioVersion
		{
			get
			{
				if(radioVersion == null)
				{
					radioVersion = new StringBuilder(stringBuilderSize);
					if(!GetRadioVersion(radioVersion, radioVersion.Capacity))
					{
						radioVersion.Insert(0, versionDetailErrorString);
						GlobalLogger.AddComment("Failed to get RadioVersion Version");
					}
				}
				return(radioVersion.ToString());
			}
		}

		public string SoftwareVersion
		{
			get
			{
				if(softwareVersion == null)
				{
					softwareVersion = new StringBuilder(stringBuilderSize);
					if(!GetSoftwareVersion(softwareVersion, softwareVersion.Capacity))
					{
						softwareVersion.Insert(0, versionDetailErrorString);
						GlobalLogger.AddComment("Failed to get SoftwareVersion Version");
					}
				}
				return(softwareVersion.ToString());
			}
		}
	}
}

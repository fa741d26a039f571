using System;
using System.Collections;
using System.Reflection;
using System.IO;
using System.Runtime.InteropServices;
using System.Windows.Forms;
using Microsoft.WindowsCE.Win32API;
using Microsoft.WindowsCE.Logging;

namespace Microsoft.MobileDevices.Utils
{
	/// <summary>
	/// Each major project will have its own Misc class.
	/// This particular Misc class contains various methods that are useful in many projects.
	/// </summary>
	public class Misc
	{		
		private const double SECONDS_PER_DAY = 86400d;
		private const double HALF_SECOND = 0.5 / SECONDS_PER_DAY;

		[DllImport(".\\qa.dll")]
		public static extern int RegisterAppToLaunchAtBoot(string path, int index);

		[DllImport("coredll.dll")]
		public static extern bool SHCreateShortcut(string shortcut, string target); 

		/// <summary>
		/// Finds the directory that the calling assembly is in.
		/// </summary>
		/// <returns>the directory that the calling assembly is in.</returns>
		public static string GetAppFolder()
		{
			string			exeFullPath = Assembly.GetExecutingAssembly().GetModules()[0].FullyQualifiedName;
			FileInfo		fi			= new FileInfo(exeFullPath);

			return fi.DirectoryName;
		}
		
		/// <summary>
		/// Our job here is to find the given file.
		/// </summary>
		/// <param name="root">The directory to look in</param>
		/// <param name="name">The file that we're hoping to find</param>
		/// <returns>A string that contains the full path to the file name if found.
		/// If not found, an empty string is returned.
		/// </returns>
		public static string FindFile (string root, string name)
		{
			string					strMethodName = "Microsoft.MobileDevices.Utils.Misc.FindFile()";
			string					strTarget;
			string					strReturnValue;

			GlobalLogger.AddComment(GlobalLogger.VerboseLevel.Verbose, 
				strMethodName + " called with root = {0}, name = {1}", root, name);

			strReturnValue = string.Empty;

			// Check the immediate directory first (kind of cheesy)
			strTarget = root.TrimEnd('\\') + '\\' + name;

			if (File.Exists(strTarget))
			{
				strReturnValue = strTarget;
			}
			else
			{
				try
				{
					foreach (string str in Directory.GetDirectories(root))
					{
						GlobalLogger.AddComment(GlobalLogger.VerboseLevel.Verbose, strMethodName + " looking in {0}", str);
						strTarget = FindFile(str, name);
						
						if (strTarget.Length != 0)
						{
							GlobalLogger.AddComment(GlobalLogger.VerboseLevel.Verbose, strMethodName + " found it!");
							strReturnValue = strTarget;
							break;
						}
					}
				}
				catch (System.IO.DirectoryNotFoundException)
				{
					throw new System.IO.DirectoryNotFoundException(strMethodName + ": " + root + " not found");
				}
			}

			return strReturnValue;
		}
		
		public static string GetHexFromString(string stringToConvert)
		{
			UInt32	iValue = Convert.ToUInt32(stringToConvert);
			string	strHex = "";

			for (int i=0; (iValue >= Math.Pow(16.0,(Double)i)); i+=1)
			{
				UInt32 iSmallValue=Convert.ToUInt32(Math.Floor(iValue/Math.Pow(16.0,(Double)i)) % 16);
					if ((iSmallValue >=10) && (iSmallValue <= 15))
					{
						strHex = Convert.ToChar(55 + iSmallValue ) + strHex;
					}
					else 
					{
						strHex = (iSmallValue).ToString() + strHex;
					}
			}
			if (strHex.Length == 0)
				strHex = "0";
			
			return strHex;
		}

		
		/// <summary>
		/// Copies one stream into another.
		/// This is used mainly for:
		/// 1) copying from an input (resource) stream to a regular File Output Stream
		/// 2) copying from an input http stream to a memory stream
		/// </summary>
		/// <param name="input">data is read from this stream</param>
		/// <param name="output">data is written to this stream</param>
		public static void CopyStream (Stream input, Stream output)
		{
			int       count  = 0;
			// copy bytes from input to output
			byte[]    buffer = new byte[1024];
			
			count = input.Read(buffer, 0, 1024);

			// keep putting bytes from input to output
			while (count > 0)
			{
				output.Write(buffer, 0, count);
				count = input.Read(buffer, 0, 1024);
			}
		}
		
		
		public static void CloseStream (Stream toClose)
		{
			if (toClose != null)
				toClose.Close();
		}

		/// <summary>
		/// This class will take a filename and append a number
		/// This is used to create a non existing file name that is similar
		/// to what will be passed in.
		/// </summary>
		/// <param name="file">Filename to be generated against.</param>
		/// <example>If you pass in \test.lgv then this method might generate
		/// \test7.lgv because \test.lgv, \test1.lgv and \test2.lgv already exist</example>
		public static string GenerateFilename(string file)
		{
			if (!File.Exists(file))
				return file;

			int			loc		= file.LastIndexOf('.');
			if (-1 == loc)
				loc			= file.Length;

			string		before	= file.Substring(0, loc);
			string		after	= file.Substring(loc);
			string		mask	= before + "{0}" + after;
			int			i		= 1;
			do
			{
				file			= String.Format(mask, i);
				++i;
			}
			while (File.Exists(file));

			return file;
		}


		/// <summary>
		/// Finds all the storage directories off the root directory.
		/// </summary>
		public static string[] GetStorageCards()
		{
			// Get all the sub directories from the root directory.
			DirectoryInfo[]		folders			= new DirectoryInfo("\\").GetDirectories();

			// Find all the storage cards, these are always marked with this unique
			// combination of attributes on pocket PC.
			FileAttributes		storageAttributes = FileAttributes.Directory |
													FileAttributes.Temporary;

			ArrayList			storageCards	= new ArrayList();
			foreach (DirectoryInfo folder in folders)
			{
				if (storageAttributes == (folder.Attributes & storageAttributes))
				{
					storageCards.Add(folder.FullName);
				}
			}
			// Return all the found directories as string[].
			return (string[])storageCards.ToArray(typeof(string));
		}
		
		public static string FormatMessageToStringFormat(string message)
		{
			int begin = 0;
			int end = message.IndexOf('{');
			string convertedMessage = String.Empty;
			message = message.Replace("{", "{{");
			message = message.Replace("}", "}}");
			
			end = message.IndexOf('%');
			if (-1 == end)
			{
				convertedMessage = message;
			}
			else
			{
				while (-1 != end)
				{
					convertedMessage = convertedMessage + message.Substring(begin, end - begin);
					end++;
					if ((message.Length > end) && Char.IsDigit(message[end]))
					{
						convertedMessage = convertedMessage + '{';
						string digits = String.Empty;
						while ((message.Length > end) && Char.IsDigit(message[end]))
							digits = digits + message[end++];
						convertedMessage = convertedMessage + (Convert.ToUInt32(digits) - 1).ToString();
						if ((message.Length > end) && ('!' == message[end]))
						{
							end++;
							if ((message.Length > end) && Char.IsDigit(message[end]))
							{
								convertedMessage = convertedMessage + ',';
								while ((message.Length > end) && (Char.IsDigit(message[end]) || ('.' == message[end])))
									convertedMessage = convertedMessage + message[end++];
							}
							convertedMessage = convertedMessage + ':';
							while ((message.Length > end) && ('!' != message[end]))
								convertedMessage = convertedMessage + message[end++];
							end++;
						}
						convertedMessage = convertedMessage + '}';
					}
					else if (message.Length > end)
					{
						if (message[end] == ' ')
						{
							convertedMessage = convertedMessage + ' ';
						}
						else if (message[end] == '.')
						{
							convertedMessage = convertedMessage + '.';
						}
						else if (message[end] == 'n')
						{
							convertedMessage = convertedMessage + '\n';
						}
						else if (message[end] == '!')
						{
							convertedMessage = convertedMessage + '!';
						}
						else if (message[end] == '%')
						{
							convertedMessage = convertedMessage + '%';
						}
						end++;
					}
					if (message.Length > end)
					{
						begin = end;
						end = message.IndexOf('%', begin);
					}
					else
					{
						begin =
						end = -1;
					}
				} // while(-1 != end)
				if (-1 != begin)
				{
					convertedMessage = convertedMessage + message.Substring(begin);
				}
			} // else

			return convertedMessage;
		}

		public static bool ImplementsInterface(Type derivedType, Type interfaceType)
		{
			Type[] interfaces = derivedType.GetInterfaces();
			return (-1 != Array.IndexOf(interfaces, interfaceType, 0, interfaces.Length));
		} // End ImplementsInterface

		#region #region SYSTEMTIME struct and related functions - CE stuff

		private static int[] mpmmdd = {0, 31, 59, 90, 120, 151, 181, 212, 243, 273, 304, 334, 365};

		public class SystemTimeServices
		{
			[DllImport("coredll.dll", SetLastError = true)]
			public static extern int SetLocalTime( [In] ref SYSTEMTIME systemTime );

			[DllImport("coredll.dll", SetLastError = true)]
			public static extern void GetLocalTime( out SYSTEMTIME systemTime );

			[DllImport("coredll.dll", SetLastError = true)]
			public static extern int FileTimeToSystemTime( [In] ref FILETIME fileTime, out SYSTEMTIME systemTime );

			[DllImport("coredll.dll", SetLastError = true)]
			public static extern int SystemTimeToFileTime( [In] ref SYSTEMTIME systemTime, out FILETIME fileTime );

			[DllImport("coredll.dll", SetLastError = true)]
			public static extern bool QueryPerformanceFrequency( out ulong frequency );

			[DllImport("coredll.dll", SetLastError = true)]
			public static extern bool QueryPerformanceCounter( out ulong lpPerformanceCount );
            
			[DllImport("coredll.dll", SetLastError = true)]
			public static extern uint GetTickCount();
		}

		[StructLayout(LayoutKind.Sequential, Size=8)]
		public struct FILETIME
		{
			public uint    lowDateTime;
			public uint    highDateTime;
        
			public static implicit operator FILETIME( ulong val )
			{
				return new FILETIME() { highDateTime = (uint)(( val & 0xFFFFFFFF00000000 ) >> 32), lowDateTime = (uint)(val & 0x00000000FFFFFFFF)};
			}
        
			public static implicit operator ulong( FILETIME val )
			{
				return ((ulong)val.highDateTime << 32) | (ulong)val.lowDateTime;
			}

			public static explicit operator SYSTEMTIME( FILETIME val )
			{
				SYSTEMTIME	time = new Misc.SYSTEMTIME();
				if( 0 == SystemTimeServices.FileTimeToSystemTime(ref val, out time) )
					throw new System.ComponentModel.Win32Exception();
				return time;
			}
		}

		[StructLayout(LayoutKind.Sequential, Size=16)]
		public struct SYSTEMTIME
		{
			public ushort wYear;
			public ushort wMonth;
			public ushort wDayOfWeek;
			public ushort wDay;
			public ushort wHour;
			public ushort wMinute;
			public ushort wSecond;
			public ushort wMilliseconds;

			public static explicit operator FILETIME( SYSTEMTIME val )
			{
				FILETIME	time = new Misc.FILETIME();
				if( 0 == SystemTimeServices.SystemTimeToFileTime( ref val, out time ) )
					throw new System.ComponentModel.Win32Exception();
				return time;
			}
        
			public static explicit operator ulong( SYSTEMTIME val )
			{
				Misc.FILETIME time = new Misc.FILETIME();
				time = (FILETIME)val;
				return (ulong)time;
			}

			public static explicit operator SYSTEMTIME( ulong val )
			{
				Misc.FILETIME time = (Misc.FILETIME)val;
				return (Misc.SYSTEMTIME)time;
			}
        
			public static implicit operator System.DateTime( SYSTEMTIME val )
			{
				return new DateTime( val.wYear, val.wMonth, val.wDay, val.wHour, val.wMinute, val.wSecond, val.wMilliseconds );
			}

			public static implicit operator SYSTEMTIME( DateTime val )
			{
				return new SYSTEMTIME() {
					wYear			= (ushort)val.Year,
					wMonth			= (ushort)val.Month,
					wDay			= (ushort)val.Day,
					wDayOfWeek		= (ushort)val.DayOfWeek,
					wHour			= (ushort)val.Hour,
					wMinute			= (ushort)val.Minute,
					wSecond			= (ushort)val.Second,
					wMilliseconds	= (ushort)val.Millisecond		};
			}

			public static SYSTEMTIME operator+( SYSTEMTIME rhs, SYSTEMTIME lhs )
			{
				ulong	total	= (ulong)rhs + (ulong)lhs;
				return (SYSTEMTIME)total;
			}

			public static SYSTEMTIME operator+( SYSTEMTIME rhs, ulong lhs )
			{
				ulong	total = rhs.Ticks;
				total += lhs;
				return (SYSTEMTIME)total;
			}

			public static SYSTEMTIME operator-( SYSTEMTIME rhs, ulong lhs )
			{
				ulong	total	= rhs.Ticks;
				total			-= lhs;
				return (SYSTEMTIME)total;
			}

			public static SYSTEMTIME operator+( SYSTEMTIME rhs, TimeSpan lhs )
			{
				ulong	total	= rhs.Ticks;
				total			+= (ulong)lhs.Ticks;
				return (SYSTEMTIME)total;
			}

			public static SYSTEMTIME operator-( SYSTEMTIME rhs, TimeSpan lhs )
			{
				ulong	total	= rhs.Ticks;
				total			-= (ulong)lhs.Ticks;
				return (SYSTEMTIME)total;
			}

			public static SYSTEMTIME Now()
			{
				SYSTEMTIME time = new SYSTEMTIME();
				SystemTimeServices.GetLocalTime( out time );
				return time;
			}

			public ulong Ticks
			{
				get
				{
					return (ulong)this;
				}
			}

			public void MakeCurrentTime()
			{
				GlobalLogger.AddComment("MakeCurrentTime: {0}", this);
				SystemTimeServices.SetLocalTime( ref this );
			}

			public SYSTEMTIME AddTicks( ulong span )
			{
				ulong		ticks 	= (ulong)this;
				ticks				+= span;
				return (SYSTEMTIME)ticks;
			}

			public static SYSTEMTIME MinValue
			{
				get
				{
					return new Misc.SYSTEMTIME() {
						wYear		=		1601,	
						wMonth		=		1,		
						wDayOfWeek	=		0,
						wDay		=		1,		
						wHour		=		0,		
						wMinute		=		0,		
						wSecond		=		0,		
						wMilliseconds =		0	};
				}
			}

			public static SYSTEMTIME MaxValue
			{
				get
				{
					return new Misc.SYSTEMTIME() {
						wYear		=		30827,	
						wMonth		=		12,		
						wDayOfWeek	=		5,
						wDay		=		31,		
						wHour		=		23,		
						wMinute		=		59,		
						wSecond		=		59,		
						wMilliseconds =		999	};
				}
			}

			public override bool Equals(object obj)
			{
				bool equals = base.Equals (obj);

				if( !equals )
				{
					// do some in order of most commonly used first
					if( obj is Misc.SYSTEMTIME )
					{
						equals = this == (SYSTEMTIME)obj;
					}
					else if( obj is DateTime )
					{
						equals = this == (SYSTEMTIME)(DateTime)obj;
					}
					else if( obj is ulong )
					{
						equals = this == (SYSTEMTIME)(ulong)obj;
					}
					else if( obj is Misc.FILETIME )
					{
						equals = this == (SYSTEMTIME)(Misc.FILETIME)obj;
					}
				}
				return equals;
			}

			public override int GetHashCode()
			{
				return base.GetHashCode ();
			}

			public static bool operator==( SYSTEMTIME lhs, SYSTEMTIME rhs )
			{
				return	(lhs.wYear			==		rhs.wYear &&
						lhs.wMonth			==		rhs.wMonth &&		
						lhs.wDayOfWeek		==		rhs.wDayOfWeek &&
						lhs.wDay			==		rhs.wDay &&		
						lhs.wHour			==		rhs.wHour &&		
						lhs.wMinute			==		rhs.wMinute &&		
						lhs.wSecond			==		rhs.wSecond &&		
						lhs.wMilliseconds	==		rhs.wMilliseconds);
			}

			public static bool operator!=( SYSTEMTIME lhs, SYSTEMTIME rhs )
			{
				return !( lhs == rhs );
			}

			public override string ToString()
			{
				return string.Format("{1}/{3}/{0} at {4}:{5}:{6}:{7} DayOfWeek({2})", wYear, wMonth, wDayOfWeek, wDay, wHour, wMinute, wSecond, wMilliseconds);
			}
		}

		public static DateTime GetLocalTime()
		{
			SYSTEMTIME time = new SYSTEMTIME();
			SystemTimeServices.GetLocalTime( out time );
			return (DateTime)time;
		}

		public static void HardReset ()
		{
			const int			IOCTL_HAL_REBOOT = 0x101003C;
			int					iBytesReturned = 0; 

			SetCleanRebootFlag();
			KernelIoControl(IOCTL_HAL_REBOOT, IntPtr.Zero, 0, IntPtr.Zero, 0, ref iBytesReturned);
		}

		// soft reset via p/invoke into the OS

		[DllImport("Coredll.dll")]
		private static extern int KernelIoControl(int dwIoControlCode, IntPtr lpInBuf, int nInBufSize, IntPtr lpOutBuf, int nOutBufSize, ref int lpBytesReturned);

		[DllImport("Coredll.dll")]
		private static extern void SetCleanRebootFlag();
   
		[DllImport("Coredll.dll")]
		private static extern uint SetSystemPowerState(string psState, uint StateFlags, uint Options);

		public static void SoftReset()
		{
			uint POWER_STATE = 0x00800000;

			SetSystemPowerState(null, POWER_STATE, 0);
		}

		#endregion #region SYSTEMTIME struct and related functions - CE stuff
		
		/// <summary>
		/// Convert the value returned by a call to the windows API 
		/// VariantTimeToSystemTime function to a SYSTEMTIME structure.
		/// This code was taken from a call to that function in Pocket PC 2002 SDK
		/// and modified for .Net and CF features.
		/// Original code was in C++
		/// </summary>
		/// <param name="dateTime">Value returned from VariantTimeToSystemTime</param>
		public static DateTime VariantTimeToDateTime(double dateTime)
		{
			// This code was taken from oleaut32.dll of Windows CE.
			int				lYear, lMonth, lDay, lHour, lMinute, lSecond;
			bool			IsLeapYear = true;
    
			// If the fDate value includes fractional values, round by half a second.
			double			fTemp = dateTime;
			if (dateTime>0.0)
				fTemp += HALF_SECOND;
			else
				fTemp -= HALF_SECOND;
    
			// DATE only covers dates between 100/1/1 and 9999/12/31. 
			// Outside of that range the value is used without rounding.
			double		dblDate;
			if (fTemp <= 2958465.0 && fTemp >= -657435.0)
				dblDate = fTemp;
			else
				dblDate = dateTime;

			// Get the year and decompose it into its 400 year, 100 year, 4 year and 1 year components
			// Original comments: 
			//      Microsoft Excel has an issue where the year 1900 is incorrectly considered a leap year.
			//      This code is consistent with Microsoft Excel on this issue so cells containing dates
			//      only can round trip but it is inconsistent with the FILETIME conversions.
			//      lNumberOfDays += 693959;  /* Add days from 1/1/1 to 12/30/1899*/
			//      To make this consistent with the FILETIME conversions, change 693959 to 693960 in the next line
			long lNumberOfDays = (long)dblDate + 693959;

			double dblYear = dblDate < 0 ? -dblDate : dblDate;

			// Convert the time left over to seconds
			long lSecondsInDay = (long)((dblYear - (int)dblYear ) * SECONDS_PER_DAY);
			if (lNumberOfDays < 0) 
				lNumberOfDays = 0;

			// Calculate the number of 400 year periods
			long l400Years = (lNumberOfDays / 146097);

			// Get the remaining days not accounted for in the 400 year periods.     
			lNumberOfDays = lNumberOfDays % 146097;

			// Check for 100 year periods in the remaining number of days
			long l100Years = ((lNumberOfDays - 1L) / 36524L);
			long l4Years;
			if (l100Years != 0)
			{
				// Deduct the 100 year periods and remove the extra day accounted for by having a 400 year period
				lNumberOfDays = (lNumberOfDays - 1L) % 36524L;
			
				// Check for 4 year periods in what remains
				l4Years = (lNumberOfDays + 1L) / 1461L;
				if (l4Years != 0 )
				{
					// There are 4 year periods. Deduct them.
					lNumberOfDays = (lNumberOfDays + 1L) % 1461L;
				}
				else
				{
					// There are no 4 year periods.
					IsLeapYear = false;
					l4Years = lNumberOfDays / 1461L;
					lNumberOfDays = lNumberOfDays % 1461L;
				}
			}
			else
			{
				// There are no 100 year periods
				l4Years = lNumberOfDays / 1461L;
				lNumberOfDays = lNumberOfDays % 1461L;
			}

			// If this is a leap year, check for years
			long lYears;
			if (IsLeapYear) 
			{
				lYears = (lNumberOfDays - 1) / 365L;
				if (lYears != 0)
				{
					// Remove the leap year day
					lNumberOfDays = (lNumberOfDays - 1) % 365L;
				}
			}
			else
			{
				lYears = lNumberOfDays / 365L;
				lNumberOfDays = lNumberOfDays % 365L;
			}

			// Compute the year and the number of days into the year
			lYear = (int)(l400Years * 400L + l100Years * 100L + l4Years * 4L + lYears) ;

			// February 29th of a leap year
			if (lYears == 0 && IsLeapYear && lNumberOfDays == 59)
			{
				lMonth = 2;
				lDay = 29;
			}
			else
			{
				// Skip the leap day for the days after February 29th
				if (lYears == 0 && IsLeapYear && lNumberOfDays >= 60)
					lNumberOfDays--;

				// Add 1 because the first day of the year is January 1st, not January 0th
				lNumberOfDays++;

				// Calculate the month
				lMonth = (int)((lNumberOfDays >> 5) + 1);
				int iIndex = lMonth;
				while(lNumberOfDays > mpmmdd[iIndex]) 
				{
					iIndex++;
				}

				lMonth = iIndex;

				// Calculate the day
				lDay = (int)(lNumberOfDays - mpmmdd[iIndex - 1]);
			}

			// Calculate the hour, minute and second
			if (lSecondsInDay == 0)
			{
				lHour = 0;
				lMinute = 0;
				lSecond = 0;
			}
			else
			{
				lSecond = (int)(lSecondsInDay % 60L);
				int lTotalMinutes = (int)(lSecondsInDay / 60L);
				lMinute = lTotalMinutes % 60;
				lHour = lTotalMinutes / 60;
			}
			return new DateTime(lYear, lMonth, lDay, lHour, lMinute, lSecond);
		}


	} // End class Misc
}

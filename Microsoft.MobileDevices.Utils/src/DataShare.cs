using System;
using System.Collections;
using System.ComponentModel;
using System.Diagnostics;
using System.Globalization;
using System.Runtime.InteropServices;

namespace Microsoft.MobileDevices.Utils
{
	/// <summary>
	/// A hashtable of key value pairs composed of strings that is shared
	/// between processes through file mapping.  All setters are synchronized globally
	/// by a named mutex.
	/// </summary>
	public sealed class DataShare : IDisposable, IEnumerable
	{
		/// <summary>
		/// Exception due to storage version mismatch.
		/// </summary>
		public class InvalidVersionException : ExternalException
		{
			public InvalidVersionException()
			{
			}
		}
		/// <summary>
		/// Exception due to obtaining mutex lock.
		/// </summary>
		public class TimeoutException : SystemException
		{
			public TimeoutException()
			{
			}
		}

		private const uint maximumBytes = 64 * 1024;

		private const uint maximumWait = 3000;

		// ----- | Memory Layout | -----
		// --- | DataShare | ---
		// ms							mutex global handle
		// file							memory mapped file handle
		// ---|---
		// --- | Version | ---
		// 4 bytes						int storage signature
		// 2 bytes						unsigned short used table size
		// ---|---
		// --- | Entry | ---
		// 2 bytes						unsigned short key length
		// ? bytes						UNICODE key
		// 2 bytes						unsigned short value length
		// ? bytes						UNICODE value
		// ---|---
		// ---|---
	
		private IntPtr mutex;

		private IntPtr map;

		/// <param name="name">Global namespace for sharing.</param>
		public DataShare(string name)
		{
			Initialize(name, maximumBytes);
		}

		~DataShare()
		{
			Dispose(false);
		}

		/// <summary>
		/// Read value from underlying storage.
		/// </summary>
		public object this[object key]
		{
			get
			{
				uint status = DataShare.SafeNativeMethods.WaitForSingleObject(mutex, maximumWait);
				if ( DataShare.SafeNativeMethods.WAIT_OBJECT_0 != status )
				{
					throw new TimeoutException();
				}
				try
				{
					return TableV1.Read(key.ToString(), map);
				}
				finally
				{
					DataShare.SafeNativeMethods.ReleaseMutex(mutex);
					System.GC.KeepAlive(this);
				}
			}
			// Write value to underlying storage.
			set
			{
				uint status = DataShare.SafeNativeMethods.WaitForSingleObject(mutex, maximumWait);
				if ( DataShare.SafeNativeMethods.WAIT_OBJECT_0 != status )
				{
					throw new TimeoutException();
				}
				try
				{
					TableV1.Write(key.ToString(), (value == null) ? null : value.ToString(), map);
				}
				finally
				{
					DataShare.SafeNativeMethods.ReleaseMutex(mutex);					
					System.GC.KeepAlive(this);
				}
			}
		}

		public void Dispose()
		{
			Dispose(true);
			GC.SuppressFinalize(this);
		}

		/// <summary>
		/// Retrieve snapshot of key-value pairs.
		/// </summary>
		public IDictionary GetSnapshot()
		{
			uint status = DataShare.SafeNativeMethods.WaitForSingleObject(mutex, maximumWait);
			if ( DataShare.SafeNativeMethods.WAIT_OBJECT_0 != status )
			{
				throw new TimeoutException();
			}
			try
			{
				return TableV1.GetSnapshot(map);
			}
			finally
			{
				DataShare.SafeNativeMethods.ReleaseMutex(mutex);					
				System.GC.KeepAlive(this);
			}
		}
		/// <summary>
		/// Allow enumeration of key value pairs
		/// </summary>
		/// <returns></returns>
		public IEnumerator GetEnumerator() 
		{
			IDictionary data = this.GetSnapshot();
			return data.GetEnumerator();
		}

		private void Dispose(bool disposing)
		{
			if (IntPtr.Zero != this.map)
			{
				DataShare.SafeNativeMethods.CloseHandle(this.map);
				System.GC.KeepAlive(this);
				this.map = IntPtr.Zero;
			}
			if (IntPtr.Zero != this.mutex)
			{
				DataShare.SafeNativeMethods.CloseHandle(mutex);
				System.GC.KeepAlive(this);
				this.mutex = IntPtr.Zero;
			}
		}

		private void Initialize(string name, ulong maximumSize)
		{
			this.mutex = DataShare.SafeNativeMethods.CreateMutex((IntPtr)0, 0, name);
			if (IntPtr.Zero == this.mutex)
			{
				throw new Win32Exception();
			}
			uint status = DataShare.SafeNativeMethods.WaitForSingleObject(mutex, maximumWait);
			if ( DataShare.SafeNativeMethods.WAIT_OBJECT_0 != status )
			{
				throw new TimeoutException();
			}
			try
			{
				this.map = DataShare.SafeNativeMethods.CreateFileMapping((IntPtr)DataShare.SafeNativeMethods.INVALID_HANDLE_VALUE, (IntPtr)0, DataShare.SafeNativeMethods.PAGE_READWRITE, (uint)(maximumSize >> 32), (uint)(maximumSize & 0xFFFFFFFF), name);
				if (IntPtr.Zero == this.map) 
				{
					throw new Win32Exception();
				}
				if (DataShare.SafeNativeMethods.ERROR_ALREADY_EXISTS != Marshal.GetLastWin32Error())
				{
					TableV1.Initialize(this.map);
				}
			}	
			finally
			{						
				DataShare.SafeNativeMethods.ReleaseMutex(mutex);
				System.GC.KeepAlive(this);
			}
		}

		/// <summary>
		/// Responsible to reading table storage.
		/// </summary>
		private class TableV1 : IDisposable
		{  
			// ----- | Memory Layout | -----
			// 0		1320361358	storage signature
			// 4		6			size of table used
			// 6		?			table contents
			// ?		0			null signals end of table
			// ---|---
			private const uint versionSignature = 0x4EB31D8E;
			
			private IntPtr view;
			private uint size;

			private TableV1(IntPtr map)
			{
				this.view = DataShare.SafeNativeMethods.MapViewOfFile(map, DataShare.SafeNativeMethods.FILE_MAP_READ, 0, 0, 0); 
				if (IntPtr.Zero == this.view) 
				{ 
					throw new Win32Exception(); 
				} 
				uint memoryBasicInformationSize = (uint)Marshal.SizeOf(typeof(SafeNativeMethods.MEMORY_BASIC_INFORMATION));
				SafeNativeMethods.MEMORY_BASIC_INFORMATION info = new SafeNativeMethods.MEMORY_BASIC_INFORMATION();
				if (memoryBasicInformationSize != SafeNativeMethods.VirtualQuery(this.view, ref info, memoryBasicInformationSize))
				{
					throw new NotSupportedException();
				}
				Debug.Assert(SafeNativeMethods.MEM_MAPPED == info.Type);
				this.size = info.RegionSize;
			}

			~TableV1()
			{
				Dispose(false);
			}

			public void Dispose()
			{
				Dispose(true);
				GC.SuppressFinalize(this);
			}

			private void Dispose(bool disposing)
			{
				if (IntPtr.Zero != this.view)
				{
					DataShare.SafeNativeMethods.UnmapViewOfFile(this.view);
					System.GC.KeepAlive(this);
					this.view = IntPtr.Zero;
				}
			}

			/// <summary>
			/// Initialize the data needed to use the table.
			/// </summary>
			internal static void Initialize(IntPtr map)
			{
				uint capacity = 6; // 4 byte signature + 2 byte length

				IntPtr view = DataShare.SafeNativeMethods.MapViewOfFile(map, DataShare.SafeNativeMethods.FILE_MAP_WRITE, 0, 0, capacity); 
				try
				{	
					Marshal.WriteInt32(view, 0, (int)versionSignature);
					Marshal.WriteInt16(view, 4, (short)capacity);
				}
				finally
				{
					DataShare.SafeNativeMethods.UnmapViewOfFile(view);
				}
			}

			/// <summary>
			/// Retrieve the value associated with a key.
			/// </summary>
			internal static string Read(string name, IntPtr map)
			{
				using (TableV1 table = new TableV1(map))
				{
					uint offset, valueLength = 0;
					if (table.ReadHeader() && table.Find(name, out offset, ref valueLength))
					{	
						IntPtr pValue = (IntPtr)((long)table.view + offset + 4 + name.Length * sizeof(char));
						return Marshal.PtrToStringUni(pValue, (int)valueLength);
					}
					else
					{
						return null;
					}
				}
			}

			/// <summary>
			/// Retrieve all the key/value paris.
			/// </summary>
			internal static IDictionary GetSnapshot(IntPtr map)
			{
				Hashtable data = new Hashtable();
				using (TableV1 table = new TableV1(map))
				{
					if (table.ReadHeader())
					{	
						long pEntry = (long)table.view + 6;
						long pEndTable = (long)table.view + table.size;
						while (pEntry < pEndTable-2)
						{
							ushort keyLength = (ushort)Marshal.ReadInt16((IntPtr)pEntry);
							long pValue = pEntry + 2 + (keyLength * sizeof(char));
							if (pValue > (pEndTable-2))
							{
								break;
							}

							String key = Marshal.PtrToStringUni((IntPtr)(pEntry + 2), keyLength);

							ushort valueLength = (ushort)Marshal.ReadInt16((IntPtr)pValue);
							pEntry = pValue + 2 + (valueLength * sizeof(char));
							if (pEntry > (pEndTable))
							{
								// corrupt table, skip this value.
								break;
							}

							data[key] = Marshal.PtrToStringUni((IntPtr)(pValue + 2), valueLength);
						}
					}
				}
				return data;
			}

			/// <summary>
			/// Add/update the value associated with a key.
			/// </summary>
			internal static void Write(string name, string s, IntPtr map)
			{
				bool found;
				uint offset, length = 0, fileSize;
				using (TableV1 table = new TableV1(map))
				{
					if (!table.ReadHeader()) 
					{
						throw new InvalidVersionException();
					}
					found = table.Find(name, out offset, ref length);
					fileSize = table.size;
				}
				if (null == s && !found)
				{
					return;
				}
				string value = (null == s) ? String.Empty : s;
				if (UInt16.MaxValue < name.Length || UInt16.MaxValue < value.Length) 
				{
					throw new ArgumentOutOfRangeException();
				}
				if (value.Length > length)
				{
					fileSize += (uint)(((long)value.Length - length) * sizeof(char));
				}
				if (false == found)
				{
					fileSize += (uint)(4 + name.Length * sizeof(char));
				}
				if (UInt16.MaxValue < fileSize)
				{
					throw new ArgumentOutOfRangeException();
				}
				IntPtr view = DataShare.SafeNativeMethods.MapViewOfFile(map, DataShare.SafeNativeMethods.FILE_MAP_WRITE, 0, 0, fileSize); 
				if (IntPtr.Zero == view) 
				{ 
					throw new Win32Exception();
				}
				try
				{
					long pTable = ((long)view + offset);
					if (false == found)
					{
						Marshal.WriteInt16((IntPtr)pTable, (short)name.Length);
						pTable += 2;
						Marshal.Copy(name.ToCharArray(), 0, (IntPtr)pTable, name.Length);
						pTable += name.Length * sizeof(char);
						Marshal.WriteInt16((IntPtr)pTable, (short)value.Length);
						pTable += 2;
						Marshal.Copy(value.ToCharArray(), 0, (IntPtr)pTable, value.Length);
					}
					else if (null != s)
					{
						pTable += 4 + name.Length * sizeof(char);

						long pNext = pTable + length * sizeof(char);
						DataShare.SafeNativeMethods.memmove((IntPtr)(pTable + value.Length * sizeof(char)), (IntPtr)(pNext), (UIntPtr)(ulong)((ushort)Marshal.ReadInt16(view, 4) - (ushort)(pNext - (long)view)));
						Marshal.WriteInt16((IntPtr)(pTable - 2), (short)value.Length);
						Marshal.Copy(value.ToCharArray(), 0, (IntPtr)pTable, value.Length);
					}
					else
					{
						long pNext = pTable + 4 + (name.Length + length) * sizeof(char);
						DataShare.SafeNativeMethods.memmove((IntPtr)pTable, (IntPtr)pNext, (UIntPtr)(ulong)((ushort)Marshal.ReadInt16(view, 4) - (ushort)(pNext - (long)view)));
						fileSize -= (uint)(4 + name.Length * sizeof(char));
					}

					if (value.Length < length)
					{
						fileSize -= (uint)(((long)length - value.Length) * sizeof(char));
					}
					Marshal.WriteInt16(view, 4, (short)fileSize);
				}
				finally
				{
					DataShare.SafeNativeMethods.UnmapViewOfFile(view);
				}
			}

			/// <summary>
			/// Find the associated value given a key.
			/// </summary>
			private bool Find(string name, out uint offset, ref uint valueLength)
			{
				long pEndTable = (long)this.view + this.size;
				for (long pEntry = (long)this.view + 6; pEntry < pEndTable-2;)
				{
					ushort keyLength = (ushort)Marshal.ReadInt16((IntPtr)pEntry);
					long pValue = pEntry + 2 + keyLength * sizeof(char);
					if (pValue > (pEndTable-2))
					{
						break;
					}

					string key = Marshal.PtrToStringUni((IntPtr)(pEntry + 2), keyLength);

					ushort entryValueLength = (ushort)Marshal.ReadInt16((IntPtr)pValue);
					long pNextEntry = pValue + 2 + entryValueLength * sizeof(char);
					if (pNextEntry > (pEndTable))
					{
						// corrupt table, skip this value.
						break;
					}

					if (String.CompareOrdinal(key, name) == 0)
					{
						offset = (uint)(pEntry - (long)this.view);
						valueLength = entryValueLength;
						return true;
					}
					pEntry = pNextEntry;
				}
				offset = this.size;
				return false;
			}	

			/// <summary>
			/// Read the table storage header.
			/// </summary>
			private bool ReadHeader()
			{
				uint versionSignature = (uint)Marshal.ReadInt32(this.view, 0);
				uint tableSize = (ushort)Marshal.ReadInt16(this.view, 4);
				if (versionSignature != TableV1.versionSignature || tableSize > this.size)
				{
					return false;
				}
				this.size = tableSize;
				return true;
			}
		}

		private class SafeNativeMethods
		{
			///////////////////////////
			//					     //
			//		Constants	     //
			//				 		 //
			///////////////////////////
			internal const int INVALID_HANDLE_VALUE     = -1;
			internal const uint PAGE_READWRITE			= 0x04;
			internal const int ERROR_ALREADY_EXISTS		= 183;
			internal const uint WAIT_OBJECT_0			= 0; 
			internal const uint FILE_MAP_WRITE			= 0x02;
			internal const uint FILE_MAP_READ 			= 0x0004;
			internal const uint MEM_MAPPED   = 262144;

			/* CreateMutex Function
			 * Syntax
			 *  HANDLE CreateMutex(
			 *   LPSECURITY_ATTRIBUTES lpMutexAttributes,  // pointer to security
			 *   BOOL bInitialOwner,  // flag for initial ownership
			 *   LPCWSTR lpName   // string for mutex object name
			 *  );
			 * Parameters
			 *  lpMutexAttributes 
			 *    [in] Pointer to a SECURITY_ATTRIBUTES structure 
			 *    that specifies a security descriptor for the new mutex object. 
			 *    If lpMutexAttributes is NULL, the mutex object gets 
			 *    a default security descriptor 
			 *    and the handle cannot be inherited.	 
			 *  bInitialOwner 
			 *    [in] Bool value that specifies whether the thread that calls 
			 *    the CreateMutex function is the initial owner of the mutex object.
			 *    If this value is TRUE and the caller created the mutex, 
			 *    the calling thread obtains initial ownership of the mutex object. 
			 *    Otherwise, the calling thread does not obtain ownership of the mutex. 
			 *    To determine if the caller created the mutex, 
			 *    see the Return Values section.
			 *  lpName 
			 *    [in] Pointer to a null-terminated string that specifies 
			 *    the name of the mutex object. 
			 *    The name is limited to MAX_PATH characters. 
			 *    Name comparison is case sensitive. 
			 *    The mutex object can be created in a named or unnamed namespace.
			 * Return Values
			 *   If the function fails, the return value is NULL. 
			 *   To get extended error information, call GetLastError. 
			 *   If the mutex is a named mutex and the object existed before this function call, 
			 *   the return value is a valid handle to the existing mutex 
			 *   and GetLastError returns ERROR_ALREADY_EXISTS. */
			[DllImport("coredll.dll", SetLastError = true)]
			internal static extern IntPtr CreateMutex( IntPtr lpMutexAttributes, int bInitialOwner, string lpName);

			/* CreateFileMapping Function
			 * Syntax
			 * HANDLE CreateFileMapping(
			 *  HANDLE hFile,  // handle to file to map
			 *  LPSECURITY_ATTRIBUTES lpFileMappingAttributes,  // Not supported
			 *  DWORD flProtect, // access protection
			 *  DWORD dwMaximumSizeHigh, // high-order 32 bits of object size
			 *  DWORD dwMaximumSizeLow, // low-order 32 bits of object size
			 *  LPCWSTR lpName   // name of file-mapping object
			 * );
			 * Parameters
			 *  hFile 
			 *    [in] Handle to the file from which to create a file mapping object.
			 *    If hFile is INVALID_HANDLE_VALUE (-1), 
			 *    the calling process must also specify a mapping object size in the 
			 *    dwMaximumSizeHigh and dwMaximumSizeLow parameters. 
			 *    In this scenario, CreateFileMapping creates a file mapping object of a specified size 
			 *    that is backed by the system paging file instead of by a file in the file system. 
			 *    Modules can use the resulting file-mapping object to share memory.	 
			 *  lpFileMappingAttributes 
			 *    [in] Not supported, set to zero.	 
			 *  dwProtect 
			 *    [in] Specifies the protection for the file view when the file is mapped. 
			 *    Only read-only, read-write, and copy-on-write protection is supported.
			 *    This parameter can be one of the following values:
			 *      PAGE_READONLY
			 *        Allows views to be mapped for read-only or copy-on-write access. 
			 *        An attempt to write to a specific region results in an access violation. 
			 *        The file specified by the hFile parameter must 
			 *        have been created with GENERIC_READ access. 
			 *      PAGE_READWRITE
			 *        Allows views to be mapped for read-only, copy-on-write, or read/write access. 
			 *        The file specified by the hFile parameter must have been created 
			 *        with GENERIC_READ and GENERIC_WRITE access.
			 *    An application can also specify one or more of the following section attributes by using 
			 *    the bitwise OR operator (|) with the page protection value. 
			 *    There are no specific access rights for sections; sections use standard file access rights. 
			 *      SEC_COMMIT
			 *      SEC_IMAGE     // Not supported
			 *      SEC_NOCACHE   // Not supported
			 *      SEC_RESERVE 
			 *        Reserves the section. This is the default if flProtect is not specified. 
			 *      SEC_WRITECOMBINE // Not supported
			 *  dwMaximumSizeHigh 
			 *    [in] High-order 32 bits of the maximum size of the file mapping object. 
			 *    For more information, see File Mapping Objects.	 
			 *  dwMaximumSizeLow 
			 *    [in] Low-order 32 bits of the maximum size of the file mapping object. 
			 *    If this parameter and dwMaximumSizeHigh are 0 (zero), 
			 *    the maximum size of the file mapping object 
			 *    is equal to the current size of the file that hFile identifies. 
			 *    An attempt to map a file with a length of 0 (zero) 
			 *    fails with an error code of ERROR_FILE_INVALID. 
			 *    Applications should test for files with a length of 0 (zero) 
			 *    and reject those files.	 
			 *  lpName 
			 *    [in] Pointer to a null-terminated string that specifies 
			 *    the name of the file mapping object. The name is limited to MAX_PATH characters. 
			 *    Name comparison is case sensitive. */
			[DllImport("coredll.dll", SetLastError = true)]
			internal static extern IntPtr CreateFileMapping(IntPtr hFile, IntPtr lpFileMappingAttributes, uint flProtect, uint dwMaximumSizeHigh, uint dwMaximumSizeLow, string lpName);

			/* Waits until the specified object is in the signaled state or the time-out interval elapses.
			 * DWORD WaitForSingleObject(
			 *  HANDLE hHandle,        // handle to the object 
			 *  DWORD dwMilliseconds   // time-out interval in milliseconds 
			 * ); 
			 * hHandle 
			 *   [in] Handle to the object. 
			 *     For a list of the object types whose handles can be specified, see the following Remarks section. 
			 *     Under Windows CE, you must use the WaitForMultipleObjects function to wait on more than one handle. 
			 *   dwMilliseconds 
			 *     [in] Time-out interval, in milliseconds. If a nonzero value is specified, the function waits 
			 *     until the object is signaled or the interval elapses. If dwMilliseconds is zero, 
			 *     the function does not enter a wait state if the object is not signaled; 
			 *     it always returns immediately. If dwMilliseconds is INFINITE, 
			 *     the function will return only when the object is signaled. */
			[DllImport("coredll.dll", SetLastError = true)]
			internal static extern uint WaitForSingleObject(IntPtr hHandle, uint dwMilliseconds);

			/* MapViewOfFile Function
			 * Syntax
			 *  PVOID MapViewOfFile(
			 *    HANDLE hFileMappingObject, // file mapping object to map
			 *    DWORD dwDesiredAccess,     // access mode
			 *    DWORD dwFileOffsetHigh,    // high-order 32 bits of file offset
			 *    DWORD dwFileOffsetLow,     // low-order 32 bits of file offset
			 *    DWORD dwNumberOfBytesToMap // number of bytes to map
			 *  );
			 * 
			 * Parameters
			 *  hFileMappingObject 
			 *    [in] Handle to a file mapping object. The CreateFileMapping and OpenFileMapping functions 
			 *    return this handle. 
			 *    Under Windows Embedded CE 6.0, each application has its own handle table. 
			 *    A file mapping object can be mapped only into the address space of the calling process. 
			 *    A file mapping object handle cannot be inherited. 
			 *    The file mapping object can be shared through the use of names. 
			 *    If two applications create mapping objects using the same name, 
			 *    the second application receives a valid handle (GetLastError returns zero), 
			 *    but an error is returned by MapViewOfFile because the second applications do not own 
			 *    the object and hence cannot map it.	 
			 *  dwDesiredAccess 
			 *    [in] Access to the file view. This parameter can be one or more of the following values. 
			 *      FILE_MAP_WRITE 
			 *        Read-write access. A read/write view of the file is mapped. 
			 *        The file's on-disk image is updated after the view 
			 *        is unmapped and after the FlushViewOfFile function is called.
			 *      FILE_MAP_READ 
			 *        Read-only access. A read-only view of the file is mapped. 
			 *        An attempt to write to the file view results in an access violation.
			 *      FILE_MAP_COPY
			 *        Not supported, returns ERROR_INVALID_PARAMETER.
			 *      FILE_MAP_RESERVE
			 *        Not used, since every page available is automatically reserved. 
			 *      FILE_MAP_EXECUTE 
			 *        Not supported, returns ERROR_INVALID_PARAMETER. 
			 *        Data execution protection (DEP) 
			 *        will generate an exception if code is executed from data pages.
			 *        Under Windows CE, the actual locations of read-only and read/write views 
			 *        are the same within the address space of a particular process; 
			 *        however, writing to the read-only view causes an exception. 
			 *        Use caution when using read-only views; 
			 *        system data and code stored there can be overwritten by the file's data,
			 *        corrupting the system's operation.	 
			 *  dwFileOffsetHigh 
			 *    [in] High-order 32 bits of the file offset where mapping is to begin. 
			 *    Under Windows CE, this parameter must be zero.	 
			 *  dwFileOffsetLow 
			 *    [in] Low-order 32 bits of the file offset where mapping is to begin. 
			 *    The mapping view offset in this case 
			 *    must be a multiple of the system's virtual memory page size.	 
			 *  dwNumberOfBytesToMap 
			 *    [in] Number of bytes of a file mapping to map to the view. 
			 *    If dwNumberOfBytesToMap is zero, the entire file mapping object is mapped. */
			[DllImport("coredll.dll", SetLastError = true)]
			internal static extern IntPtr MapViewOfFile(IntPtr hFileMappingObject, uint dwDesiredAccess, uint dwFileOffsetHigh, uint dwFileOffsetLow, uint dwNumberOfBytesToMap);

			/* UnmapViewOfFile Function
			 * BOOL UnmapViewOfFile (// (PVOID) flag
			 *  LPCVOID lpBaseAddress   // base of mapped view
			 * ); 
			 * Parameters
			 *  lpBaseAddress 
			 *    [in] Base address of the mapped view to be unmapped. 
			 *    This value must be identical to the value returned by a previous call 
			 *    to the MapViewOfFile function. */
			[DllImport("coredll.dll", SetLastError = true)]
			internal static extern IntPtr UnmapViewOfFile(IntPtr lpBaseAddress);
		
			/* Releases ownership of the specified mutex object.
			 * 
			 * Syntax
			 *  BOOL ReleaseMutex(
			 *    HANDLE hMutex 
			 *  );
			 * Parameters
			 *   hMutex
			 *     [in] Handle to the mutex object. The CreateMutex or OpenMutex 
			 *     functions return this handle. */
			[DllImport("coredll.dll", SetLastError = true)]
			internal static extern int ReleaseMutex(IntPtr hMutex);

			/* CloseHandle Function
			 * Syntax
			 *  BOOL CloseHandle(
			 *   HANDLE hObject   // handle to object to close  
			 *  );
			 * Parameters
			 *  hObject 
			 *    [in] Handle to an open kernel object. */
			[DllImport("coredll.dll", SetLastError = true)]
			internal static extern int CloseHandle(IntPtr hObject);
			
			// Managed layout of the native MEMORY_BASIC_INFORMATION structure
			internal struct MEMORY_BASIC_INFORMATION
			{
				internal IntPtr BaseAddress; 
				internal IntPtr AllocationBase;
				internal uint AllocationProtect;
				internal uint RegionSize;
				internal uint State;
				internal uint Protect;
				internal uint Type;
			};
			
			/* VirtualQuery Function
			 * Syntax
			 *  DWORD VirtualQuery(
			 *    LPVOID BaseAddress, // base address 
			 *    PMEMORY_BASIC_INFORMATION lpBuffer, // address of buffer 
			 *    DWORD Length
			 *  );
			 * 
			 * Return Values
			 *  The return value is the number of bytes returned. 
			 *  If the function fails, the return value is 0 (zero). 
			 *  To get extended error information, call the GetLastError function. */
			[DllImport("coredll.dll", SetLastError = false)]
			internal static extern uint VirtualQuery(IntPtr lpAddress, ref MEMORY_BASIC_INFORMATION lpBuffer, uint dwLength);

			/* memmove Function
			 * Syntax
			 * PVOID memmove(
			 *  PVOID dest,     // Destination buffer
			 *  const VOID* src,  // Source buffer
			 *  size_t count    // Number of bytes to copy
			 * );
			 * 
			 * Return Values
			 * Destination buffer, i.e., dest. */
			[DllImport("coredll.dll", SetLastError = false)]
			internal static extern IntPtr memmove(IntPtr dest, IntPtr src, UIntPtr count);
		}
	}
}

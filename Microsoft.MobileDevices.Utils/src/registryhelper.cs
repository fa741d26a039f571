/*
 * Holds at most one open registry key and reads and writes typed values on it through coredll
 * registry functions. CreateKey opens or creates a key and stores its handle; every Set and Query
 * method then works on that stored key and returns ERROR_INVALID_HANDLE if none is open. CloseKey,
 * DeleteKey, a new CreateKey and Dispose release the stored handle. Failures come back as integer
 * codes: the native result, or -1 from the string, multi-string, binary and none queries when the
 * size query fails or the stored type differs.
 */
using System;
using System.Runtime.InteropServices;

namespace Microsoft.MobileDevices.Utils
{
	/// <summary>
	/// Wrapper class for registry functions. 
	/// </summary>
    public class RegistryHelper : IDisposable
    {
        /// <summary>
        /// CreateKey's disposition output equals this value when the key did not exist and was
        /// newly made.
        /// </summary>
        public const int REG_CREATED_NEW_KEY = 1;
        public const int ERROR_SUCCESS = 0;
        public const int ERROR_INVALID_HANDLE = 6;
        public const uint ERROR_FILE_NOT_FOUND = 2;

        public const uint HKEY_CLASSES_ROOT = 0x80000000;
        public const uint HKEY_CURRENT_USER = 0x80000001;
        public const uint HKEY_LOCAL_MACHINE = 0x80000002;
        public const uint HKEY_USERS = 0x80000003;

        /// <summary>
        /// Registry value type codes written with each value and compared with the type returned by
        /// queries.
        /// </summary>
        private const uint REG_NONE = 0;
        private const uint REG_SZ = 1;
        private const uint REG_BINARY = 3;
        private const uint REG_DWORD = 4;
        private const uint REG_MULTI_SZ = 7;

        /// <summary>
        /// Handle of the currently open key, or 0 when none is open; 0 is the marker every value
        /// method checks.
        /// </summary>
        private uint m_hKey;

        public RegistryHelper()
        {
            m_hKey = 0;
        }
        public void Dispose()
        {
            this.CloseKey();
        }

        [DllImport("coredll.dll")]
        static extern int RegCloseKey(uint hKey);

        public void CloseKey()
        {
            if (m_hKey != 0)
            {
                RegCloseKey( m_hKey );
                // Reset to 0 so a second CloseKey or Dispose does nothing and value methods report
                // ERROR_INVALID_HANDLE.
                m_hKey = 0;
            }
        }

        [DllImport("coredll.dll")]
        static extern int RegCreateKeyEx(uint hKey, string lpszSubKey, uint dwReserved, byte[] lpszClass,
            uint fdwOptions, uint samDesired, uint lpSecurityAttributes, out uint phkResult, out uint lpdwDisposition);

        public int CreateKey(uint regRoot, string strKeyName, out uint nDisposition)
        {
            uint retHK;
            // Any previously held key is closed first, so one instance holds one handle at a time;
            // if the create then fails, the instance is left with no open key.
            this.CloseKey();
            // Options, access mask and security attributes are all passed as 0, and the class
            // argument as null.
            int err = RegCreateKeyEx(regRoot, strKeyName, 0, null, 0, 0, 0, out retHK, out nDisposition);
            // Only a successful call stores the new handle; the raw native code is returned either
            // way.
            if (err == ERROR_SUCCESS)
                m_hKey = retHK;
            return err;
        }

        [DllImport("coredll.dll")]
        static extern int RegDeleteKey(uint hKey, string lpszSubKey);

        public int DeleteKey(uint parentKey, string strKeyName)
        {
            // The stored key is closed even though the delete uses parentKey, so value methods
            // return ERROR_INVALID_HANDLE afterwards until CreateKey is called again.
            this.CloseKey();
            return RegDeleteKey(parentKey, strKeyName);
        }        
        [DllImportAttribute("coredll.dll")]
	    static extern int RegDeleteValue(uint hKey, string lpszValueName);

	    [DllImport("coredll.dll")]
	    static extern int RegFlushKey(uint hKey);

	    public int FlushKey(uint hKey)
	    {
		    // Works on the handle passed in rather than the stored key and returns the native
		    // result unchanged.
		    return RegFlushKey(hKey);
	    }

        public int DeleteValue(string strValueName)
        {
            int err;
            if (m_hKey == 0)
                err = ERROR_INVALID_HANDLE;
            else
                err = RegDeleteValue(m_hKey, strValueName);
            return err;
        }

	    [DllImport("coredll.dll")]
	    static extern int RegSetValueEx(uint hKey, string lpValueName, uint Reserved,
		    uint dwType, byte[] lpData, uint cbData);

	    /// <summary>
	    /// This overload binds the same export but passes a uint by reference, so DWORD values go
	    /// in without building a byte array.
	    /// </summary>
	    [DllImport("coredll.dll", EntryPoint="RegSetValueEx")]
	    static extern int RegSetValueEx(uint hKey, string lpValueName, uint Reserved,
		    uint dwType, ref uint lpData, uint cbData);

        public int SetStringValue(string strName, string strValue)
        {
            int err;
            if (m_hKey == 0)
                err = ERROR_INVALID_HANDLE;
            else
            {
                System.Text.Encoding enc = System.Text.Encoding.Unicode;
                // UTF-16 gives two bytes per character and the copy leaves two zero bytes as the
                // terminator; for "ab" that is 4 text bytes plus 2, so cData is 6.
                byte[] abyText = enc.GetBytes(strValue);
                byte[] abyDest = new byte[abyText.Length+2];  // Include room for NULL terminator
                for (int i=0; i < abyText.Length; i++)
                    abyDest[i] = abyText[i];
                // A new byte array is already zeroed, so these two writes only make the terminator
                // explicit.
                abyDest[abyDest.Length-1]=0;
                abyDest[abyDest.Length-2]=0;
                uint cData = (uint)(abyDest.Length);
                err = RegSetValueEx(m_hKey, strName, 0, REG_SZ, abyDest, cData);
            }

            return err;
        }

	    [DllImport("coredll.dll")]
	    static extern int RegQueryValueEx(uint hKey, string lpszValueName, uint lpdwReserved,
		    out uint lpdwType, byte[] lpbData, ref uint lpcbData);

	    [DllImport("coredll.dll", EntryPoint="RegQueryValueEx")]
	    static extern int RegQueryValueEx(uint hKey, string lpszValueName, uint lpdwReserved,
		    out uint lpdwType, ref uint lpbData, ref uint lpcbData);

        public int QueryStringValue(string strName, out string strValue)
        {
            int err;
            uint type;
            // This starting size is overwritten by the first query, which passes a null buffer to
            // learn how many bytes the value needs.
            uint nNumBytes = REG_SZ;
            strValue = null;
            if (m_hKey == 0)
                err = ERROR_INVALID_HANDLE;
            else
            {
                err = RegQueryValueEx(m_hKey, strName, 0, out type, null, ref nNumBytes);
                // Any failure of the size query, or a stored type other than REG_SZ, is reported
                // as -1 and strValue stays null.
                if (err == ERROR_SUCCESS && type == REG_SZ)
                {
                    byte[] abyDest = new byte[nNumBytes];   // include null terminator. Will contain unicode
                    err = RegQueryValueEx(m_hKey, strName, 0, out type, abyDest, ref nNumBytes);
                    if (err == ERROR_SUCCESS)
                    {
                        // Decodes all returned bytes and trims trailing null characters; a stored
                        // "ab" arrives as 6 bytes, decodes to "ab\0" and becomes "ab". Nulls that
                        // were part of the end of the value itself are trimmed too.
                        string tmp = System.Text.Encoding.Unicode.GetString(abyDest, 0, (int)nNumBytes );
                        char[] a = {'\0'};
                        strValue = tmp.TrimEnd(a);  // remove trailing null terminator
                    }
                }
                else
                    err = -1;
            }
            return err;
        }
        public int SetMultiStringValue(string strName, string[] arrStringValues)
        {
            int err;
            System.Text.StringBuilder strBuild = new System.Text.StringBuilder();
            if (m_hKey == 0)
                err = ERROR_INVALID_HANDLE;
            else
            {
                // Each string is followed by one null and a final extra null ends the list;
                // {"a","b"} becomes "a\0b\0\0", 10 bytes in UTF-16, and an empty array yields just
                // "\0", 2 bytes. A null array throws here once a key is open.
                for (int i=0; i < arrStringValues.Length; i++)
                {
                    strBuild.Append(arrStringValues[i]);
                    strBuild.Append('\0');
                }
                strBuild.Append('\0');
                System.Text.Encoding enc = System.Text.Encoding.Unicode;
                byte[] abyDest = enc.GetBytes(strBuild.ToString());
                uint cData = (uint)abyDest.Length;
                err = RegSetValueEx(m_hKey, strName, 0, REG_MULTI_SZ, abyDest, cData);
            }
            return err;
        }
        public int QueryMultiStringValue(string strName, out string[] arrStringValues)
        {
            int err;
            uint type;
            uint nNumBytes = REG_SZ;
            arrStringValues = null;
            string s = null;
            if (m_hKey == 0)
                err = ERROR_INVALID_HANDLE;
            else
            {
                err = RegQueryValueEx(m_hKey, strName, 0, out type, null, ref nNumBytes);
                if (err == ERROR_SUCCESS && type == REG_MULTI_SZ)
                {
                    byte[] abyDest = new byte[nNumBytes];   
                    err = RegQueryValueEx(m_hKey, strName, 0, out type, abyDest, ref nNumBytes);
                    if (err == ERROR_SUCCESS)
                    {
                        // Decoding nNumBytes-2 bytes drops the final terminator, then TrimEnd and
                        // Split separate the entries: 10 bytes "a\0b\0\0" decode as "a\0b\0", trim
                        // to "a\0b" and split into {"a","b"}. Trailing empty entries are lost, so
                        // {"a",""} reads back as {"a"}, and a stored empty list reads back as one
                        // empty string.
                        s = System.Text.Encoding.Unicode.GetString(abyDest, 0, (int)(nNumBytes-2) );
                        char[] a = {'\0'};
                        s = s.TrimEnd(a);  // remove trailing null terminator
                        char[] sep = {'\0'};
                        arrStringValues = s.Split(sep);
                    }
                }
                else
                    err = -1;
                
            }
            return err;
        }

        public int SetDwordValue(string strName, uint nValue)
        {
            int err;
            if (m_hKey == 0)
                err = ERROR_INVALID_HANDLE;
            else
                err = RegSetValueEx(m_hKey, strName, 0, REG_DWORD, 
                   ref nValue, (uint)(Marshal.SizeOf(nValue)) );
            return err;
        }

        public int QueryDwordValue(string strName, out uint nValue)
        {
            nValue = 0;
            int err;
            if (m_hKey == 0)
                err = ERROR_INVALID_HANDLE;
            else
            {
                // Unlike the other queries, the stored type is not compared and the native result
                // is returned as is; nValue is 0 when no key is open.
                uint nNumBytes = (uint)(Marshal.SizeOf(nValue));
                uint type;
                err = RegQueryValueEx(m_hKey, strName, 0, out type,
                    ref nValue, ref nNumBytes);
            }
            return err;
        }

        public int SetBinaryValue(string strName, byte[] byteArray)
        {
            int err;
            if (m_hKey == 0)
                err = ERROR_INVALID_HANDLE;
            else
                err = RegSetValueEx(m_hKey, strName, 0, REG_BINARY, 
                    byteArray, (uint)(byteArray.Length) );
            return err;
        }

        public int QueryBinaryValue(string strName, out byte[] byteArray)
        {
            int err;
            // Starts at 0 so the first query, with a null buffer, only reports the value's byte
            // size.
            uint nNumBytes = 0;
            byteArray = null;
            if (m_hKey == 0)
                err = ERROR_INVALID_HANDLE;
            else
            {
                uint type;
                err = RegQueryValueEx(m_hKey, strName, 0, out type,
                    null, ref nNumBytes);
                if (err == ERROR_SUCCESS && type == REG_BINARY)
                {
                    // The array is sized to the reported byte count, so a zero-length value gives
                    // an empty array; a type other than REG_BINARY gives -1 and leaves byteArray
                    // null.
                    byteArray = new byte[nNumBytes];
                    err = RegQueryValueEx(m_hKey, strName, 0, out type,
                        byteArray, ref nNumBytes);
                }
                else
                    err = -1;
            }
            return err;
        }
        public int SetNoneValue(string strName, byte[] byteArray)
        {
            int err;
            if (m_hKey == 0)
                err = ERROR_INVALID_HANDLE;
            else
                err = RegSetValueEx(m_hKey, strName, 0, REG_NONE, 
                             byteArray, (uint)(byteArray.Length) );
            return err;
        }

        public int QueryNoneValue(string strName, out byte[] byteArray)
        {
            int err;
            uint nNumBytes = 0;
            byteArray = null;
            if (m_hKey == 0)
                err = ERROR_INVALID_HANDLE;
            else
            {
                uint type;
                err = RegQueryValueEx(m_hKey, strName, 0, out type,
                    null, ref nNumBytes);
                // Follows the same two-step size-then-read scheme as QueryBinaryValue but accepts
                // only values whose stored type is REG_NONE.
                if (err == ERROR_SUCCESS && type == REG_NONE)
                {
                    byteArray = new byte[nNumBytes];
                    err = RegQueryValueEx(m_hKey, strName, 0, out type,
                        byteArray, ref nNumBytes);
                }
                else
                    err = -1;
            }
            return err;
        }
    }
}

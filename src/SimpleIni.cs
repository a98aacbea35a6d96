/*
 * A small reader and writer for INI-style files, built on the Win32 profile-string functions and
 * aimed at the file in FilePath. ReadText is the base read, and each typed reader starts from an
 * empty default, reads text through it and parses it. A typed reader reports success in bRet and
 * returns 0 when the key is missing or empty or the text does not parse.
 */
using System.Runtime.InteropServices;
using System.Text;

namespace AutotuningModule
{
    class SimpleIni
    {
        [DllImport("kernel32", EntryPoint = "WritePrivateProfileString")]
        static extern int WritePrivateProfileString(string section, string key, string val, string filePath);
        [DllImport("kernel32", EntryPoint = "GetPrivateProfileString")]
        static extern int GetPrivateProfileString(string section, string key, string def, StringBuilder retVal, int size, string filePath);

        public string FilePath { get; set; }

        public SimpleIni() { FilePath = ""; }
        public SimpleIni(string filePath) { FilePath = filePath; }

        /// <summary>
        /// value is both the default given to the API and the result. A missing key copies the
        /// default back. When the API returns 0 characters, value stays as it was passed in.
        /// </summary>
        public int ReadText(string section, string key, ref string value)
        {
            // Text longer than the 1000-character buffer is cut off by the API.
            StringBuilder returnString = new StringBuilder(1000);
            // The return is the number of characters copied, not counting the terminating null.
            int bufferSize = GetPrivateProfileString(section, key, value, returnString, 1000, FilePath);

            if (bufferSize > 0)
                value = returnString.ToString().Trim();

            return bufferSize;
        }

        public sbyte ReadSbyte(string section, string key, out bool bRet)
        {
            // TryParse also writes 0 here when parsing fails, so a bad value gives 0 with bRet
            // false.
            sbyte defValue = 0;
            string value = string.Empty;

            // Stays false when the key is missing or empty, because the empty default makes
            // ReadText return 0.
            bRet = false;

            if (ReadText(section, key, ref value) > 0)
                bRet = sbyte.TryParse(value, out defValue);

            return defValue;
        }
        public ushort ReadUshort(string section, string key, out bool bRet)
        {
            ushort defValue = 0;
            string value = string.Empty;
            bRet = false;

            if (ReadText(section, key, ref value) > 0)
                bRet = ushort.TryParse(value, out defValue);

            return defValue;
        }
        public int ReadInt(string section, string key, out bool bRet)
        {
            int defValue = 0;
            string value = string.Empty;
            bRet = false;

            if (ReadText(section, key, ref value) > 0)
                bRet = int.TryParse(value, out defValue);

            return defValue;
        }
        public uint ReadUInt(string section, string key, out bool bRet)
        {
            uint defValue = 0;
            string value = string.Empty;
            bRet = false;

            if (ReadText(section, key, ref value) > 0)
                bRet = uint.TryParse(value, out defValue);

            return defValue;
        }
        public long ReadLong(string section, string key, out bool bRet)
        {
            long defValue = 0;
            string value = string.Empty;
            bRet = false;

            if (ReadText(section, key, ref value) > 0)
                bRet = long.TryParse(value, out defValue);

            return defValue;
        }
        /// <summary>
        /// Passes on the Win32 result, which is nonzero on success and zero on failure.
        /// </summary>
        public long WriteText(string section, string key, string val)
        {
            return WritePrivateProfileString(section, key, val, FilePath);
        }

    }
}

using System.Runtime.InteropServices;
using System.Text;


using System.Data.SqlClient;

namespace Import_sales
{
    /// <summary>
    /// This wraps the Win32 profile API for one file. A path that is not absolute is looked up by
    /// Windows in its own directory, not the working directory.
    /// </summary>
    class IniFile
    {
        public string path;

        [DllImport("kernel32")]
        private static extern long WritePrivateProfileString(string section,
            string key, string val, string filePath);
        [DllImport("kernel32")]
        private static extern int GetPrivateProfileString(string section,
                 string key, string def, StringBuilder retVal,
            int size, string filePath);

        /// <summary>
        /// INIFile Constructor.
        /// </summary>
        public IniFile(string INIPath)
        {
            path = INIPath;
        }
        /// <summary>
        /// Write Data to the INI File
        /// </summary>
        /// <PARAM name="Section"></PARAM>
        /// Section name
        /// <PARAM name="Key"></PARAM>
        /// Key Name
        /// <PARAM name="Value"></PARAM>
        /// Value Name
        public void IniWriteValue(string Section, string Key, string Value)
        {
            // Windows creates the file, section or key if absent.
            WritePrivateProfileString(Section, Key, Value, this.path);
        }

        /// <summary>
        /// Read Data Value From the Ini File
        /// </summary>
        public string IniReadValue(string Section, string Key)
        {
            // Values longer than 1023 characters come back truncated (a protected password takes
            // some 300). A missing key yields the empty default.
            StringBuilder temp = new StringBuilder(1024);
            GetPrivateProfileString(Section, Key, "", temp, temp.Capacity, this.path);
            return temp.ToString();

        }
    }
}

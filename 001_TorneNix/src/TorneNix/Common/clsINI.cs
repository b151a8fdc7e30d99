using System.Runtime.InteropServices;
using System.Text;

namespace TorneNix.Common
{
    /// <summary>
    /// Reads keys of an INI file (Pharmpay.ini) through GetPrivateProfileString.
    /// </summary>
    class clsINI
    {
        private string m_strPath;

        [DllImport("kernel32")]
        private static extern int GetPrivateProfileString(string strSection, string strKey, string strDef, StringBuilder strRetVal, int iSize, string strFilePath);

        public clsINI(string path)
        {
            m_strPath = path;
        }

        /// <summary>
        /// Returns "" when the file, the section or the key is missing.
        /// </summary>
        public string Read(string key, string section)
        {
            StringBuilder sbRetVal = new StringBuilder(1024);
            GetPrivateProfileString(section, key, "", sbRetVal, sbRetVal.Capacity, m_strPath);
            return sbRetVal.ToString();
        }

        /// <summary>
        /// A key with an empty value counts as missing.
        /// </summary>
        public bool KeyExists(string key, string section)
        {
            return Read(key, section).Length > 0;
        }
    }
}

using System;
using System.Diagnostics;
using System.IO;
using System.Security.AccessControl;
using System.Security.Principal;
using System.Text;

namespace TorneNix.Common
{
    /// <summary>
    /// Values and helpers shared by the service's classes.
    /// </summary>
    static class clsCommon
    {
        /// <summary>
        /// 사업자 번호 (키값). bizno_Load fills it from the gateway's Pharmpay_Util module; it stays
        /// "" when the module or the value is missing.
        /// </summary>
        public static string bizno = "";

        /// <summary>
        /// Reads the pharmacy's key value through Pharmpay_Util's Util_LoadServiceReg.
        /// </summary>
        public static void bizno_Load()
        {
            clsFun.LoadModule();

            // LoadServiceReg stays null when the module or its export is missing.
            if (clsFun.LoadServiceReg != null)
            {
                StringBuilder sbBizno = new StringBuilder(256);
                clsFun.LoadServiceReg("Pharmpay", "bizno", sbBizno, sbBizno.Capacity);
                bizno = sbBizno.ToString().Trim();
            }
        }

        /// <summary>
        /// The INI file lives under the 32-bit Program Files folder on a 64-bit OS and under the
        /// plain one otherwise (as in clsApproval).
        /// </summary>
        public static string ini_Path()
        {
            if (Is64Bit())
            {
                return "C:\\Program Files (x86)\\(주)melvano\\팜게이트웨이\\Pharmpay.ini";
            }
            return "C:\\Program Files\\(주)melvano\\팜게이트웨이\\Pharmpay.ini";
        }

        public static bool Is64Bit()
        {
            return Environment.Is64BitOperatingSystem;
        }

        /// <summary>
        /// Gives everyone full control of the folder, so Excel started by the service can use it.
        /// Windows ACLs are not supported everywhere (Mono throws PlatformNotSupportedException), so
        /// a failure is only logged.
        /// </summary>
        public static void SetDirectorySecurity(string path)
        {
            try
            {
                DirectoryInfo di = new DirectoryInfo(path);
                DirectorySecurity ds = di.GetAccessControl();
                ds.AddAccessRule(new FileSystemAccessRule(new SecurityIdentifier(WellKnownSidType.WorldSid, null), FileSystemRights.FullControl,
                    InheritanceFlags.ContainerInherit | InheritanceFlags.ObjectInherit, PropagationFlags.None, AccessControlType.Allow));
                di.SetAccessControl(ds);
            }
            catch (Exception ex)
            {
                errlog_Write("폴더 권한 설정 오류 - " + ex.Message);
            }
        }

        /// <summary>
        /// Ends Excel processes left behind by an earlier automation run (they have no window).
        /// </summary>
        public static void excel_Close()
        {
            foreach (Process process in Process.GetProcessesByName("EXCEL"))
            {
                if (process.MainWindowHandle == IntPtr.Zero)
                {
                    process.Kill();
                }
            }
        }

        /// <summary>
        /// Appends to the same daily file under C:\Sylario\log as the other logs.
        /// </summary>
        public static void errlog_Write(string message)
        {
            string strLogType = string.Format("{0:yyyy-MM-dd HH:mm:ss}", DateTime.Now) + " [ERROR] ";
            string strLogPath = "C:\\Sylario\\log\\";
            string strFileName = string.Format("{0:yyyyMMdd}", DateTime.Now) + ".txt";
            File.AppendAllText(strLogPath + strFileName, strLogType + message + "\r\n");
        }
    }
}

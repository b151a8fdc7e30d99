/*
 * Declares Win32 message constants and two user32 imports, and loads a native helper DLL from the
 * application folder at run time. LoadModule keeps the module handle in Shared.g_hUtilModule. When
 * the export Util_LoadServiceReg is found, LoadModule binds it to the LoadServiceReg delegate.
 * Until that happens, or if the lookup returns zero, the delegate stays null, so callers must
 * check it first.
 */
using System;
using System.Text;
using System.Runtime.InteropServices;

namespace TorneNix.Common
{
    class clsFunc
    {
        public const int WM_WINDOWPOSCHANGING = 0x0046;
        public const int WM_CLOSE = 0x0010;
        public const int WM_USER = 0x0400;             // define window messages
        /// <summary>
        /// The private messages sit above WM_USER so they stay out of the system range. For
        /// example, WM_USER_FRONT is 1024 + 20001 = 21025.
        /// </summary>
        public const int WM_USER_CLOSE = WM_USER + 20000;
        public const int WM_USER_FRONT = WM_USER + 20001;
        public const int WM_USER_STAMP_DOWN = WM_USER + 20002;

        public const int SW_SHOW = 5;       //0x000000005, show the window in its current size and position.

        public const Int32 AW_HIDE = 0x00010000;
        public const Int32 AW_VER_POSITIVE = 0x00000004;
        public const Int32 AW_VER_NEGATIVE = 0x00000008;

        public const Int32 WAIT_QUEUE_TIME = 3000;

        [DllImport("user32")]
        public static extern int PostMessage(IntPtr hWnd, uint iMsg, int wParam, int lParam);

        [DllImport("user32")]
        public static extern IntPtr FindWindow(string strClassName, string strWindowName);

    }
}

namespace TorneNix.Common
{
    static class clsFun
    {
        public delegate int Util_LoadServiceReg(string regkey, string keyid, System.Text.StringBuilder des, int des_size);

        /// <summary>
        /// The field, and the cast in LoadModule, name TorneNix.Common.Util_LoadServiceReg rather
        /// than the nested clsFun.Util_LoadServiceReg.
        /// </summary>
        public static TorneNix.Common.Util_LoadServiceReg LoadServiceReg;


        [DllImport("kernel32", CharSet = CharSet.Unicode, SetLastError = true)]
        public static extern IntPtr LoadLibrary(String strFileName);   //Load 모듈

        [DllImport("kernel32", CharSet = CharSet.Ansi, SetLastError = true)]
        public static extern IntPtr GetProcAddress(IntPtr hModule, String strProcName);


        public static void LoadModule()
        {
            //LoadLibrary를 이용해서 Util모듈을 읽는다.
            string strPath = System.IO.Path.Combine(AppDomain.CurrentDomain.BaseDirectory.Trim(), "Pharmpay_Util.dll");


            Shared.g_hUtilModule = LoadLibrary(strPath);


            IntPtr intptr = GetProcAddress(Shared.g_hUtilModule, "Util_LoadServiceReg");
            // The function pointer is wrapped only when it is not zero.
            if (intptr != IntPtr.Zero) LoadServiceReg = (TorneNix.Common.Util_LoadServiceReg)Marshal.GetDelegateForFunctionPointer(intptr, typeof(TorneNix.Common.Util_LoadServiceReg));

        }
    }
}

namespace TorneNix.Common
{
    static class Shared
    {
        public static IntPtr g_hUtilModule = IntPtr.Zero;
    }
}

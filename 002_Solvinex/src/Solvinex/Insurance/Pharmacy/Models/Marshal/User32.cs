using System;
using System.Runtime.InteropServices;

namespace Solvinex.Insurance.Pharmacy.Models.Marshal
{
    /// <summary>
    /// user32 functions used to talk to the pharmacy program's window.
    /// </summary>
    public static class User32
    {
        [DllImport("user32.dll")]
        public static extern IntPtr SendMessage(IntPtr hWnd, int msg, IntPtr wParam, ref CopyDataStruct lParam);
    }
}

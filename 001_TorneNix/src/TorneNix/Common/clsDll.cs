/*
 * Declares a delegate for a native function taking three ANSI-marshalled strings and an int.
 */
using System.Text;
using System.Runtime.InteropServices;


namespace TorneNix.Common
{
    public delegate int Util_LoadServiceReg([MarshalAs(UnmanagedType.LPStr)]string regkey, [MarshalAs(UnmanagedType.LPStr)]string keyid, [MarshalAs(UnmanagedType.LPStr)]StringBuilder des, int des_size);
}

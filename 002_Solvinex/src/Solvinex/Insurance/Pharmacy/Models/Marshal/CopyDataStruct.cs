/*
 * Mirrors the Win32 COPYDATASTRUCT, marshalling lpData as an ANSI string pointer.
 */
using System.Runtime.InteropServices;

namespace Solvinex.Insurance.Pharmacy.Models.Marshal
{
	public struct CopyDataStruct
	{
		public nint dwData;
		public uint cbData;
		[MarshalAs(UnmanagedType.LPStr)]
		public string lpData;
	}
}

/*
 * Adds TCP keepalive tuning to TcpClient, so that a dead peer on an idle connection is detected.
 */
using System;
using System.Net.Sockets;
using System.Runtime.InteropServices;

namespace Solvinex.Insurance.Pharmacy.Models.Csm
{
    public class TcpClientx : TcpClient
    {
        public void SetKeepAlive()
        {
            // Builds the Windows tcp_keepalive structure of three 4-byte unsigned values: enabled
            // flag 1, then 5000 ms of idle time before the first probe and 5000 ms between probes.
            int size = System.Runtime.InteropServices.Marshal.SizeOf(uint.MinValue);
            byte[] inOptionValues = new byte[size * 3];
            Buffer.BlockCopy(BitConverter.GetBytes(1U), 0, inOptionValues, 0, size);
            Buffer.BlockCopy(BitConverter.GetBytes(5000U), 0, inOptionValues, size, size);
            Buffer.BlockCopy(BitConverter.GetBytes(5000U), 0, inOptionValues, size * 2, size);
            Client.IOControl(IOControlCode.KeepAliveValues, inOptionValues, null);
        }
    }
}

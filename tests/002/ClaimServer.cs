/*
 * Starts ClaimServer.exe through StandIn with its text data files seeded in a scratch folder. The
 * web port comes from StandIn and a second free port is used for pushes. Both ports and the
 * loopback address are published as environment variables for the code under test. Data reads
 * files the process writes back, and Ask sends one request terminated by an end marker and reads
 * until the reply carries the same marker. Environment variables are process-wide, so each new
 * instance overwrites the values the previous one set.
 */
using System;
using System.IO;
using System.Net.Sockets;
using System.Text;
using Solvinex.Insurance.Pharmacy;

namespace Program.Tests
{
    /// <summary>
    /// The claim-server stand-in (stubs/ClaimServer) on free loopback ports, with its data files in a scratch folder;
    /// 002 is pointed at it and starts with no stored pharmacy code.
    /// </summary>
    public sealed class ClaimServer : IDisposable
    {
        public const string Rrn = "850101-1234567";
        public const string Meritz = "1.2.410.200071.1.1.1.1.2.1";
        public static readonly string Examples = Path.Combine(Repo.Root, "examples", "002");

        public readonly string Folder;
        readonly StandIn standIn;

        public ClaimServer(string name)
        {
            Folder = Repo.Scratch(name);
            File.WriteAllText(Path.Combine(Folder, "insurers.txt"), Meritz + "|메리츠화재|N|Y\n1.2.410.200071.1.1.1.1.2.4|삼성화재|0505-000-0004|N\n");
            // Only the first insurer is listed for Rrn, which is what makes IsInsurerMember true
            // for it and false for the second code.
            File.WriteAllText(Path.Combine(Folder, "members.txt"), Rrn + "|" + Meritz + "\n");
            File.WriteAllText(Path.Combine(Folder, "customers.txt"), Rrn + "|홍길동|010-1234-5678|국민|123-456\n");
            int pushPort = Repo.FreePort();
            // Once StandIn is constructed, its Port property supplies the web port that Ask and
            // CSM_WEB_PORT both use.
            standIn = new StandIn(Path.Combine(Repo.Bin(Path.Combine("stubs", "ClaimServer")), "ClaimServer.exe"), "{port} " + pushPort, Folder);
            Environment.SetEnvironmentVariable("CSM_SERVER_ADDRESS", "127.0.0.1");
            Environment.SetEnvironmentVariable("CSM_WEB_PORT", standIn.Port.ToString());
            Environment.SetEnvironmentVariable("CSM_AUTO_PORT", pushPort.ToString());
            File.Delete(Constants.SETTING_FILE_NAME);
        }

        /// <summary>A data file of the stand-in ("" while it does not exist).</summary>
        public string Data(string file)
        {
            string path = Path.Combine(Folder, file);
            return File.Exists(path) ? File.ReadAllText(path) : "";
        }

        public static string Example(string file) => File.ReadAllText(Path.Combine(Examples, file));

        /// <summary>One request on the web port, e.g. "PUSH|code|PA1|json"; returns the reply.</summary>
        public string Ask(string request)
        {
            // ReceiveTimeout bounds each blocking Read at 60 seconds.
            using (var client = new TcpClient("127.0.0.1", standIn.Port) { ReceiveTimeout = 60000 })
            {
                NetworkStream stream = client.GetStream();
                // The request ends with the 껶 character, encoded in UTF-8, which the other side
                // treats as the end of a message.
                byte[] bytes = Encoding.UTF8.GetBytes(request + "껶");
                stream.Write(bytes, 0, bytes.Length);
                var reply = new MemoryStream();
                var buffer = new byte[4096];
                int n;
                while ((n = stream.Read(buffer, 0, buffer.Length)) > 0)
                {
                    reply.Write(buffer, 0, n);
                    // The whole buffer is decoded on every read, not each chunk on its own, so a
                    // multi-byte character split across two reads is decoded correctly. The end
                    // marker is only seen once all of its bytes have arrived.
                    string text = Encoding.UTF8.GetString(reply.ToArray());
                    if (text.EndsWith("껶"))
                        return text.Substring(0, text.Length - 1);
                }
                // Read returned 0, meaning the connection closed before any reply ended with the
                // marker.
                throw new IOException("no reply to " + request);
            }
        }

        public void Dispose() => standIn.Dispose();
    }
}

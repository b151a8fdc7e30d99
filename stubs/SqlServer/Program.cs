// Stand-in for SQL Server (TDS over loopback, SQLite behind): mono SqlServer.exe [--port N (1433)] [--data DIR (working folder)];
// listens on 127.0.0.1 only, one thread per client connection, one SQLite file DIR/<database>.db per database name.
using System;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Threading;

namespace SqlServer
{
    static class Program
    {
        static void Main(string[] args)
        {
            int port = 1433;
            string data = Environment.CurrentDirectory;
            for (int i = 0; i + 1 < args.Length; i += 2)
            {
                if (args[i] == "--port") port = int.Parse(args[i + 1]);
                else if (args[i] == "--data") data = Path.GetFullPath(args[i + 1]);
            }
            Directory.CreateDirectory(data);

            var listener = new TcpListener(IPAddress.Loopback, port);
            listener.Start();
            Console.WriteLine("SQL Server stand-in listening on 127.0.0.1," + port + " (databases in " + data + ")");
            while (true)
            {
                TcpClient client = listener.AcceptTcpClient();
                new Thread(() => new TdsSession(client, data).Run()) { IsBackground = true }.Start();
            }
        }
    }
}

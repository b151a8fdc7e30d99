using System;
using System.Data.SqlClient;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Threading;
using Xunit;

// Several parts read and write Windows-style paths relative to the working folder, so tests run one at a time.
[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace Program.Tests
{
    public static class Repo
    {
        public static readonly string Root = FindRoot();

        static string FindRoot()
        {
            var dir = new DirectoryInfo(AppDomain.CurrentDomain.BaseDirectory);
            while (!File.Exists(System.IO.Path.Combine(dir.FullName, "Program.sln")))
                dir = dir.Parent;
            return dir.FullName;
        }

        /// <summary>The output folder of a project of the solution, e.g. Bin("005_EvbeZo").</summary>
        public static string Bin(string projectFolder) => System.IO.Path.Combine(Root, projectFolder, "bin", "Debug");

        /// <summary>A new empty folder for one test.</summary>
        public static string Scratch(string name)
        {
            string dir = System.IO.Path.Combine(System.IO.Path.GetTempPath(), "program-tests", name + "-" + Guid.NewGuid().ToString("N").Substring(0, 8));
            Directory.CreateDirectory(dir);
            return dir;
        }

        public static int FreePort()
        {
            var l = new TcpListener(IPAddress.Loopback, 0);
            l.Start();
            int port = ((IPEndPoint)l.LocalEndpoint).Port;
            l.Stop();
            return port;
        }

        /// <summary>Starts a process; with mono for a managed exe.</summary>
        public static Process Start(string exe, string args, string workDir, params (string, string)[] env)
        {
            var psi = new ProcessStartInfo(exe.EndsWith(".exe") ? "mono" : exe, exe.EndsWith(".exe") ? "\"" + exe + "\" " + args : args)
            {
                WorkingDirectory = workDir,
                UseShellExecute = false,
                RedirectStandardOutput = true,
                RedirectStandardError = true,
            };
            foreach (var (k, v) in env)
                psi.EnvironmentVariables[k] = v;
            var p = Process.Start(psi);
            p.OutputDataReceived += (s, e) => { if (e.Data != null) Console.WriteLine("[" + System.IO.Path.GetFileName(exe) + "] " + e.Data); };
            p.ErrorDataReceived += (s, e) => { if (e.Data != null) Console.WriteLine("[" + System.IO.Path.GetFileName(exe) + "] " + e.Data); };
            p.BeginOutputReadLine();
            p.BeginErrorReadLine();
            return p;
        }

        /// <summary>Waits until cond holds or the time is up; returns cond's last value.</summary>
        public static bool WaitFor(Func<bool> cond, int ms)
        {
            var sw = Stopwatch.StartNew();
            while (!cond())
            {
                if (sw.ElapsedMilliseconds > ms)
                    return false;
                Thread.Sleep(100);
            }
            return true;
        }
    }

    /// <summary>A stand-in server from stubs/, run with mono on a free loopback port ("{port}" in args), stopped on Dispose.</summary>
    public sealed class StandIn : IDisposable
    {
        public readonly int Port;
        readonly Process process;

        public StandIn(string exe, string args, string workDir)
        {
            Port = Repo.FreePort();
            process = Repo.Start(exe, args.Replace("{port}", Port.ToString()), workDir);
            bool up = Repo.WaitFor(() =>
            {
                try { using (new TcpClient("127.0.0.1", Port)) return true; }
                catch (SocketException) { return false; }
            }, 20000);
            if (!up)
                throw new InvalidOperationException(exe + " did not start listening on " + Port);
        }

        public void Dispose()
        {
            try { if (!process.HasExited) process.Kill(); } catch (InvalidOperationException) { }
            process.WaitForExit(5000);
        }
    }

    /// <summary>The SQL Server stand-in (stubs/SqlServer) run in workDir, with one database and its schema file applied.</summary>
    public class SqlStandIn : IDisposable
    {
        readonly StandIn server;
        public readonly string ConnectionString;
        public int Port => server.Port;

        public SqlStandIn(string database, string schemaFile, string workDir)
        {
            server = new StandIn(System.IO.Path.Combine(Repo.Bin("stubs/SqlServer"), "SqlServer.exe"), "--port {port} --data db", workDir);
            ConnectionString = "Data Source=127.0.0.1," + Port + ";Initial Catalog=" + database + ";User ID=sa;Password=standin;Pooling=false";
            Exec(File.ReadAllText(schemaFile));
        }

        /// <summary>Runs SQL; values bind to @p0, @p1, ….</summary>
        public void Exec(string sql, params object[] values)
        {
            using (var conn = new SqlConnection(ConnectionString))
            using (var cmd = new SqlCommand(sql, conn))
            {
                for (int i = 0; i < values.Length; i++)
                    cmd.Parameters.AddWithValue("@p" + i, values[i]);
                conn.Open();
                cmd.ExecuteNonQuery();
            }
        }

        /// <summary>Each row of a query as its values joined by separator.</summary>
        public string[] Rows(string query, string separator = "|")
        {
            var rows = new System.Collections.Generic.List<string>();
            using (var conn = new SqlConnection(ConnectionString))
            using (var cmd = new SqlCommand(query, conn))
            {
                conn.Open();
                using (var r = cmd.ExecuteReader())
                    while (r.Read())
                        rows.Add(string.Join(separator, Enumerable.Range(0, r.FieldCount).Select(i => r.GetValue(i).ToString())));
            }
            return rows.ToArray();
        }

        public void Dispose() => server.Dispose();
    }
}

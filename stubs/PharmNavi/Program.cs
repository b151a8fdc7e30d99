// Stand-in for the gateway's main program PharmNavi.exe: an assembly with a version that, when started,
// appends its start time to PharmNavi.log beside itself and ends.
using System;
using System.IO;

static class Program
{
    static void Main()
    {
        File.AppendAllText(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "PharmNavi.log"), DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss") + " started" + Environment.NewLine);
    }
}

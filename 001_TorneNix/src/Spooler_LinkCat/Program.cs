/*
 * Acts either as a command-line controller for the "TorneNix" service or as the host that runs it.
 * In an interactive session, the joined arguments pick one action: install, uninstall, start, stop
 * or restart. Install and uninstall go through the installer classes in this assembly. Where a
 * state change must finish first, the action polls the service status once a second. Outside an
 * interactive session, it hands a new Service1 to the service runtime and does nothing else.
 */
using System;
using System.Linq;
using System.ServiceProcess;
using System.Configuration.Install;
using System.Threading;
using System.Reflection;
using TorneNix.Common;

namespace Spooler_LinkCat
{
    static class Program
    {
        /// <summary>
        /// When run interactively, the arguments control the "TorneNix" service. Otherwise the
        /// process runs as that service.
        /// </summary>
        static void Main(string[] args)
        {
            if (Environment.UserInteractive)
            {
                ServiceController sc = new ServiceController("TorneNix");

                // The arguments are joined with no separator, so "-start" given as one or as two
                // pieces both match. Any other text, including no arguments at all, matches no
                // case and the program ends without acting.
                switch (string.Concat(args))
                {
                    case "-install":
                        // Runs the installers of this executable. The loop below then sleeps in
                        // one-second steps until the status reads Stopped or StopPending, and only
                        // after that calls Start.
                        ManagedInstallerClass.InstallHelper(new string[] { Assembly.GetExecutingAssembly().Location });
                        do
                        {
                            Thread.Sleep(1000);
                        }
                        while (sc.Status != ServiceControllerStatus.Stopped && sc.Status != ServiceControllerStatus.StopPending);
                        sc.Start();
                        break;
                    case "-uninstall":
                        // "/u" switches the same installer helper to uninstall. No wait or status
                        // check follows.
                        ManagedInstallerClass.InstallHelper(new string[] { "/u", Assembly.GetExecutingAssembly().Location });
                        break;
                    case "-start":
                        // Waits until the service has stopped or is running; only a stopped one is started.
                        do
                        {
                            Thread.Sleep(1000);
                            sc.Refresh();
                        }
                        while (sc.Status != ServiceControllerStatus.Stopped && sc.Status != ServiceControllerStatus.Running);
                        if (sc.Status == ServiceControllerStatus.Stopped)
                            sc.Start();
                        break;
                    case "-stop":
                        // Stop is sent without first looking at the status. It does not wait for
                        // the service to reach Stopped.
                        sc.Stop();
                        break;
                    case "-restart":
                        // Only a running service is asked to stop. The loop then refreshes once a
                        // second until the service reports Stopped, so a service that never
                        // reaches Stopped keeps it waiting.
                        if (sc.Status == ServiceControllerStatus.Running)
                            sc.Stop();
                        do
                        {
                            Thread.Sleep(1000);
                            sc.Refresh();
                        }
                        while (sc.Status != ServiceControllerStatus.Stopped);
                        sc.Start();
                        break;
                }
            }
            else
            {
                System.ServiceProcess.ServiceBase.Run(new TorneNix.Service1());
            }
        }
    }

}

/*
 * Runs the given services under the Windows service manager, or in the console when any argument
 * is /command or /c. In the console it calls CmdStart on each service that implements
 * ICmdLineStarter, waits for Escape, then calls CmdStop on the same services.
 */
using System;
using System.ServiceProcess;

namespace BelsaZa
{
    public static class ProgHelper
    {
        public static void DoWork(ServiceBase[] ServicesToRun, string[] args)
        {
            bool isConsoleMode = false;
            foreach (var arg in args)
            {//arg : paramètre de ligne de commande
                // The comparison is lowercased, so "/C" or "/COMMAND" also switch to console mode.
                if ((arg.ToLower() == "/command") || (arg.ToLower() == "/c"))
                {
                    isConsoleMode = true;
                    break;
                }
            }
            if (isConsoleMode)
            {
                foreach (ServiceBase s in ServicesToRun)
                {
                    // Services that do not implement ICmdLineStarter are skipped in both loops.
                    ICmdLineStarter conform = s as ICmdLineStarter;
                    if (conform != null)
                    {
                        conform.CmdStart(args);
                    }
                }
                // This blocks the process; any key other than Escape is read and ignored.
                Console.WriteLine("Click on Esc to stop the server...");
                while (Console.ReadKey().Key != ConsoleKey.Escape);
            }
            else
            {
                ServiceBase.Run(ServicesToRun);
            }
            if (isConsoleMode)
            {
                foreach (ServiceBase s in ServicesToRun)
                {
                    ICmdLineStarter conform = s as ICmdLineStarter;
                    if (conform != null)
                    {
                        conform.CmdStop();
                    }
                }
            }
        }
    }
}

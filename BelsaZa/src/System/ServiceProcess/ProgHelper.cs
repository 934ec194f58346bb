using System.ServiceProcess;

namespace System.ServiceProcess
{
    /// <summary>
    /// Wrapper for the ServiceBase.Run method.
    /// </summary>
    public static class ProgHelper
    {
        /// <summary>
        /// Call ServiceBase.Run based on the passed in arguments.
        /// </summary>
        /// <param name="ServicesToRun">ServiceBase to run as a service</param>
        /// <param name="args">Startup command line parameters</param>
        public static void DoWork(ServiceBase[] ServicesToRun, string[] args)
        {


            bool found = false;
            foreach (var arg in args)
            {
                // The comparison ignores case, so /C and /COMMAND also switch to console mode.
                if (arg.ToLower() == "/c" || arg.ToLower() == "/command")
                {
                    found = true;
                    break;
                }
            }

            // run as a console if /C parameter is passed
            if (found)
            {
                bool keyExit;

                // Only services implementing ICmdLineStarter are started in console mode; others
                // are skipped.
                foreach (ServiceBase service in ServicesToRun)
                {
                    if (service is ICmdLineStarter starter)
                    {
                        starter.CmdStart(args);
                    }
                }

                Console.WriteLine("Click on Esc to stop the server...");

                // keep the console alive until the ESC key is pressed
                keyExit = true;
                while (keyExit)
                {
                    // Any key other than Escape keeps the loop running; ReadKey blocks until a key
                    // arrives.
                    keyExit = (Console.ReadKey().Key != ConsoleKey.Escape);
                }
            }
            else
            {
                // otherwise run as a service
                ServiceBase.Run(ServicesToRun);
            }

            // If IsConsoleMode is true, we need to stop the background worker thread explicitly
            if (found)
            {
                // In console mode no service controller calls OnStop, so each starter is stopped
                // here after Escape.
                foreach (ServiceBase service in ServicesToRun)
                {
                    if (service is ICmdLineStarter starter)
                    {
                        starter.CmdStop();
                    }
                }
            }

        }
    }
}

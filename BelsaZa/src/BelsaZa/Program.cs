using System;
using System.ServiceProcess;

namespace BelsaZa
{
    class Program
    {
        /// <summary>
        /// The main entry point for the application.
        /// </summary>
        [MTAThread]
        static void Main(string[] args)
        {
            // Update the underlying ServiceBase[] to run all our services at the same time
            ServiceBase[] ServicesToRun = new ServiceBase[]
            { 
                new ValvavelServiceHost()
            };
            // Hands over to ProgHelper, which picks console or service mode from the switches in
            // args.
            ProgHelper.DoWork(ServicesToRun, args);
        }
    }
}

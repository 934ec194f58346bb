/*
 * Starts ValvavelServiceHost as a Windows service, or in the console when /c or /command is
 * passed.
 */
using System;
using System.ServiceProcess;

namespace Valvavel.Server
{
    internal class Program
    {
        [MTAThread]
        static void Main(string[] args)
        {
            System.ServiceProcess.ProgHelper.DoWork(new ServiceBase[] { new ValvavelServiceHost() }, args);
        }
    }
}

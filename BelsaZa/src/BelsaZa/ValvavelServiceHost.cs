/*
 * Runs the server as a Windows service. OnStart discards console output unless in console mode and
 * starts the server on a background thread. OnStop stops that server through the static Server
 * field.
 */
using SolreVan;
using SolreVan.Configuration;
using System;
using System.ServiceProcess;
using System.ServiceModel;
using System.IO;
using System.Threading;

namespace BelsaZa
{
    public class ValvavelServiceHost : CmdLineService<object>
    {
        public static SolreVan.Core.Server Server;

        public override string ServiceName => "BelsaZa 10";

        protected override void OnStart(string[] args)
        {
            if (!IsConsoleMode)
            {
                Console.SetOut(new StreamWriter(Stream.Null));
                Console.SetError(new StreamWriter(Stream.Null));
            }
            new Thread(new ThreadStart(StartServer)) { IsBackground = true, Name = "Server" }.Start();
        }

        public static void StartServer()
        {
            var port = ServerConfiguration.Instance.ServerConnectionSettings.Port;
            Server = new SolreVan.Core.Server();
            Server.Start();
        }

        protected override void OnStop()
        {
            // Server is assigned on the start thread, so a stop that arrives before the assignment
            // does nothing.
            if (Server == null)
            {
                return;
            }
            Server.Stop();
        }
    }
}

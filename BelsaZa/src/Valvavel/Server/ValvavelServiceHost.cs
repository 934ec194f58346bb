using Valvavel.Server.Configuration;
using Valvavel.Server.Core;
using System;
using System.ServiceProcess;
using System.Threading;

namespace Valvavel.Server
{
    public class ValvavelServiceHost : CmdLineService<object>
    {
        public static Core.Server server = null;

        /// <summary>
        /// Defines the name with which you can find this service in Services section in Windows.
        /// </summary>
        public override string ServiceName { get { return "BelsaZa 10"; } }

        /// <summary>
        /// First function that is executed when service gets started.
        /// </summary>
        /// <param name="args">Service arguments.</param>
        protected override void OnStart(string[] args)
        {

            if (!IsConsoleMode)
            {

                // Without a console, writes are discarded instead of going to a missing output
                // stream.
                Console.SetOut(new System.IO.StreamWriter(System.IO.Stream.Null));
                Console.SetError(new System.IO.StreamWriter(System.IO.Stream.Null));
            }

            // The server starts on its own thread so OnStart returns promptly to the service
            // controller.
            Thread serverThread = new Thread(new ThreadStart(StartServer));
            serverThread.Start();
        }



        public static void StartServer()
        {
            // SignalRPort is read but not passed on; the server is built without arguments.
            int SignalRPort = ServerConfiguration.Instance.ServerConnectionSettings.Port;
            server = new Core.Server();
            server.Start();
        }


        protected override void OnStop()
        {
            // Null when Stop comes before the server thread has created the server.
            if (server != null)
            {
                server.Stop();
            }
        }
    }
}

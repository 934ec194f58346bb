/*
 * Holds a monitor that starts a background thread at below-normal priority and can stop it; the
 * thread's Run body returns at once.
 */
using System.Threading;

namespace Valvavel.Server.Managers
{
    public class ServerMonitor
    {
        private log4net.ILog log = log4net.LogManager.GetLogger(typeof(ServerMonitor));
        private Thread thread;
        private bool run = true;
        internal void Start()
        {
            log.Info("Starting Server Monitor");
            thread = new Thread(new ThreadStart(this.Run));
            thread.Priority = ThreadPriority.BelowNormal;
            thread.Start();
        }

        private void Run()
        {
            // Do nothing
        }

        /// <summary>
        /// Clears the run flag and aborts the thread. Any exception is swallowed, including the one
        /// raised when Start was never called and the thread is still null.
        /// </summary>
        public void Stop()
        {
            try
            {
                run = false;
                thread.Abort();
            }
            catch { }
        }
    }
}

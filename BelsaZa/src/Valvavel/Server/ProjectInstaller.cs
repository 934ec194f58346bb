using System.ServiceProcess;

namespace Valvavel.Server
{
    [System.ComponentModel.RunInstaller(true)]
    public class ProjectInstaller : ProjectInstallerHelper
    {
        /// <summary>
        /// Must match ServiceName in ValvavelServiceHost, or the installed service and the host
        /// disagree.
        /// </summary>
        public ProjectInstaller() : base("BelsaZa 10")
        {

        }
    }
}

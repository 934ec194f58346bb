using System.ServiceProcess;
using System.Configuration.Install;

namespace BelsaZa
{
    [System.ComponentModel.RunInstaller(true)]
    public class ProjectInstaller : ProjectInstallerHelper
    {
        /// <summary>
        /// Service key used at install; keep it equal to ValvavelServiceHost.ServiceName.
        /// </summary>
        public ProjectInstaller()
            : base("BelsaZa 10")
        {

        }

    }
}

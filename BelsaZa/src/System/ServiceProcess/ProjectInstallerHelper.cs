using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Configuration.Install;
using System.ServiceProcess;
using System.Diagnostics;

namespace System.ServiceProcess
{
    /// <summary>
    /// Installs one service running as LocalSystem that starts automatically, and adds
    /// restart-on-failure after install.
    /// </summary>
    public class ProjectInstallerHelper : Configuration.Install.Installer
    {
        #region attributs
        /// <summary>
        /// Nécessaire à la conception.
        /// </summary>
        private System.ComponentModel.IContainer components = null;

        private ServiceProcessInstaller serviceProcessInstaller1;
        private string m_serviceName = "BelsaZa 10";
        private ServiceInstaller svcMonServiceInstaller;
        #endregion

        #region Constructeurs autogénérés
        public ProjectInstallerHelper(string serviceName)
        {
            m_serviceName = serviceName;
            InitializeComponent();
            // The display name is fixed; only the service key comes from serviceName.
            svcMonServiceInstaller.DisplayName = "BelsaZa";
            svcMonServiceInstaller.ServiceName = m_serviceName;
            svcMonServiceInstaller.StartType = System.ServiceProcess.ServiceStartMode.Automatic;
        }
        #endregion

        #region Routines de Ré-installation / Fiabilisation
        /// <summary>
        /// Après installation, ajoute les paramètres d'autorecovery
        /// </summary>
        private void ProjectInstaller_AfterInstall(object sender, InstallEventArgs e)
        {
            AddAutoRecovery();
        }

        /// <summary>
        /// Méthode de rajout des paramètres d'autorecovery
        /// </summary>
        /// <remarks>
        /// Appel un utilitaire externe officiel issu des ressources windows (sc.exe).
        /// C'est ça ou des plombes à développer une routine via un API informatique défini qui est amené à plus évoluer.
        /// </remarks>
        private void AddAutoRecovery()
        {
            //Essai classique
            try
            {
                // A failing sc call is swallowed, so installation still succeeds, just without
                // recovery options.
                SetRecoveryOptions(m_serviceName); //Méthode standard, mais KO pour les cmp à droit restrein
                return;
            }
            catch { }
        }

        /// <summary>
        /// Lancement de la commande d'installation du service
        /// </summary>
        /// <param name="serviceName">clef du service installé alimenté (cf variable m_serviceName)</param>
        private static void SetRecoveryOptions(string serviceName)
        {
            int exitCode;
            using (var process = new Process())
            {
                // "reset= 0" never resets the failure count, and each failure restarts the service
                // after 60000 ms (one minute). sc needs the space after each "=". "sc" is resolved
                // through the PATH.
                var startInfo = process.StartInfo;
                startInfo.FileName = "sc";
                startInfo.WindowStyle = ProcessWindowStyle.Hidden;
                //Change  failure <nom du service>
                startInfo.Arguments = string.Format("failure \"{0}\" reset= 0 actions= restart/60000", serviceName);
                process.Start();
                // No timeout, so the install waits as long as sc runs.
                process.WaitForExit();

                exitCode = process.ExitCode;
                process.Close();
            }
            // sc reports failure only through its exit code, for example when the service is
            // missing or access is denied.
            if (exitCode != 0)
                throw new InvalidOperationException();
        }
        #endregion

        /// <summary>
        /// Clean up any resources being used.
        /// </summary>
        protected override void Dispose(bool disposing)
        {
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        /// <summary>
        /// Required method for Designer support - do not modify
        /// the contents of this method with the code editor.
        /// </summary>
        private void InitializeComponent()
        {
            this.serviceProcessInstaller1 = new System.ServiceProcess.ServiceProcessInstaller();
            this.svcMonServiceInstaller = new System.ServiceProcess.ServiceInstaller();
            // 
            // serviceProcessInstaller1
            // 
            this.serviceProcessInstaller1.Account = System.ServiceProcess.ServiceAccount.LocalSystem;
            this.serviceProcessInstaller1.Password = null;
            this.serviceProcessInstaller1.Username = null;
            // 
            // svcMonServiceInstaller
            // 
            this.svcMonServiceInstaller.Description = "BelsaZa";
            this.svcMonServiceInstaller.StartType = System.ServiceProcess.ServiceStartMode.Automatic;
            // 
            // ProjectInstaller
            // 
            this.Installers.AddRange(new System.Configuration.Install.Installer[] {
            this.svcMonServiceInstaller,
            this.serviceProcessInstaller1});
            AfterInstall += new InstallEventHandler(ProjectInstaller_AfterInstall);

        }

    }
}

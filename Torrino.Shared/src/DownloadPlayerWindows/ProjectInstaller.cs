/*
 * Installer that installutil-style tools discover through RunInstaller(true). It registers the
 * service as "Download Player" to run under the LocalSystem account.
 */
using System.Configuration.Install;
using System.ServiceProcess;

namespace DownloadPlayerWindows {
    [System.ComponentModel.RunInstaller(true)]
    public class ProjectInstaller : Installer {
        private ServiceProcessInstaller serviceProcessInstaller1;
        private ServiceInstaller serviceInstaller1;
        private System.ComponentModel.IContainer components = null;
        public ProjectInstaller() {
            InitializeComponent();

        }

        private void ServiceProcessInstaller1_AfterInstall(object sender, InstallEventArgs e) {

        }

        private void ServiceInstaller1_AfterInstall(object sender, InstallEventArgs e) {

        }

        /// <summary>
        ///     Clean up any resources being used.
        /// </summary>
        protected override void Dispose(bool disposing) {
            if (disposing && components != null) {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        private void InitializeComponent() {
            this.serviceProcessInstaller1 = new System.ServiceProcess.ServiceProcessInstaller();
            this.serviceInstaller1 = new System.ServiceProcess.ServiceInstaller();
            //
            // serviceProcessInstaller1
            //
            this.serviceProcessInstaller1.Account = System.ServiceProcess.ServiceAccount.LocalSystem;
            this.serviceProcessInstaller1.Password = null;
            this.serviceProcessInstaller1.Username = null;
            this.serviceProcessInstaller1.AfterInstall += new System.Configuration.Install.InstallEventHandler(this.ServiceProcessInstaller1_AfterInstall);
            //
            // serviceInstaller1
            //
            this.serviceInstaller1.Description = "Background Music for Business by Torrino, Ralleria";
            this.serviceInstaller1.DisplayName = "Download Player";
            this.serviceInstaller1.ServiceName = "Download Player";
            this.serviceInstaller1.AfterInstall += new System.Configuration.Install.InstallEventHandler(this.ServiceInstaller1_AfterInstall);
            //
            // ProjectInstaller
            //
            this.Installers.AddRange(new System.Configuration.Install.Installer[] {
            this.serviceProcessInstaller1,
            this.serviceInstaller1});
        }
    }
}

/*
 * A small status window that runs the setup steps on a worker thread once shown, shows a message
 * for each step and closes itself when done. The steps come from the static Installer property,
 * which must be set before the window is shown; if it is null, the messages still appear but no
 * step runs.
 */
using System;
using System.Windows.Forms;

namespace DependencyInst
{
    public partial class DependencyChecker : Form
    {
        const int WS_SYSMENU = 0x80000;

        public DependencyChecker()
        {
            InitializeComponent();
        }

        public DependencyChecker(Installer installer)
        {
            Installer = installer;
            InitializeComponent();
        }

        System.Threading.Thread _installThread;
        void NotifyUser(string msg)
        {
            if (this.UserMessagePrompt.InvokeRequired)
                this.UserMessagePrompt.Invoke(new MethodInvoker(delegate { this.UserMessagePrompt.Text = msg; }));
            else
                this.UserMessagePrompt.Text = msg;
            // The pause runs on the calling thread, so each message stays up at least 1.5 seconds
            // before the next step starts.
            System.Threading.Thread.Sleep(1500);
        }
        protected override CreateParams CreateParams
        {
            get
            {
                var cp = base.CreateParams;
                // Clearing the system-menu style takes the close box off the title bar, so the
                // user can't close the window there while the steps run.
                cp.Style = cp.Style & ~WS_SYSMENU;
                return cp;
            }
        }
        public void InstallThese()
        {

            NotifyUser("Unpacking Components...");

            Installer?.TryInstallC2C();

            NotifyUser("Installing MX Hardware Drivers...");
            Installer?.TryInstallMNC();

            NotifyUser("Installing FTDI Drivers...");
            Installer?.TryInstallFtdi();

            NotifyUser("Finishing Up...");

            // Close has to run on the UI thread, so from the worker thread it is passed over with
            // Invoke.
            if (this.InvokeRequired)
                this.Invoke(new MethodInvoker(()=> { this.Close(); }));
            else
                this.Close();
        }
        public void RunInstallers()
        {
            this.Show();
            _installThread = new System.Threading.Thread(InstallThese);
            _installThread.Start();
        }
        protected override void OnShown(EventArgs e)
        {
            base.OnShown(e);
            RunInstallers();
        }
        
       public static Installer Installer { get; set; }
    }
}

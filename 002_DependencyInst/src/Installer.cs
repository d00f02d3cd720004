/*
 * A setup custom action for install, commit and uninstall. During install it shows the status
 * window, which calls back here to unpack an archive, add a driver package and run the FTDI setup,
 * all from folders beside the installed assembly. After commit it starts a runtime install script
 * if the redistributable is present. On uninstall it removes the three unpacked folders.
 * Exceptions in these steps are caught, so installation goes on after a failed step.
 */
using System;
using System.Collections;
using System.ComponentModel;
using System.Configuration.Install;
using System.IO;
using System.Windows.Forms;
using Microsoft.Win32;


namespace DependencyInst
{
    [RunInstaller(true)]
    public class Installer : System.Configuration.Install.Installer
    {
        public static string AssemblyDirectory
        {
            get
            {
                // CodeBase is a file URI, so escapes such as %20 are turned back into characters
                // before the directory is taken.
                UriBuilder uri = new UriBuilder(System.Reflection.Assembly.GetExecutingAssembly().CodeBase);
                return System.IO.Path.GetDirectoryName(Uri.UnescapeDataString(uri.Path));
            }
        }

        public Installer()
        {
            InitializeComponent();
        }

        static string GetDistPath(string ver) { return @"https://aka.ms/vs/16/release/vc_redist.x" + ver + ".exe"; }

        public string getAssemblyPath()
        {
            string customActionData = "";

            // Uses the "assemblypath" setup parameter, matched in any letter case, and cuts it at
            // its last backslash. For example, "C:\Apps\Tool\DependencyInst.dll" gives
            // "C:\Apps\Tool". With no parameters at all the result is "".
            if (Context.Parameters.Count > 0)
            {
                foreach (string key in Context.Parameters.Keys)
                {
                    if (key.ToLower().Equals("assemblypath"))
                    {
                        customActionData = Context.Parameters[key];
                    }
                }

                customActionData = customActionData.Substring(0, customActionData.LastIndexOf("\\"));
            }

            return customActionData;
        }

        static DialogResult dependencyDialogResult;
        public void TryInstallFtdi()
        {
            string path = "";
            try
            {
                path = getAssemblyPath() + @"\FTDI\\" + @"CDM21228_Setup.exe";
                FtdiInstaller.Install(path);
            }

            catch (Exception ex)
            {
                MessageBox.Show("ERR\n" + ex + "\n" + path + "\n");
            }

        }

        public void TryInstallC2C()
        {
            try
            {
                string path = getAssemblyPath();
                // Extracts into the install directory itself. Any failure, such as a file that
                // already exists, is ignored.
                System.IO.Compression.ZipFile.ExtractToDirectory(path + "\\c2cbin\\c2cbin.zip", path);
            }
            catch (Exception)
            {
            }
        }

        public void TryInstallMNC()
        {
            var dir = Path.Combine(getAssemblyPath(), "MNC140_2.90x64");
            try
            {
                MncInstaller.Install(dir, "MNC140_x64.inf");
            }
            catch (Exception) { }
        }


        string GetDownloadFolderPath()
        {
            // Falls back to "." when the value is missing or isn't a string.
            return
                Registry.GetValue(
                    @"HKEY_CURRENT_USER\Software\Microsoft\Windows\CurrentVersion\Explorer\Shell Folders",
                    "{374DE290-123F-4565-9164-39C4925E467B}",
                    "."
                ) as string ?? ".";

        }
        DialogResult MessageBoxTop(string msg, string cap)
        {
            return MessageBox.Show(msg,"", MessageBoxButtons.YesNo);

        }
        static public int CheckForRuntime()
        {
            string arch = "86";
            var pth = Path.Combine(AssemblyDirectory, "Redist");
            var execx86 = Path.Combine(pth, "vc_redist.x"+arch+".exe");
            if (File.Exists(execx86))
            {
                // PowerShell is started without waiting, so the result is 0 once it starts, or -10
                // if no process starts. A result of -1 means the x86 redistributable was not
                // found.
                return MncInstaller.ExecuteCommand(" -executionpolicy unrestricted .\\install_redist.ps1", false, pth);
            }
            return -1;
        }

        void DeleteSubdir(string dir)
        {
            try
            {
                // Deletes recursively; a folder that is missing or can't be removed is skipped
                // without notice.
                Directory.Delete(Path.Combine(getAssemblyPath(), dir),true);
            }
            catch (Exception) { }
        }
        void TryDeleteC2C()
        {
            DeleteSubdir("c2cbin");
        }
        void TryDeleteFTDI()
        {
            DeleteSubdir("FTDI");
        }
        void TryDeleteMNC()
        {
            DeleteSubdir("MNC140_2.90x64");
        }
        public override void Install(IDictionary savedState)
        {
            base.Install(savedState);
            DependencyChecker.Installer = this;
            Application.EnableVisualStyles();
            Application.SetCompatibleTextRenderingDefault(false);
            // Blocks until the status window closes after its last step. The static property must
            // be set first, because the window is built with the parameterless constructor.
            Application.Run(new DependencyChecker());
        }

        public override void Commit(IDictionary savedState)
        {
            base.Commit(savedState);
        }

        protected override void OnCommitted(IDictionary savedState)
        {
            base.OnCommitted(savedState);
            // Runs only after the setup has been committed.
            CheckForRuntime();
        }

        public override void Uninstall(IDictionary savedState)
        {
            base.Uninstall(savedState);
            TryDeleteC2C();
            TryDeleteFTDI();
            TryDeleteMNC();
        }

        private IContainer components = null;

        protected override void Dispose(bool disposing)
        {
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        private void InitializeComponent()
        {
            components = new Container();
        }
    }
}

using System;
using System.Configuration.Install;
using System.Windows.Forms;
using Microsoft.Win32;

namespace DependencyInst
{
    static class Program
    {
        /// <summary>
        /// The main entry point for the application.
        /// </summary>
        [STAThread]
        static void Main()
        {
            // Started directly, no static Installer is set, so each step only shows its message.
            Application.EnableVisualStyles();
            Application.SetCompatibleTextRenderingDefault(false);
            Application.Run(new DependencyChecker());
        }
    }
}

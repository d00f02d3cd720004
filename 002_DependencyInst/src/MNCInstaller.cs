/*
 * Adds a driver package and runs PowerShell commands for the setup. Install hands a pnputil
 * command to ExecuteCommand, switching off file-system redirection while the process runs under
 * WOW64 and restoring it afterwards. ExecuteCommand starts the System32 PowerShell with no window.
 * It either returns at once or waits, reads the output, and shows it in a message box for
 * unexpected exit codes.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Runtime.InteropServices;
using System.Windows.Forms;

namespace DependencyInst
{
    public class MncInstaller
    {
        [DllImport("Kernel32.dll", SetLastError = true, CharSet = CharSet.Unicode)]
        static extern bool IsWow64Process(IntPtr hProcess, out bool Wow64Process);

        [DllImport("Kernel32.dll", SetLastError = true, CharSet = CharSet.Unicode)]
        static extern bool Wow64DisableWow64FsRedirection(out IntPtr OldValue);
        [DllImport("Kernel32.dll", SetLastError = true, CharSet = CharSet.Unicode)]
        static extern bool Wow64RevertWow64FsRedirection(IntPtr OldValue);
        public static void Install(string dir, string driver)
        {
            bool is64 = false;
            IntPtr ptr = IntPtr.Zero;
            try
            {
                // For a 32-bit process on 64-bit Windows, System32 is redirected. Turning this off
                // for the thread makes the System32 path below start the 64-bit PowerShell and
                // pnputil; it is turned back on afterwards.
                IsWow64Process(Process.GetCurrentProcess().Handle, out is64);
                if (is64)
                {
                    Wow64DisableWow64FsRedirection(out ptr);
                }

                // The path goes inside PowerShell single quotes, where an embedded quote is
                // written twice; for example, C:\it's\a.inf becomes 'C:\it''s\a.inf'.
                ExecuteCommand("pnputil -i -a '" + Path.Combine(dir, driver).Replace("'", "''") + "'");

            }
            catch (Exception) { }

            // This sits outside the try, so redirection is restored even when the command throws.
            if (is64)
            {
                Wow64RevertWow64FsRedirection(ptr);
            }
        }

        public static int ExecuteCommand(string command, bool wait = true, string dir = null)
        {
            var ps = @"C:\Windows\System32\WindowsPowerShell\v1.0\powershell.exe";
            var processInfo = new ProcessStartInfo(ps, command);
            processInfo.CreateNoWindow = true;
            processInfo.UseShellExecute = false;
            // *** Redirect the output ***
            processInfo.RedirectStandardError = true;
            processInfo.RedirectStandardOutput = true;

            processInfo.Verb = "runas";

            if (dir != null)
            {
                processInfo.WorkingDirectory = dir;
            }
            var process = Process.Start(processInfo);
            if (process == null) return -10;
            // With wait false, the process is left running and its redirected streams are never
            // read; the caller gets 0 instead of an exit code.
            if (!wait) return 0;
            // *** Read the streams ***
            // Standard error is read alongside standard output, so neither pipe fills and stops
            // the command before it exits.
            var errorRead = process.StandardError.ReadToEndAsync();
            string output = process.StandardOutput.ReadToEnd();
            string error = errorRead.Result;
            process.WaitForExit();

            int exitCode = process.ExitCode;

            // Exit codes 0 and 1 count as success. Any other code, for example 5, shows the output
            // and error text, with "(none)" for empty text, followed by "ExitCode: 5".
            if (exitCode != 0 && exitCode != 1)
            {
                var str = $@"output>>{(string.IsNullOrEmpty(output)? "(none)" : output)}" +
                            $"\n\nerror>>{(string.IsNullOrEmpty(error) ? "(none)" : error)}" +
                            $"\n\nExitCode: {exitCode}";
                MessageBox.Show(str);
            }

            process.Close();
            return exitCode;
        }
    }
}

/*
 * Runs a setup executable with no window, waits for it to finish and returns its exit code. It
 * returns -1 if starting or waiting throws, for example when the file does not exist.
 */
using System;
using System.Diagnostics;

namespace DependencyInst
{
    public class FtdiInstaller
    {
        public static int Install(string path)
        {
            try
            {
                Process process = new Process()
                {
                    StartInfo =
                    {
                        UseShellExecute = false,
                        CreateNoWindow = true,
                        RedirectStandardOutput = true,
                        RedirectStandardError = true,
                        FileName = path,
                    },
                };
                process.Start();
                // The output is read and dropped, so a full pipe can't stop the setup.
                process.BeginOutputReadLine();
                process.BeginErrorReadLine();
                process.WaitForExit();
                // The message is written whatever the exit code is.
                Console.WriteLine("FTDI has been installed");
                return process.ExitCode;
            }
            catch (Exception) { }
            return -1;
        }
    }
}

/*
 * Starts the built executables under mono from the repository root, with standard input and output
 * redirected. Run collects the output and waits for the program to exit.
 */
using System;
using System.Diagnostics;
using System.IO;

namespace Tests
{
    /// <summary>
    /// Runs the built programs as their users do: under mono, from the repository's root.
    /// </summary>
    static class Programs
    {
        /// <summary>
        /// Four directories above the test assembly's base directory. Relative paths such as
        /// Contract/MathService.wsdl resolve from here.
        /// </summary>
        public static readonly string Root = Path.GetFullPath(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "..", "..", "..", ".."));

        public static Process Start(string exe, string arguments)
        {
            // The path is quoted so that a base directory containing spaces still reaches mono as
            // one argument.
            ProcessStartInfo info = new ProcessStartInfo("mono", "\"" + Path.Combine(AppDomain.CurrentDomain.BaseDirectory, exe) + "\" " + arguments);
            info.UseShellExecute = false;
            info.RedirectStandardInput = true;
            info.RedirectStandardOutput = true;
            info.WorkingDirectory = Root;
            return Process.Start(info);
        }

        public static string Run(string exe, string arguments)
        {
            using (Process process = Start(exe, arguments))
            {
                // All of standard output is read before WaitForExit, so a full pipe cannot stall
                // the child while it is being waited on. Standard error is not captured.
                string output = process.StandardOutput.ReadToEnd();
                process.WaitForExit();
                return output;
            }
        }
    }
}

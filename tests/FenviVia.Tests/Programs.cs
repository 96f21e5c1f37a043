using System;
using System.Diagnostics;
using System.IO;
using Microsoft.Win32;

namespace FenviVia.Tests
{
    internal static class Programs
    {
        // Starts a command in the tests' folder, where the build puts every program of the solution.
        public static Process Start(string command, string arguments, string cupsServer = null)
        {
            ProcessStartInfo info = new ProcessStartInfo(command, arguments)
            {
                UseShellExecute = false,
                RedirectStandardOutput = true,
                RedirectStandardInput = true,
                WorkingDirectory = AppDomain.CurrentDomain.BaseDirectory
            };
            if (cupsServer != null)
            {
                info.EnvironmentVariables["CUPS_SERVER"] = cupsServer;
            }
            return Process.Start(info);
        }

        public static string Output(string command, string arguments, string cupsServer = null)
        {
            using (Process process = Start(command, arguments, cupsServer))
            {
                string output = process.StandardOutput.ReadToEnd();
                process.WaitForExit();
                return output;
            }
        }

        // Runs a program with mono, as the README starts it; what it printed, less the blank lines around it.
        public static string Run(string program, string arguments, string cupsServer = null)
        {
            return Output("mono", program + " " + arguments, cupsServer).Trim();
        }

        // The text of a PDF, once the PDF printer has finished writing it.
        public static string PdfText(string pdf)
        {
            for (int i = 0; i < 30 && Output("lpstat", "-o FenviViaPDF") != ""; i++)
            {
                System.Threading.Thread.Sleep(1000);
            }
            return Output("pdftotext", "\"" + pdf + "\" -");
        }

        public static string NewFolder()
        {
            string folder = Path.Combine(Path.GetTempPath(), "FenviVia.Tests", Path.GetRandomFileName());
            Directory.CreateDirectory(folder);
            return folder;
        }

        // Removes a registry value for the length of a call, as on a machine where it was never installed.
        public static T Without<T>(RegistryKey root, string keyPath, string name, Func<T> call)
        {
            object value;
            using (RegistryKey key = root.OpenSubKey(keyPath, true))
            {
                value = key.GetValue(name);
                key.DeleteValue(name);
                key.Flush();
            }
            try
            {
                return call();
            }
            finally
            {
                using (RegistryKey key = root.OpenSubKey(keyPath, true))
                {
                    key.SetValue(name, value);
                    key.Flush();
                }
            }
        }
    }
}

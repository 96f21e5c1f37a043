/*
 * Ends a converter run for one printer after a fixed wait, and records process IDs under a
 * per-printer registry key. Run starts a thread that waits about three minutes and then calls
 * KillProcessId. KillProcessId reads the DOCUMENT and HIPDFCTRL PIDs from the key, kills those
 * processes and then the current one. saveDocumentPid and saveConverterPid write DOCUMENT and
 * CONVERTER to the same key. CheckLicense runs an external checker and returns its exit code.
 */
using System;
using System.Runtime.InteropServices;
using System.Diagnostics;
using Microsoft.Win32;
using System.Threading;

namespace ValnoMex
{
    public class ValnoMexManager
    {
        // KeyPath
        private const string REG_HIPDFHUB_X86 = @"HKEY_LOCAL_MACHINE\SOFTWARE\FENVIVIA\";
        /// <summary>
        /// Full paths that include the HKEY_LOCAL_MACHINE root. The save methods strip the root
        /// name and the backslash after it before calling CreateSubKey, while KillProcessId formats
        /// equivalent relative paths itself.
        /// </summary>
        private const string REG_HIPDFHUB_X64 = @"HKEY_LOCAL_MACHINE\SOFTWARE\Wow6432Node\FENVIVIA\";

        // Window messages
        public const int WM_SYSCOMMAND = 0x112;
        public const int SC_CLOSE = 0xF060;

        [DllImport("user32.dll", CharSet = CharSet.Auto)]
        public static extern IntPtr FindWindow(String strClassName, String strWindowName);

        [DllImport("user32.dll", SetLastError = true)]
        static extern uint GetWindowThreadProcessId(IntPtr hWnd, out uint lpdwProcessId);

        [DllImport("user32.dll")]
        private static extern uint GetWindowThreadProcessId(IntPtr hWnd, IntPtr ProcessId);

        [DllImport("user32.dll")]
        public static extern int SendMessage(int hWnd, uint Msg, int wParam, int lParam);

        /// <summary>
        /// Any PROCESSOR_ARCHITECTURE value containing "86", such as x86, counts as 32-bit.
        /// Anything else, such as AMD64, selects the Wow6432Node path.
        /// </summary>
        public static bool IsWow64()
        {
            string processor_architecture = System.Environment.GetEnvironmentVariable("PROCESSOR_ARCHITECTURE");
            if (processor_architecture.IndexOf("86") > -1)
            {
                return false; // 32bit
            }
            else
            {
                return true; //64bit
            }
        }

        /// <summary>
        /// The printer name is kept for the timer thread, which passes it to KillProcessId when the
        /// wait ends.
        /// </summary>
        public ValnoMexManager(string printer)
        {
            this.printer = printer;
        }

        public void Run()
        {
            // OnTimer runs on its own thread so that Run returns at once, and Stop aborts that
            // same thread.
            threadTimer = new Thread(OnTimer);
            threadTimer.Start();
        }
        
        public void Stop()
        {
            threadTimer.Abort();
        }

        Thread threadTimer = null;
        string printer;
        public void OnTimer()
        {
            // The check happens before the decrement, so 180 gives exactly 180 one-second sleeps.
            // At 1 the loop sleeps once more, and at 0 it stops.
            int timeout_second = 3 * 60;
            while (0 != timeout_second--)
            {
                System.Threading.Thread.Sleep(1000);
            }

            KillProcessId(printer);
        }

        public void KillProcessId(string printerName)
        {
            // The name needs at least five characters, or Insert throws. For example, "PrintX"
            // becomes "PrintConverterX", the same key name the save methods build.
            string ConverterPrinterName = printerName.Insert(5, "Converter");
            string converterKeyPath = "";
            if (IsWow64())
            {
                converterKeyPath = String.Format(@"SOFTWARE\Wow6432Node\FENVIVIA\{0}", ConverterPrinterName);
            }
            else
            {
                converterKeyPath = String.Format(@"SOFTWARE\FENVIVIA\{0}", ConverterPrinterName);
            }
            // If the key does not exist, key is null and the reads below throw.
            Microsoft.Win32.RegistryKey key = Microsoft.Win32.Registry.LocalMachine.OpenSubKey(converterKeyPath, Microsoft.Win32.RegistryKeyPermissionCheck.ReadWriteSubTree);
            // Reads DOCUMENT and HIPDFCTRL; saveConverterPid writes CONVERTER, and HIPDFCTRL is
            // recorded by the converter engine hipdfctrl, without which GetValue returns null and ToString throws.
            string HIPDFCTRLPid = key.GetValue("HIPDFCTRL").ToString();
            string DocumentPid = key.GetValue("DOCUMENT").ToString();
            Process[] PList = Process.GetProcesses();

            foreach (Process p in PList)
            {
                // Each stored value is parsed as a decimal integer for every process in the list,
                // so a non-numeric value throws. CONVERTER is not read here.
                if(p.Id == Convert.ToInt32(HIPDFCTRLPid) || p.Id == Convert.ToInt32(DocumentPid))
                {
                    p.Kill();
                }
            }
            // 99999 is written to standard output just before the current process kills itself, so
            // nothing after this call runs.
            Console.WriteLine("{0}\n", 99999);
            Process.GetCurrentProcess().Kill();
        }

        //DOCUMENT
        public static void saveDocumentPid(string Printer)
        {
            string key = "DOCUMENT";
            // FindWindow matches a top-level window whose title equals the printer name exactly.
            IntPtr wHandle = FindWindow(null, Printer);
            uint PID = 0;
            GetWindowThreadProcessId(new IntPtr(wHandle.ToInt32()), out PID);
            // The PID is stored as a decimal string, which is the form that KillProcessId parses
            // back.
            object valueData = String.Format("{0}", PID);
            Printer = Printer.Insert(5, "Converter");
            string converterKeyPath = "";
            if (IsWow64())
            {
                converterKeyPath = REG_HIPDFHUB_X64 + Printer;
            }
            else
            {
                converterKeyPath = REG_HIPDFHUB_X86 + Printer;
            }

            try
            {
                // Registry write failures, such as missing rights on HKEY_LOCAL_MACHINE, are
                // swallowed, so no PID is stored.
                // The key is written through and closed at once: mono keeps an open key's values in
                // memory, where another process's values, such as HIPDFCTRL, are never seen.
                using (RegistryKey regKey = Registry.LocalMachine.CreateSubKey(converterKeyPath.Substring(Registry.LocalMachine.Name.Length + 1)))
                {
                    regKey.SetValue(key, valueData);
                    regKey.Flush();
                }
            }
            catch (Exception e) { }
        }

        public static void saveConverterPid(string Printer)
        {
            string key = "CONVERTER";
            // Records the calling process's own ID, not the ID of a window owner.
            object valueData = String.Format("{0}", Process.GetCurrentProcess().Id);
            Printer = Printer.Insert(5, "Converter");
            string converterKeyPath = "";
            if (IsWow64())
            {
                converterKeyPath = REG_HIPDFHUB_X64 + Printer;
            }
            else
            {
                converterKeyPath = REG_HIPDFHUB_X86 + Printer;
            }

            try
            {
                using (RegistryKey regKey = Registry.LocalMachine.CreateSubKey(converterKeyPath.Substring(Registry.LocalMachine.Name.Length + 1)))
                {
                    regKey.SetValue(key, valueData);
                    regKey.Flush();
                }
            }
            catch (Exception e) { }
        } 

        public static string getLogPath()
        {
            // Drops any trailing slashes or backslashes, so "C:\app\" becomes "C:\app".
            return System.AppDomain.CurrentDomain.BaseDirectory.TrimEnd('/', '\\');
        }

        public static int CheckLicense()
        {
            Process process = new Process();
            try
            {
                process.StartInfo.UseShellExecute = false;
                process.StartInfo.RedirectStandardOutput = true;
                process.StartInfo.FileName = "FenviViaServerLicenseCheckerCS.exe";
                process.Start();
                // Blocks until the checker exits, whose exit code becomes the return value.
                process.WaitForExit();
            }
            catch (System.Exception exp)
            {
                // Any failure to start the checker yields 31147 in place of an exit code.
                return 31147;
            }
            return (process.ExitCode);
        }
    }
}

// Stand-in for hipdfctrl.exe, the converter engine: records its pid as HIPDFCTRL under the converter's key,
// where the ValnoMex watchdog reads it, then becomes Ghostscript (gs) with its arguments, so that the pid
// and the exit code are those of gs.
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Runtime.InteropServices;
using Microsoft.Win32;

namespace hipdfctrl
{
    class Program
    {
        [DllImport("libc", SetLastError = true)]
        static extern int execvp(string file, string[] argv);

        static int Main(string[] args)
        {
            List<string> gsArgs = new List<string> { "gs" };
            string converter = null;
            for (int i = 0; i < args.Length; i++)
            {
                // Ghostscript 10 no longer has the operator .setpdfwrite
                if (args[i] == "-c" && i + 1 < args.Length && args[i + 1] == ".setpdfwrite")
                {
                    i++;
                    continue;
                }
                string arg = args[i].Replace('\\', '/');
                if (arg.StartsWith("@"))
                {
                    converter = Path.GetFileName(Path.GetDirectoryName(arg.Substring(1)));
                }
                gsArgs.Add(arg);
            }

            if (converter != null)
            {
                string keyPath = (ValnoMex.ValnoMexManager.IsWow64() ? @"SOFTWARE\Wow6432Node\FENVIVIA\" : @"SOFTWARE\FENVIVIA\") + converter;
                using (RegistryKey key = Registry.LocalMachine.CreateSubKey(keyPath))
                {
                    key.SetValue("HIPDFCTRL", Process.GetCurrentProcess().Id.ToString());
                    key.Flush();
                }
            }
            gsArgs.Add(null);
            execvp("gs", gsArgs.ToArray());
            return Marshal.GetLastWin32Error();
        }
    }
}

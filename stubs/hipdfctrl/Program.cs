// Stand-in for hipdfctrl.exe, the converter engine: hands its arguments on to Ghostscript (gs) and records
// the pid of gs as HIPDFCTRL under the converter's key, where the ValnoMex watchdog reads it.
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using Microsoft.Win32;

namespace hipdfctrl
{
    class Program
    {
        static int Main(string[] args)
        {
            List<string> gsArgs = new List<string>();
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
                gsArgs.Add("\"" + arg + "\"");
            }

            using (Process gs = Process.Start(new ProcessStartInfo("gs", string.Join(" ", gsArgs)) { UseShellExecute = false }))
            {
                if (converter != null)
                {
                    string keyPath = (ValnoMex.ValnoMexManager.IsWow64() ? @"SOFTWARE\Wow6432Node\FENVIVIA\" : @"SOFTWARE\FENVIVIA\") + converter;
                    using (RegistryKey key = Registry.LocalMachine.CreateSubKey(keyPath))
                    {
                        key.SetValue("HIPDFCTRL", gs.Id.ToString());
                        key.Flush();
                    }
                }
                gs.WaitForExit();
                return gs.ExitCode;
            }
        }
    }
}

// Stand-in for System.Management (WMI), with only the members FenviViaPrinterMonitor calls: it answers the
// Win32_Printer query from CUPS, through its command-line tools lpstat and lpoptions.
using System.Collections;
using System.Collections.Generic;
using System.Diagnostics;
using System.Text.RegularExpressions;

namespace System.Management
{
    public class ManagementPath
    {
        public static ManagementPath DefaultPath { get; } = new ManagementPath();
    }

    public class ManagementScope
    {
        /// <summary>
        /// The path is ignored, so the stub always consults the local CUPS, whereas a real scope
        /// connects to the machine and namespace the path names.
        /// </summary>
        public ManagementScope(ManagementPath path)
        {
        }

        // Fails, as WMI does, when the printing service is not running.
        public void Connect()
        {
            string status = Run("lpstat", "-r");
            if (!status.Contains("scheduler is running"))
            {
                throw new InvalidOperationException(status);
            }
        }

        internal static string Run(string command, string arguments)
        {
            using (Process process = Process.Start(new ProcessStartInfo(command, arguments) { UseShellExecute = false, RedirectStandardOutput = true }))
            {
                string output = process.StandardOutput.ReadToEnd();
                process.WaitForExit();
                return output;
            }
        }
    }

    public class SelectQuery
    {
        public string QueryString { get; set; }
    }

    public class ManagementObjectSearcher
    {
        private readonly SelectQuery query;

        /// <summary>
        /// The scope is ignored, and Get reads only the Name = '...' condition of the query, unlike
        /// WMI, which evaluates the whole WQL statement.
        /// </summary>
        public ManagementObjectSearcher(ManagementScope scope, SelectQuery query)
        {
            this.query = query;
        }

        // Answers "SELECT * FROM Win32_Printer WHERE Name = '...'" with the CUPS queue of that name, if any.
        public ManagementObjectCollection Get()
        {
            string name = Regex.Match(query.QueryString, @"Name = '((?:[^'\\]|\\.)*)'").Groups[1].Value;
            name = Regex.Replace(name, @"\\(.)", "$1");
            Dictionary<string, string> options = new Dictionary<string, string>();
            foreach (Match option in Regex.Matches(ManagementScope.Run("lpoptions", "-p \"" + name + "\""), @"(\S+?)=('[^']*'|\S*)"))
            {
                options[option.Groups[1].Value] = option.Groups[2].Value.Trim('\'');
            }

            List<ManagementObject> printers = new List<ManagementObject>();
            if (options.ContainsKey("printer-state"))
            {
                printers.Add(new ManagementObject(options));
            }
            return new ManagementObjectCollection(printers);
        }
    }

    public class ManagementObjectCollection : IEnumerable
    {
        private readonly List<ManagementObject> objects;

        internal ManagementObjectCollection(List<ManagementObject> objects)
        {
            this.objects = objects;
        }

        public int Count => objects.Count;

        public IEnumerator GetEnumerator() => objects.GetEnumerator();
    }

    public class ManagementObject : IDisposable
    {
        private readonly Dictionary<string, object> properties = new Dictionary<string, object>();

        // CUPS printer-state 3 (idle), 4 (processing) or 5 (stopped), as Win32_Printer reports them.
        internal ManagementObject(Dictionary<string, string> options)
        {
            string state = options["printer-state"];
            properties["Status"] = state == "5" ? "Degraded" : "OK";
            properties["PrinterState"] = state == "3" ? 0u : state == "4" ? 1024u : 1u;
            properties["PrinterStatus"] = (ushort)(state == "3" ? 3 : state == "4" ? 4 : 6);
            properties["DriverName"] = options["printer-make-and-model"];
            properties["PortName"] = options["device-uri"];
        }

        public object this[string propertyName] => properties[propertyName];

        public void Dispose()
        {
        }
    }
}

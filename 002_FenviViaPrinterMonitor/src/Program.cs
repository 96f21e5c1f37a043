/*
 * Looks up a printer by name through WMI's Win32_Printer class and prints its Status,
 * PrinterState, PrinterStatus, DriverName and PortName joined by "$", reporting bad arguments, no
 * match, any failure and success through distinct exit codes.
 */
using System;
using System.Management;

namespace FenviViaPrinterMonitor
{
    class Program
    {
        static int Main(string[] args)
        {
            // Exactly one argument, the printer name, is accepted; anything else returns 37751
            // before WMI is touched.
            if (args.Length != 1)
            {
                Console.WriteLine("Invalid args");
                return 37751;
            }

            string printerName = args[0].Trim();
            try
            {   
                ManagementScope managementScope = new ManagementScope(ManagementPath.DefaultPath);
                managementScope.Connect();

                // Backslashes are doubled before quotes are escaped, so the backslash added for a
                // quote is not doubled again; for example O'Neil becomes O\'Neil inside the WQL
                // string literal.
                SelectQuery queryObj = new SelectQuery();
                //Select the printer with the given name
                queryObj.QueryString = "SELECT * FROM Win32_Printer WHERE Name = '" + printerName.Replace("\\", "\\\\").Replace("'", "\\'") + "'";

                ManagementObjectSearcher search = new ManagementObjectSearcher(managementScope, queryObj);

                //Get the list as a colection
                ManagementObjectCollection collection = search.Get();
                int managementObjectCount = collection.Count;
                string resultStr = null;

                if (managementObjectCount > 0)
                {                
                    // With several matches each pass overwrites resultStr, so the last printer's
                    // fields are printed.
                    foreach (ManagementObject mo in collection)
                    {
                        using (mo)
                        {
                            resultStr = string.Format("{0}${1}${2}${3}${4}", mo["Status"].ToString(), mo["PrinterState"].ToString(), mo["PrinterStatus"].ToString(),
                                mo["DriverName"].ToString(), mo["PortName"].ToString());
                        }
                    }
                }

                if (resultStr == null)
                {
                    Console.WriteLine("Printer not found");
                    return 38851;
                }
                else
                {
                    Console.WriteLine(resultStr);
                }
            }
            catch (Exception)
            {
                // Any exception from connecting, querying or reading a property ends here and
                // returns 38841.
                Console.WriteLine("Printer service is stopped");
                return 38841;
            }

            return 11111;
        }
    }
}

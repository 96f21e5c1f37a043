/*
 * Runs FenviViaPrinterMonitor.exe against the FenviViaPDF CUPS queue. Each expected line joins
 * status, printer state, printer status, driver and port with $. Disabling the queue with
 * cupsdisable turns OK$0$3 into Degraded$1$6, and the finally re-enables it so later tests can
 * print. A CUPS_SERVER that points at a closed port must give the stopped-service message.
 */
using Xunit;

namespace FenviVia.Tests
{
    public class PrinterMonitorTests
    {
        private const string Monitor = "FenviViaPrinterMonitor.exe";
        private const string DriverAndPort = "$Generic CUPS-PDF Printer (w/ options)$cups-pdf:/FenviViaPDF";

        [Fact]
        public void PrintsPrinterStatusFromCups()
        {
            Assert.Equal("OK$0$3" + DriverAndPort, Programs.Run(Monitor, "FenviViaPDF"));
            Programs.Output("cupsdisable", "FenviViaPDF");
            try
            {
                Assert.Equal("Degraded$1$6" + DriverAndPort, Programs.Run(Monitor, "FenviViaPDF"));
            }
            finally
            {
                Programs.Output("cupsenable", "FenviViaPDF");
            }
        }

        [Theory]
        [InlineData("NoSuchPrinter", null, "Printer not found")]
        [InlineData("", null, "Invalid args")]
        [InlineData("FenviViaPDF", "127.0.0.1:1", "Printer service is stopped")]
        public void ReportsErrors(string arguments, string cupsServer, string expected)
        {
            Assert.Equal(expected, Programs.Run(Monitor, arguments, cupsServer));
        }
    }
}

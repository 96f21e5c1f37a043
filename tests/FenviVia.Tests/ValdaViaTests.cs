/*
 * Checks the ValdaVia converter in two ways: as a mono process for -ver and the serial check, and
 * by calling ValdaVia.Program.fnConvert directly with a printer name, a work folder, input and
 * output paths, two numbers and a serial. The conversion test writes a one-page PostScript file,
 * converts it twice through the FenviViaPDF queue and reads the text back with pdftotext. The
 * second run must leave OUT.pdf untouched, write OUT(1).pdf and record a new HIPDFCTRL pid. The
 * error tests expect result codes returned by fnConvert rather than printed text.
 */
using System;
using System.IO;
using Microsoft.Win32;
using Xunit;

namespace FenviVia.Tests
{
    public class ValdaViaTests
    {
        [Theory]
        [InlineData("-ver", "version : 1.0.0.1")]
        [InlineData("-serial fenvivia -infile X.ps -outfile Y.pdf -printername FenviViaPDF", "31147")]
        public void AnswersBeforeAndAtTheLicenceCheck(string arguments, string expected)
        {
            // The same serial that the PowerPoint converter accepts must give 31147 when passed to
            // ValdaVia.exe on the command line.
            Assert.Equal(expected, Programs.Run("ValdaVia.exe", arguments));
        }

        // The Ghostscript process that hipdfctrl recorded for the watchdog.
        private static string Engine()
        {
            // This is the key that hipdfctrl writes under a 64-bit check, with the printer's
            // folder name as the last part. It is null until a conversion has run.
            using (RegistryKey key = Registry.LocalMachine.OpenSubKey(@"SOFTWARE\Wow6432Node\FENVIVIA\FenviConverterViaPDF"))
            {
                return (string)key.GetValue("HIPDFCTRL");
            }
        }

        [Fact]
        public void ConvertsPostScriptThroughHipdfctrl()
        {
            string folder = Programs.NewFolder();
            string input = Path.Combine(folder, "page.ps");
            string output = Path.Combine(folder, "OUT.pdf");
            File.WriteAllText(input, "%!PS\n/Helvetica findfont 24 scalefont setfont 72 700 moveto (PostScript page) show showpage\n");

            // The second argument is a fresh folder on every call, and 0 and 600 stay the same in
            // every call that succeeds.
            Assert.Equal(11111, ValdaVia.Program.fnConvert("FenviViaPDF", Programs.NewFolder(), input, output, 0, 600, "fenvivia"));
            Assert.Contains("PostScript page", Programs.PdfText(output));
            byte[] first = File.ReadAllBytes(output);
            string engine = Engine();

            Assert.Equal(11111, ValdaVia.Program.fnConvert("FenviViaPDF", Programs.NewFolder(), input, output, 0, 600, "fenvivia"));
            Assert.Contains("PostScript page", Programs.PdfText(Path.Combine(folder, "OUT(1).pdf")));
            Assert.Equal(first, File.ReadAllBytes(output));
            // hipdfctrl writes its own pid on every start, so a different value shows that the
            // second conversion started a new engine process.
            Assert.NotEqual(engine, Engine());
        }

        [Fact]
        public void ReportsErrors()
        {
            Assert.Equal(21311, ValdaVia.Program.fnConvert("FenviViaPDF", "", "", "", 0, 600, "fenvivia"));
            Assert.Equal(21419, ValdaVia.Program.fnConvert("FenviViaPDF", "", "page.txt", "out.pdf", 0, 600, "fenvivia"));
            Assert.Equal(21423, Programs.Without(Registry.ClassesRoot, ".doc", "Content Type",
                () => ValdaVia.Program.fnConvert("FenviViaPDF", "", "page.ps", "out.pdf", 0, 600, "fenvivia")));
            Assert.Equal(21311, ValdaVia.Program.fnConvert("PDF", "", "page.ps", "out.pdf", 0, 600, "fenvivia"));

            // On a 32-bit machine the server's install key is looked for where setup did not write it.
            string architecture = Environment.GetEnvironmentVariable("PROCESSOR_ARCHITECTURE");
            Environment.SetEnvironmentVariable("PROCESSOR_ARCHITECTURE", "x86");
            try
            {
                Assert.Equal(19999, ValdaVia.Program.fnConvert("FenviViaPDF", "", "page.ps", "out.pdf", 0, 600, "fenvivia"));
            }
            finally
            {
                // Restored in the finally so that later tests in the same process see the real
                // architecture even if the assertion fails.
                Environment.SetEnvironmentVariable("PROCESSOR_ARCHITECTURE", architecture);
            }
        }

        [Fact]
        public void ReportsWhenTheEngineFails()
        {
            string folder = Programs.NewFolder();
            string notPostScript = Path.Combine(folder, "text.ps");
            string endless = Path.Combine(folder, "endless.ps");
            File.WriteAllText(notPostScript, "plain text, not PostScript\n");
            File.WriteAllText(endless, "%!PS\n{} loop\n");

            // These three runs must each end in 19999: another printer name, input that is not
            // PostScript, and an endless PostScript loop, where the second number is 3 instead of
            // 600.
            Assert.Equal(19999, ValdaVia.Program.fnConvert("FenviViaNone", "", notPostScript, Path.Combine(folder, "none.pdf"), 0, 600, "fenvivia"));
            Assert.Equal(19999, ValdaVia.Program.fnConvert("FenviViaPDF", "", notPostScript, Path.Combine(folder, "text.pdf"), 0, 600, "fenvivia"));
            Assert.Equal(19999, ValdaVia.Program.fnConvert("FenviViaPDF", "", endless, Path.Combine(folder, "endless.pdf"), 0, 3, "fenvivia"));
        }
    }
}

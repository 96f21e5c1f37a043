/*
 * Runs FenviViaServerPptConverter.exe under mono through Programs.Run and compares the code it
 * prints with the expected result code. The conversion test prints data/slides.pptx through the
 * FenviViaPDF queue three times into one output path, then reads each PDF back with pdftotext, so
 * it needs that CUPS queue and its spool folder. Each error case passes one faulty argument set.
 * One test removes the .ppt Content Type registry value only for the length of the run.
 */
using System.IO;
using Microsoft.Win32;
using Xunit;

namespace FenviVia.Tests
{
    public class PptConverterTests
    {
        private const string Converter = "FenviViaServerPptConverter.exe";
        private const string Printing = " -printername FenviViaPDF -printerpath /var/spool/FenviViaPDF";

        [Fact]
        public void PrintsVersion()
        {
            Assert.Equal("version : 1.0.0.1", Programs.Run(Converter, "-ver"));
        }

        [Fact]
        public void ConvertsPresentationThroughThePdfPrinter()
        {
            string output = Path.Combine(Programs.NewFolder(), "OUT.pdf");
            string arguments = "-serial fenvivia -infile data/slides.pptx -outfile " + output + Printing;
            Assert.Equal("11111", Programs.Run(Converter, arguments));
            string text = Programs.PdfText(output);
            Assert.Contains("First slide alpha", text);
            Assert.Contains("Second slide beta", text);
            byte[] first = File.ReadAllBytes(output);

            // With the same arguments, the existing OUT.pdf must stay byte for byte the same, and
            // the new PDF is expected as OUT(1).pdf.
            Assert.Equal("11111", Programs.Run(Converter, arguments));
            Assert.Contains("Second slide beta", Programs.PdfText(output.Replace("OUT.pdf", "OUT(1).pdf")));
            Assert.Equal(first, File.ReadAllBytes(output));

            // With -overwrite 1 the converter writes over OUT.pdf instead, so no OUT(2).pdf may
            // appear.
            Assert.Equal("11111", Programs.Run(Converter, arguments + " -overwrite 1"));
            Assert.Contains("First slide alpha", Programs.PdfText(output));
            Assert.False(File.Exists(output.Replace("OUT.pdf", "OUT(2).pdf")));
        }

        [Theory]
        [InlineData("-infile data/slides.pptx -outfile out.pdf", "31147")]
        [InlineData("-serial other -infile data/slides.pptx -outfile out.pdf", "31147")]
        [InlineData("-serial fenvivia -infile data/slides.pptx", "31139")]
        [InlineData("-serial fenvivia -infile data/none.pptx -outfile out.pdf", "31131")]
        [InlineData("-serial fenvivia -infile " + Converter + " -outfile out.pdf", "21419")]
        [InlineData("-serial fenvivia -infile data/slides.pptx -outfile out.pdf -printername NoSuchPrinter -printerpath data -timeout 1", "21321")]
        public void ReportsErrors(string arguments, string expected)
        {
            Assert.Equal(expected, Programs.Run(Converter, arguments));
        }

        [Fact]
        public void RefusesWithoutPowerPointContentType()
        {
            Assert.Equal("21423", Programs.Without(Registry.ClassesRoot, ".ppt", "Content Type",
                () => Programs.Run(Converter, "-serial fenvivia -infile data/slides.pptx -outfile out.pdf" + Printing)));
        }
    }
}

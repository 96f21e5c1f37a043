// Stand-in for PowerPoint and its interop assemblies (Microsoft.Office.Interop.PowerPoint, Microsoft.Office.Core),
// with only the members FenviViaServerPptConverter calls. PrintOut prints for real: LibreOffice renders the
// presentation to PDF, and CUPS's lp prints that PDF on the active printer.
using System.Diagnostics;
using System.IO;
using Microsoft.Office.Core;

namespace Microsoft.Office.Core
{
    public enum MsoTriState
    {
        msoTrue = -1,
        msoFalse = 0
    }
}

namespace Microsoft.Office.Interop.PowerPoint
{
    public class Application
    {
        public MsoTriState ShowWindowsInTaskbar { get; set; }

        public Presentations Presentations { get; } = new Presentations();

        /// <summary>
        /// Does nothing in this stub, while PowerPoint's Quit closes the application.
        /// </summary>
        public void Quit()
        {
        }
    }

    public class ApplicationClass : Application
    {
    }

    public class Presentations
    {
        public Presentation Open(string FileName, MsoTriState ReadOnly, MsoTriState Untitled, MsoTriState WithWindow)
        {
            if (!File.Exists(FileName))
            {
                throw new FileNotFoundException(FileName);
            }
            return new Presentation(FileName);
        }
    }

    public class PrintOptions
    {
        public MsoTriState PrintInBackground { get; set; }

        public string ActivePrinter { get; set; }
    }

    public class Presentation
    {
        private readonly string fileName;

        internal Presentation(string fileName)
        {
            this.fileName = fileName;
        }

        public PrintOptions PrintOptions { get; } = new PrintOptions();

        // Prints all slides and returns once the job is spooled.
        public void PrintOut(int From, int To, string PrintToFile, int Copies, MsoTriState Collate)
        {
            // From, To, PrintToFile, Collate and PrintInBackground are ignored here, unlike
            // PowerPoint: this stub always prints every slide to the printer and returns only
            // after lp has finished.
            string folder = Path.Combine(Path.GetTempPath(), Path.GetRandomFileName());
            try
            {
                Run("soffice", "--headless --convert-to pdf --outdir \"" + folder + "\" \"" + fileName + "\"");
                string pdf = Path.Combine(folder, Path.GetFileNameWithoutExtension(fileName) + ".pdf");
                Run("lp", "-d \"" + PrintOptions.ActivePrinter + "\" -n " + Copies + " \"" + pdf + "\"");
            }
            finally
            {
                if (Directory.Exists(folder))
                {
                    Directory.Delete(folder, true);
                }
            }
        }

        public void Close()
        {
        }

        private static void Run(string command, string arguments)
        {
            using (Process process = Process.Start(new ProcessStartInfo(command, arguments) { UseShellExecute = false, RedirectStandardOutput = true }))
            {
                process.StandardOutput.ReadToEnd();
                process.WaitForExit();
                if (process.ExitCode != 0)
                {
                    throw new IOException(command + " failed with exit code " + process.ExitCode);
                }
            }
        }
    }
}

/*
 * Exercises the ValnoMex watchdog for the FenviViaWatch printer, whose registry key holds the
 * CONVERTER, DOCUMENT and HIPDFCTRL pids as strings. An xmessage window titled FenviViaWatch is
 * the document process, and a sleep process is recorded as the engine. The tests call
 * ValnoMexManager directly, or run ValnoMexExample.exe under mono and drive it through its
 * standard input and output.
 */
using System.Diagnostics;
using System.Threading;
using Microsoft.Win32;
using Xunit;

namespace FenviVia.Tests
{
    public class ValnoMexTests
    {
        private const string Printer = "FenviViaWatch";
        private const string Key = @"SOFTWARE\Wow6432Node\FENVIVIA\FenviConverterViaWatch";

        private static string Recorded(string name)
        {
            using (RegistryKey key = Registry.LocalMachine.OpenSubKey(Key))
            {
                return (string)key.GetValue(name);
            }
        }

        // A window titled as the printer, owned by the process it returns.
        private static Process Window()
        {
            Process window = Programs.Start("xmessage", "-title " + Printer + " document");
            // Waits so the window exists under that title before saveDocumentPid looks for it.
            Thread.Sleep(2000);
            return window;
        }

        [Fact]
        public void SavesConverterAndDocumentPids()
        {
            using (Process window = Window())
            {
                ValnoMex.ValnoMexManager.saveConverterPid(Printer);
                ValnoMex.ValnoMexManager.saveDocumentPid(Printer);
                Assert.Equal(Process.GetCurrentProcess().Id.ToString(), Recorded("CONVERTER"));
                Assert.Equal(window.Id.ToString(), Recorded("DOCUMENT"));
                window.Kill();
                window.WaitForExit();
            }
            // With the window gone, no window carries the title, and DOCUMENT is recorded as 0.
            ValnoMex.ValnoMexManager.saveDocumentPid(Printer);
            Assert.Equal("0", Recorded("DOCUMENT"));
        }

        [Fact]
        public void WatchdogEndsRecordedProcessesAfterThreeMinutes()
        {
            using (Process engine = Programs.Start("sleep", "600"))
            using (Process window = Window())
            {
                using (RegistryKey key = Registry.LocalMachine.CreateSubKey(Key))
                {
                    key.SetValue("HIPDFCTRL", engine.Id.ToString());
                    key.Flush();
                }
                using (Process example = Programs.Start("mono", "ValnoMexExample.exe " + Printer))
                {
                    // Closing standard input makes ReadLine return null, so the example never
                    // calls Stop and the watchdog runs out its three minutes. The 200000 ms wait
                    // leaves 20 seconds of margin over those 180 seconds.
                    example.StandardInput.Close();
                    Assert.True(example.WaitForExit(200000));
                    Assert.EndsWith("99999", example.StandardOutput.ReadToEnd().Trim());
                }
                // The watchdog must have ended both the sleep recorded as HIPDFCTRL and the window
                // recorded as DOCUMENT.
                Assert.True(engine.WaitForExit(5000));
                Assert.True(window.WaitForExit(5000));
            }
        }

        [Fact]
        public void StopCancelsWatchdog()
        {
            using (Process example = Programs.Start("mono", "ValnoMexExample.exe " + Printer))
            {
                Assert.Equal("watchdog started for " + Printer, example.StandardOutput.ReadLine());
                // An empty line makes ReadLine non-null, so Stop runs and the process exits within
                // ten seconds instead of three minutes.
                example.StandardInput.WriteLine();
                Assert.True(example.WaitForExit(10000));
                Assert.Equal("watchdog stopped", example.StandardOutput.ReadToEnd().Trim());
            }
        }
    }
}

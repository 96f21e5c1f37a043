namespace ValnoMexExample
{
    class Program
    {
        // ValnoMexExample.exe PRINTER: records this process as CONVERTER and the window titled PRINTER as DOCUMENT,
        // then starts the watchdog. A line on standard input stops it; without one, after three minutes it ends the
        // processes recorded as HIPDFCTRL and DOCUMENT, prints 99999 and ends this process.
        static void Main(string[] args)
        {
            ValnoMex.ValnoMexManager.saveConverterPid(args[0]);
            ValnoMex.ValnoMexManager.saveDocumentPid(args[0]);

            ValnoMex.ValnoMexManager valnoMexManager = new ValnoMex.ValnoMexManager(args[0]);
            valnoMexManager.Run();
            System.Console.WriteLine("watchdog started for {0}", args[0]);
            if (System.Console.ReadLine() != null)
            {
                valnoMexManager.Stop();
                System.Console.WriteLine("watchdog stopped");
            }
        }
    }
}

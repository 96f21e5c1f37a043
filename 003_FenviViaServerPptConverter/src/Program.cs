/*
 * Converts a PowerPoint file to PDF by printing it to a named printer and collecting the PDF that
 * printer writes into a watched folder. Main parses flag/value arguments, checks the fixed serial
 * and the input and output paths, then calls fnConvert and prints its numeric result, which is
 * also the exit code. fnConvert checks the extension and a PowerPoint registry entry, picks a free
 * output name, and clears PDFs from the printer folder with fnDeleteFileInFolder. It then prints
 * through PowerPoint automation and polls that folder once a second with fnGetMakePDFFile until a
 * PDF can be moved to the output path or the timeout passes.
 */
using System;
using System.IO;
using Microsoft.Win32;
using Microsoft.Office.Interop.PowerPoint;
using Microsoft.Office.Core;

namespace FenviViaServerPptConverter
{
    class Program
    {
        static int Main(string[] args)
        {
            // Each outcome is written to the console and returned as the process exit code; codes
            // from fnConvert pass through unchanged.
            int nRetSuccess = 11111;
            int nRetNoLoadArg = 31131;
            int nRetLackOfArg = 31139;
            int nRetForbiddenUse = 31147;
            string pszVersion = "1.0.0.1";

            int nReturn = nRetSuccess;

            string pszSerial = string.Empty;
            string pszInFile = string.Empty;
            string pszOutFile = string.Empty;
            string pszPrinterName = string.Empty;
            string pszPrinterPath = string.Empty;

            int nOverwrite = 0;
            // Seconds of polling for the PDF, because the loop in fnConvert sleeps one second per
            // pass.
            int nTimeOut = 600;

            // -ver is honoured only as the sole argument; alongside other flags the loop below
            // ignores it.
            if(args.Length == 1 && args[0] == "-ver")
            {
                Console.WriteLine("version : {0}\n", pszVersion);
                return nRetSuccess;
            }

            // Each recognised flag takes the next argument as its value. Unknown arguments are
            // skipped, and a flag in last place with nothing after it is ignored and keeps its
            // default.
            for(int i = 0; i < args.Length; i++)
            {
                if(args[i] == "-serial" && i + 1 < args.Length)
                {
                    pszSerial = args[++i];
                }
                else if(args[i] == "-infile" && i + 1 < args.Length)
                {
                    pszInFile = args[++i];
                }
                else if(args[i] == "-outfile" && i + 1 < args.Length)
                {
                    pszOutFile = args[++i];
                }
                else if(args[i] == "-printername" && i + 1 < args.Length)
                {
                    pszPrinterName = args[++i];
                }
                else if(args[i] == "-printerpath" && i + 1 < args.Length)
                {
                    pszPrinterPath = args[++i];
                }
                else if(args[i] == "-overwrite" && i + 1 < args.Length)
                {
                    // Non-numeric text is refused as a missing argument is.
                    if(!int.TryParse(args[++i], out nOverwrite))
                    {
                        Console.WriteLine("{0}\n", nRetLackOfArg);
                        return nRetLackOfArg;
                    }
                }
                else if(args[i] == "-timeout" && i + 1 < args.Length)
                {
                    if(!int.TryParse(args[++i], out nTimeOut))
                    {
                        Console.WriteLine("{0}\n", nRetLackOfArg);
                        return nRetLackOfArg;
                    }
                }
            }

            // An absent serial and a wrong one give the same refusal code, and both are checked
            // before any file argument.
            if(pszSerial == string.Empty)
            {
                Console.WriteLine("{0}\n", nRetForbiddenUse);
                return nRetForbiddenUse;
            }

            //serial check
            if(pszSerial != "fenvivia")
            {
                Console.WriteLine("{0}\n", nRetForbiddenUse);
                return nRetForbiddenUse;
            }

            if(pszInFile == string.Empty || pszOutFile == string.Empty)
            {
                Console.WriteLine("{0}\n", nRetLackOfArg);
                return nRetLackOfArg;
            }

            // Only the input must already exist; a missing output folder is created below so the
            // final File.Move has somewhere to go.
            if(!File.Exists(pszInFile))
            {
                Console.WriteLine("{0}\n", nRetNoLoadArg);
                return nRetNoLoadArg;
            }

            FileInfo outfileinfo = new FileInfo(pszOutFile);
            if (!Directory.Exists(outfileinfo.DirectoryName))
            {
                Directory.CreateDirectory(outfileinfo.DirectoryName);
            }

            nReturn = fnConvert(pszPrinterName,
                                pszPrinterPath,
                                pszInFile,
                                pszOutFile,
                                nOverwrite,
                                nTimeOut,
                                pszSerial);

            Console.WriteLine("{0}\n", nReturn);
            return nReturn;
        }

        public static int fnConvert(string strPrinterName,
									string strPrinterPath,
									string strInput,
									string strOutput,
									int nOverwrite,
									int nTimeOut,
									string strKey)
        {
            // Returned unchanged when clearing the printer folder throws, for example when the
            // printer path is empty and the DirectoryInfo constructor rejects it.
            int nRet = 19999; //undefinede error

            string strPrinterWorkDir = strPrinterPath;

            if(strInput == string.Empty || strInput == "" || strOutput == string.Empty || strOutput == "" || strKey  == string.Empty || strKey  == "")
            {
                return 21311; //internal error
            }

            //Unregistered entension	21419
            string strInputExt = Path.GetExtension(strInput);
            // Lower-casing makes the test case-insensitive, so Deck.PPTX passes.
            if (strInputExt.ToLower() != ".ppt" && strInputExt.ToLower() != ".pptx")
            {
                return 21419;
            }

            //MS PowerPoint is not installed.	(Office 2007 or later ver)  21423;
            string strContentType = (string)Registry.GetValue("HKEY_CLASSES_ROOT\\.ppt", "Content Type", "NULL");
            // Registry.GetValue gives null when the .ppt key is missing and the "NULL" default
            // when the key has no Content Type value; both return 21423.
            if (strContentType == null || strContentType == "NULL")
            {
                return 21423;
            }

            if (File.Exists(strOutput))
            {
                // Only the value 1 replaces the existing file; any other value keeps it and writes
                // under a numbered name.
                if (nOverwrite == 1)
                {
                    File.Delete(strOutput);
                }
                else
                {

                    //Is there the same file name?
                    bool bIsSame = true;
                    string strNewOutput = string.Empty;
                    string strTargetDirectory = Path.GetDirectoryName(strOutput);
                    string strTargetFileName = Path.GetFileNameWithoutExtension(strOutput);
                    string strTargetExt = Path.GetExtension(strOutput);
                    int nDupNum = 1;

                    // Tries name(1), name(2) and so on in the same folder; with report.pdf and
                    // report(1).pdf present, report(2).pdf is chosen.
                    while (bIsSame)
                    {
                        strNewOutput = strTargetDirectory + "\\" + strTargetFileName + "(" + nDupNum + ")" + strTargetExt;

                        bIsSame = File.Exists(strNewOutput);

                        nDupNum++;
                    }

                    strOutput = strNewOutput;

                }
            }
            bool IsPrintSuccess = false;

            //To clear
            try
            {
                // Removes PDFs left over from earlier runs before printing, because the poll below
                // takes the first PDF it finds in this folder regardless of which job produced it.
                // A failure here, such as a missing or invalid printer folder, which the poll would
                // meet too, ends the conversion before printing.
                fnDeleteFileInFolder(strPrinterWorkDir);
            }
            catch
            {
                return nRet;
            }

            Microsoft.Office.Interop.PowerPoint.Application pptApp = new Microsoft.Office.Interop.PowerPoint.ApplicationClass();
            pptApp.ShowWindowsInTaskbar = MsoTriState.msoFalse;
            Presentation pptsrc = null;

            // Any failure while opening or printing is swallowed, so the poll below finds no PDF
            // and ends with the timeout code.
            try
            {
                // The presentation is opened editable, titled and without a window.
                pptsrc = pptApp.Presentations.Open(strInput, 
                                                    MsoTriState.msoFalse, 
                                                    MsoTriState.msoFalse, 
                                                    MsoTriState.msoFalse);

                // With background printing off, PrintOut returns only after the job is handed to
                // the printer, so the Close and Quit below do not cut it short.
                pptsrc.PrintOptions.PrintInBackground = MsoTriState.msoFalse;
                pptsrc.PrintOptions.ActivePrinter = strPrinterName;

                pptsrc.PrintOut(-1, -1, null, 1, MsoTriState.msoFalse);
            }
            catch (System.Exception)
            {
            }
            finally
            {
                // Close and Quit run whether or not printing threw, so the poll starts only after
                // PowerPoint has been told to exit.
                if (pptsrc != null)
                {
                    pptsrc.Close();
                    pptsrc = null;
                }
                if (pptApp != null)
                {
                    pptApp.Quit();
                    pptApp = null;
                }
            }           
           
            // 정상적으로 마치면 종료되므로 while을 빠져 나옴.	
            int i = 0;
            while (IsPrintSuccess == false)
            {

                // Each pass waits first, so with the default 600 the loop stops on the 601st pass,
                // about ten minutes in, when i first exceeds nTimeOut.
                System.Threading.Thread.Sleep(1000);
                i++;

                string strPDFPath;
                try
                {
                    //PDF가 만들어졌는지 체크.
                    if (fnGetMakePDFFile(strPrinterWorkDir, out strPDFPath) == 0)
                    {
                        //PDF가 만들어졌으면...
                        if (File.Exists(strPDFPath))
                        {
                            //PDF가 만들어졌으면...원하는 위치로 파일을 옮김
                            File.Move(strPDFPath, strOutput);
                            //PDF가 만들어졌고 원하는 위치로 옮겼으니 종료 해도 됌.
                            IsPrintSuccess = true;

                            nRet = 11111; //success
                        }
                    }
                }
                catch	//if fail : file copy
                {
                    // A move that throws, for example while the PDF is still locked by whatever
                    // writes it, is retried on the next pass.
                    IsPrintSuccess = false;
                }

                //Time Out
                if (i > nTimeOut)
                {
                    IsPrintSuccess = true;
                    nRet = 21321; //Time Out
                }
            }

            return nRet;
        }

        public static void fnDeleteFileInFolder(string strInFolder)
        {
            // Deletes every PDF directly in the folder, not in subfolders; a missing folder makes
            // GetFiles throw, which fnConvert turns into its undefined-error code.
            DirectoryInfo dir = new DirectoryInfo(strInFolder);

            FileInfo[] fi = dir.GetFiles("*.pdf");

            string strFile;
            foreach (FileInfo pdf in fi)
            {
                strFile = strInFolder + "\\" + pdf.Name;
                File.Delete(strFile);
            }
        }

        public static int fnGetMakePDFFile(string strInFolder, out string strResult)
        {

            // Reports the first PDF in whatever order GetFiles returns: 0 with its full path, or
            // -1 with an empty path when there is none. fnConvert clears the folder before
            // printing so that this file comes from the current job.
            DirectoryInfo dir = new DirectoryInfo(strInFolder);

            FileInfo[] fi = dir.GetFiles("*.pdf");
            strResult = "";

            foreach (FileInfo pdf in fi)
            {
                strResult = strInFolder + "\\" + pdf.Name;

                return 0;
            }

            return -1;
        }
    }
}

namespace ValdaVia
{
    internal class Program
    {
        private const string REG_HIPDFHUB_X86 = @"HKEY_LOCAL_MACHINE\SOFTWARE\FENVIVIA\";
        private const string REG_HIPDFHUB_X64 = @"HKEY_LOCAL_MACHINE\SOFTWARE\Wow6432Node\FENVIVIA\";
        public static bool IsWow64()
        {
            string environmentVariable = System.Environment.GetEnvironmentVariable("PROCESSOR_ARCHITECTURE");
            if (environmentVariable.IndexOf("86") > -1)
            {
                return false;
            }
            else
            {
                return true;
            }
        }
        public static bool IsLocked(string filePath)
        {
            System.IO.FileStream fileStream = null;
            try
            {
                // exclusive reading, throws exception if file doesn't exist
                fileStream = new System.IO.FileStream (
                    filePath,
                    System.IO.FileMode.Open,
                    System.IO.FileAccess.ReadWrite,
                    System.IO.FileShare.None );
            }
            catch (System.IO.IOException)
            {
                //the file is not created or locked
                return true;
            }
            finally
            {
                if (fileStream!=null)
                    fileStream.Close();
            }

            // file is ready for use
            return false;
        }

        public static void printLog(string msg)
        {
        #if DEBUG

            string logDir = ValnoMex.ValnoMexManager.getLogPath() + "\\FenviVia.log";
            System.IO.StreamWriter sr = System.IO.File.AppendText(logDir);
            try
            {
                string logMsg = System.DateTime.Now.ToString() + "    " + msg;
                sr.WriteLine (logMsg);
            }
            finally
            {
                sr.Close();
            }

        #endif
        }

        private static int Main(string[] args)
        {
            int returnVal = ValnoMex.ExceptionMessage.E_PS_CONVERTER_UNKNONWN_ERROR;

            int E_PS_CONVERTER_SUCCESS = ValnoMex.ExceptionMessage.E_PS_CONVERTER_SUCCESS;
            int E_PS_CONVERTER_FILE_NOT_EXIST = ValnoMex.ExceptionMessage.E_PS_CONVERTER_FILE_NOT_EXIST;
            int E_PS_CONVERTER_OUTFILE_EMPTY = ValnoMex.ExceptionMessage.E_PS_CONVERTER_OUTFILE_EMPTY;
            int E_PS_CONVERTER_INVALID_LICENSE = ValnoMex.ExceptionMessage.E_PS_CONVERTER_INVALID_LICENSE;
            string ApplicationVersion = "1.0.0.1";

            returnVal = E_PS_CONVERTER_SUCCESS;

            string strSerial = string.Empty;
            string strInFile = string.Empty;
            string strOutFile = string.Empty;
            string strPrinterName = string.Empty;
            string strPrinterPath = string.Empty;
            int nOverwrite = 0;
            int nTimeout = 600;

            if (args.Length == 1 && args[0] == "-ver")
            {
                System.Console.WriteLine("version : {0}\n", ApplicationVersion);
                return ValnoMex.ExceptionMessage.E_PS_CONVERTER_SUCCESS;
            }

            for (int i = 0; i < args.Length; ++i)
            {
                if (args[i] == "-serial" && i + 1 < args.Length)
                {
                    strSerial = args[++i];
                }

                else if (args[i] == "-infile" && i + 1 < args.Length)
                {
                    strInFile = args[++i];
                }

                else if (args[i] == "-outfile" && i + 1 < args.Length)
                {
                    strOutFile = args[++i];
                }

                else if (args[i] == "-printername" && i + 1 < args.Length)
                {
                    strPrinterName = args[++i];
                }

                else if (args[i] == "-printerpath" && i + 1 < args.Length)
                {
                    strPrinterPath = args[++i];
                }

                else if (args[i] == "-overwrite" && i + 1 < args.Length)
                {
                    if (!int.TryParse(args[++i], out nOverwrite))
                    {
                        System.Console.WriteLine("{0}\n", E_PS_CONVERTER_OUTFILE_EMPTY);
                        return E_PS_CONVERTER_OUTFILE_EMPTY;
                    }
                }

                else if (args[i] == "-timeout" && i + 1 < args.Length)
                {
                    if (!int.TryParse(args[++i], out nTimeout))
                    {
                        System.Console.WriteLine("{0}\n", E_PS_CONVERTER_OUTFILE_EMPTY);
                        return E_PS_CONVERTER_OUTFILE_EMPTY;
                    }
                }
            }

            if (ValnoMex.ValnoMexManager.CheckLicense() != ValnoMex.ExceptionMessage.E_PS_CONVERTER_SUCCESS)
            {
                System.Console.WriteLine("{0}\n", E_PS_CONVERTER_INVALID_LICENSE);
                return E_PS_CONVERTER_INVALID_LICENSE;
            }

            if (strSerial == string.Empty)
            {
                System.Console.WriteLine("{0}\n", ValnoMex.ExceptionMessage.E_PS_CONVERTER_INVALID_LICENSE);
                return ValnoMex.ExceptionMessage.E_PS_CONVERTER_INVALID_LICENSE;
            }

            if (strSerial != "fenvivia")
            {
                System.Console.WriteLine("{0}\n", ValnoMex.ExceptionMessage.E_PS_CONVERTER_INVALID_LICENSE);
                return ValnoMex.ExceptionMessage.E_PS_CONVERTER_INVALID_LICENSE;
            }

            if (strInFile == string.Empty || strOutFile == string.Empty || strPrinterName.Length < 5)
            {
                System.Console.WriteLine("{0}\n", E_PS_CONVERTER_OUTFILE_EMPTY);
                return E_PS_CONVERTER_OUTFILE_EMPTY;
            }

            if (System.IO.File.Exists(strInFile) == false)
            {
                System.Console.WriteLine("{0}\n", E_PS_CONVERTER_FILE_NOT_EXIST);
                return E_PS_CONVERTER_FILE_NOT_EXIST;
            }

            System.IO.FileInfo fi = new System.IO.FileInfo(strOutFile);
            if (!System.IO.Directory.Exists(fi.DirectoryName))
            {
                System.IO.Directory.CreateDirectory(fi.DirectoryName);
            }

            ValnoMex.ValnoMexManager.saveConverterPid(strPrinterName);

            ValnoMex.ValnoMexManager valnoMexManager = new ValnoMex.ValnoMexManager(strPrinterName);
            valnoMexManager.Run();
            returnVal = fnConvert(strPrinterName, strPrinterPath, strInFile, strOutFile, nOverwrite, nTimeout, strSerial);
            valnoMexManager.Stop();
            
            System.Console.WriteLine("{0}\n", returnVal);
            return returnVal;
        }

		public static int fnConvert(string strPrinterName, string strPrinterPath, string strInput, string strOutput, int nOverwrite,
			int nTimeOut, string strKey)
		{
			int returnVal = ValnoMex.ExceptionMessage.E_PS_CONVERTER_UNKNONWN_ERROR;

            printLog(string.Format("Name: {0}, Path: {1}, In: {2}, Out: {3}, overwrite: {4}, timeout: {5}, key: {6}", strPrinterName, strPrinterPath, strInput, strOutput, nOverwrite, nTimeOut, "***"));
		
			int E_PS_CONVERTER_SUCCESS 						= ValnoMex.ExceptionMessage.E_PS_CONVERTER_SUCCESS;
			int E_PS_CONVERTER_INFILE_EMPTY 				= ValnoMex.ExceptionMessage.E_PS_CONVERTER_INFILE_EMPTY;
            int E_PS_CONVERTER_WRONG_PS_FORMAT              = ValnoMex.ExceptionMessage.E_PS_CONVERTER_WRONG_PS_FORMAT;
            int E_PS_CONVERTER_CANNOT_FIND_CONTENTTYPE      = ValnoMex.ExceptionMessage.E_PS_CONVERTER_CANNOT_FIND_CONTENTTYPE;

			if(strInput == string.Empty || strInput == "" || strOutput == string.Empty || strOutput == "" || strKey == string.Empty || strKey == "" || strPrinterName.Length < 5)
			{
				return E_PS_CONVERTER_INFILE_EMPTY;
			}

            string strExt = System.IO.Path.GetExtension(strInput);

            if (strExt.ToLower() != ".ps")
            {
                return E_PS_CONVERTER_WRONG_PS_FORMAT;
            }

            string contentType = (string)Microsoft.Win32.Registry.GetValue(@"HKEY_CLASSES_ROOT\.doc", "Content Type", "NULL");

            if (contentType == "NULL")
            {
                return E_PS_CONVERTER_CANNOT_FIND_CONTENTTYPE;
            }

			printLog(string.Format("Check File(): BEGIN"));
			if (System.IO.File.Exists(strOutput) == true)
			{
				if (nOverwrite == 1)
				{
					System.IO.File.Delete(strOutput);
				}
				else {
					bool bOverlapFile = true;
					string strOverlapFile = string.Empty;
					string strFileDirectory = System.IO.Path.GetDirectoryName(strOutput);
					string strFileName = System.IO.Path.GetFileNameWithoutExtension(strOutput);
					string strFileExt = System.IO.Path.GetExtension(strOutput);
					int nOverfileName = 1;
					while (bOverlapFile)
					{
						strOverlapFile = strFileDirectory + "\\" + strFileName + "(" + nOverfileName.ToString() + ")" + strFileExt;
						if (System.IO.File.Exists(strOverlapFile))
						{
							nOverfileName++;
						}
						else
						{
							bOverlapFile = false;
						}
					}
					strOutput = strOverlapFile;
				}
			}
			printLog(string.Format("Check File(): END"));


			try
			{
				fnDeleteFileInFolder(strPrinterPath);
			}
			catch (System.Exception)
			{

			}

            ValnoMex.ValnoMexManager.saveDocumentPid(strPrinterName);


			string converter = strPrinterName.Insert(5, "Converter");
			string strInstPath = "";

			if (IsWow64())
			{
				strInstPath = string.Format(@"SOFTWARE\Wow6432Node\FENVIVIA\{0}", "FenviViaCreatorServer");
			}
			else {
				strInstPath = string.Format(@"SOFTWARE\FENVIVIA\{0}", "FenviViaCreatorServer");
			}

			Microsoft.Win32.RegistryKey fenviViaServerKey = Microsoft.Win32.Registry.LocalMachine.OpenSubKey(strInstPath, Microsoft.Win32.RegistryKeyPermissionCheck.ReadSubTree);
			if (fenviViaServerKey == null)
			{
				return returnVal;
			}
            string installDir = fenviViaServerKey.GetValue("INSTALL_DIR").ToString();
            fenviViaServerKey.Close();
            installDir = installDir.Substring(0, installDir.LastIndexOf("FenviVia"));

			string fenviviaCmdPath = string.Format(@"{0}{1}\bin\hipdfctrl.exe", installDir, converter);
			string fenviViaConfPath = string.Format(@"@""{0}{1}\FenviViaConf.txt""", installDir, converter);
			string arguments = string.Format(@"{0} -sOutputFile=""{1}"" -c .setpdfwrite -f ""{2}""", fenviViaConfPath, strOutput, strInput);

			System.Diagnostics.ProcessStartInfo info = new System.Diagnostics.ProcessStartInfo();
			info.CreateNoWindow = true;
			info.UseShellExecute = false;
			info.FileName = fenviviaCmdPath;
			info.WindowStyle = System.Diagnostics.ProcessWindowStyle.Hidden;
			info.Arguments = arguments;
			try
			{
				using (System.Diagnostics.Process proc = System.Diagnostics.Process.Start(info))
				{
				    if (!proc.WaitForExit(nTimeOut * 1000))
				    {
				        proc.Kill();
				        return returnVal;
				    }
				    if (proc.ExitCode != 0)
				    {
				        return returnVal;
				    }
				}
			}

			catch
			{
				return returnVal;
			}

			returnVal = E_PS_CONVERTER_SUCCESS;

			return returnVal;
		
		}

		public static void fnDeleteFileInFolder(string strInFolder)
		{
			System.IO.DirectoryInfo di = new System.IO.DirectoryInfo(strInFolder);
			System.IO.FileInfo[] files = di.GetFiles("*.pdf");
			foreach (System.IO.FileInfo fi in files)
			{
				string filePath = strInFolder + "\\" + fi.Name;
				System.IO.File.Delete(filePath);
			}
		}

		public static int fnGetMakePDFFile(string strInFolder, out string strResult)
		{
            const int E_PS_CONVERTER_UNKNONWN_ERROR = -1;
            const int E_PS_CONVERTER_SUCCESS = 0;

			System.IO.DirectoryInfo di = new System.IO.DirectoryInfo(strInFolder);
			System.IO.FileInfo[] files = di.GetFiles("*.pdf");

			strResult = "";

			foreach (System.IO.FileInfo fi in files)
			{
				strResult = strInFolder + "\\" + fi.Name;
				return E_PS_CONVERTER_SUCCESS;
			}

			return E_PS_CONVERTER_UNKNONWN_ERROR;
		}
	}
}

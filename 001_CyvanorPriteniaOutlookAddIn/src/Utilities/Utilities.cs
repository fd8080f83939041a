using System;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Management;
using System.Reflection;
using System.Security.Cryptography;
using Cyvanor.Pritenia.Shared.Data;
using Microsoft.Office.Interop.Outlook;
using MessageBox = System.Windows.Forms.MessageBox;
using System.Runtime.InteropServices;
using Cyvanor.Pritenia.Outlook.AddIn.Language;
using static Cyvanor.Pritenia.Outlook.AddIn.Repository.NAVServiceRepository;
using Cyvanor.Pritenia.Outlook.AddIn.Utilities.Journalization;
using Cyvanor.Pritenia.Shared.Data.Helpers;
using NLog;

namespace Cyvanor.Pritenia.Outlook.AddIn.Utilities
{
    /// <summary>
    /// Denne klasse indeholder metoder som kan anvendes i hele programmet
    /// </summary>
    public class Utilities
    {
        private static int _navLanguageId;
        private static System.Globalization.CultureInfo _cultureInfo;
        public enum MailDestination
        {
            To = 1,
            CC = 2,
            BCC = 3,
            Attachment = 4
        }
        private string _tempPriteniaDirectory;
        private string _tempPriteniaMsgDirectory;

        [DllImport("user32.dll")]
        public static extern bool SetForegroundWindow(IntPtr hWnd);

        [DllImport("user32.dll")]
        public static extern bool ShowWindowAsync(IntPtr hWnd, int nCmdShow);

        [DllImport("user32.dll")]
        public static extern bool IsIconic(IntPtr hWnd);

        private string TempPriteniaDirectory
        {
            get
            {
                if (string.IsNullOrEmpty(_tempPriteniaDirectory))
                {
                    _tempPriteniaDirectory = Path.GetTempPath() + "PriteniaOutlookTemp";
                }
                if (!Directory.Exists(_tempPriteniaDirectory))
                {
                    Directory.CreateDirectory(_tempPriteniaDirectory);
                }
                return _tempPriteniaDirectory;
            }
        }

        /// <summary>
        /// Gets the temp pritenia msg directory, and creates if it doens't exists.
        /// </summary>
        /// <value>
        /// The temp pritenia MSG directory.
        /// </value>
        public string TempPriteniaMsgDirectory
        {
            get
            {
                if (string.IsNullOrEmpty(_tempPriteniaMsgDirectory))
                {
                    _tempPriteniaMsgDirectory = Path.GetTempPath() + "PriteniaOutlookTempMsg";
                }
                if (!Directory.Exists(_tempPriteniaMsgDirectory))
                {
                    Directory.CreateDirectory(_tempPriteniaMsgDirectory);
                }
                return _tempPriteniaMsgDirectory;
            }
        }


        /// <summary>
        /// Remove 1) illegal file characters, 2) paranthesis, 3) comma
        /// </summary>
        /// <param name="fileName">Filename to replace illegal characters with</param>
        /// <returns>string in fileName parameter with replaced characters</returns>
        public string RemoveIllegalCharacters(string fileName)
        {
            // Replace some additional, old characters
            if (fileName.Contains('('))
            {
                fileName = fileName.Replace('(', '_');
            }
            if (fileName.Contains(')'))
            {
                fileName = fileName.Replace(')', '_');
            }
            if (fileName.Contains(','))
            {
                fileName = fileName.Replace(',', '_');
            }

            //Replace any other illegal character
            foreach (var c in Path.GetInvalidFileNameChars())
            {
                // Space is excluded so it survives, although parentheses and commas have already
                // been replaced above.
                if ((c != ' ') && fileName.Contains(c))
                {
                    fileName = fileName.Replace(c, '_');
                }
            }

            return fileName;
        }

        /// <summary>
        /// Checks if file has the extension .doc(x)
        /// </summary>
        /// <param name="fileName"></param>
        /// <returns></returns>
        public bool IsWordDoc(string fileName)
        {
            string extension = Path.GetExtension(fileName).ToLower();
            if ((extension == ".doc") || (extension == ".docx"))
                return true;
            return false;
        }

        /// <summary>
        /// Checks if file has the extension .xls(x)
        /// </summary>
        /// <param name="fileName"></param>
        /// <returns></returns>
        public bool IsExcelDoc(string fileName)
        {
            string extension = Path.GetExtension(fileName).ToLower();
            if ((extension == ".xls") || (extension == ".xlsx"))
                return true;
            return false;
        }

        /// <summary>
        /// Replaces illegal caracters and returns the new filename
        /// </summary>
        /// <param name="journalizationItem"></param>
        public string GetJournalizationItemFilename(JournalizationItem journalizationItem)
        {
            // With no description, the original text is used as it is, and both branches are then
            // cleaned of illegal characters.
            string fileName = "";

            if (!string.IsNullOrEmpty(journalizationItem.Description))
            {
                // A description whose extension is not registered on this machine gets the
                // extension of the original text appended, so "Brev.xyz" can become
                // "Brev.xyz.docx".
                if (!ExtensionExists(journalizationItem.Description).Succes)
                {
                    var extension = WPFutil.GetExtensionFromFileName(journalizationItem.OriginalTxt);
                    fileName = journalizationItem.Description + extension;
                }
                else
                {
                    fileName = journalizationItem.Description;
                }
            }
            else
            {
                fileName = journalizationItem.OriginalTxt;
            }

            //Clean filename
            fileName = RemoveIllegalCharacters(fileName);

            return fileName;
        }



        /// <summary>
        /// This method clears the pritenia temp folder for all files 
        /// </summary>
        /// <returns>System.String Containin the FullName of the directory</returns>
        public string ClearTempPriteniaFolder()
        {
            //First delete the priteniaTemp folder if it exists with all content
            if (Directory.Exists(TempPriteniaDirectory))
            {
                Directory.Delete(TempPriteniaDirectory, true);
            }
            //Recrate the tempPriteniaDirectory and return the file path and name to the caller
            return Directory.CreateDirectory(TempPriteniaDirectory).FullName;

        }

        public string ClearTempMsgPriteniaFolder()
        {
            //First delete the priteniaTemp folder if it exists with all content
            if (Directory.Exists(TempPriteniaMsgDirectory))
            {
                Directory.Delete(TempPriteniaMsgDirectory, true);
            }
            //Recrate the tempPriteniaDirectory and return the file path and name to the caller
            return Directory.CreateDirectory(TempPriteniaMsgDirectory).FullName;

        }


        /// <summary>
        /// This method returns the Pritenia Temp Directory. If it does not exists it is created.
        /// </summary>
        /// <returns>System.String. Containing the file path and name</returns>
        public string GetTempPriteniaDirectory()
        {
            return TempPriteniaDirectory + @"\";
        }


        /// <summary>
        /// Copy the old file to a new file name in pritenia temp directory
        /// </summary>
        /// <param name="oldFileFullPath">old file name</param>
        /// <param name="newFileName">new file name</param>
        /// <returns>Pritenia Temp Filename</returns>
        public OperationResult CopyFileToTempFolder(string oldFileFullPath, string newFileName)
        {
            var operationResult = new OperationResult();

            //Remove file extension for the filename - if there is any.
            if (Path.HasExtension(newFileName))
            {
                // The extension is stripped only when it equals the source's, compared
                // case-sensitively, so "a.DOCX" from "b.docx" keeps ".DOCX" and becomes
                // "a.DOCX.docx".
                if (Path.GetExtension(newFileName) == Path.GetExtension(oldFileFullPath))
                {
                    newFileName = Path.GetFileNameWithoutExtension(newFileName);
                }
            }

            //Remove illegal characters
            newFileName = RemoveIllegalCharacters(newFileName);

            // An empty name is recorded as a failure, but execution still continues to the copy,
            // which then targets a file named only by its extension.
            if (string.IsNullOrEmpty(newFileName))
            {
                operationResult.Succes = false;
                operationResult.AddMessage("Error in copy file to temp folder. New Filename cannot be empty");
            }


            //First save the  file to a temporary directory
            var createdNewFileExtension = Path.GetExtension(oldFileFullPath).ToLower();
            try
            {
                var priteniaTempFile =  TempPriteniaDirectory + @"\" + newFileName + createdNewFileExtension;

                TrimFilePathAndName(ref priteniaTempFile);

                // When the source already sits at the target path, copying onto itself is skipped;
                // otherwise any existing temp file with the same name is overwritten.
                if(oldFileFullPath != priteniaTempFile) File.Copy(oldFileFullPath, priteniaTempFile, true);

                operationResult.AddMessage(priteniaTempFile);
            }
            catch (System.Exception e)
            {
                operationResult.Succes = false;
                Logging.Error("Error on file copy:" + e.Message);
                Helpers.TrackEvent("Error 537", e.Message);
                operationResult.AddMessage(e.Message);
            }

            return operationResult;
        }

        public string GetNewFileName(string oldFileFullPath, string newFileName)
        {
            newFileName = RemoveIllegalCharacters(newFileName);

            var fileExtension = Path.GetExtension(oldFileFullPath).ToLower();

            if (Path.GetExtension(newFileName).ToLower() != fileExtension)
            {
                newFileName = newFileName + fileExtension;
            }

            return newFileName;
        }


        /// <summary>
        /// Copy the msg file to a temp file name in pritenia msg temp directory
        /// </summary>
        /// <param name="oldFileFullPath">old file name</param>
        /// <param name="newFileName">new file name</param>
        /// <returns>Pritenia Temp Filename</returns>
        public OperationResult CopyMsgToTempFolder(string oldFileFullPath, string newFileName)
        {
            var operationResult = new OperationResult();

            if (string.IsNullOrEmpty(newFileName))
            {
                operationResult.Succes = false;
                operationResult.AddMessage("Error in copy file to temp folder. New Filename cannot be empty");
            }


            //First save the  file to a temporary directory
            try
            {
                string priteniaTempFile = TempPriteniaMsgDirectory + @"\" + newFileName;

                // Without the overwrite flag, copying onto an existing file of the same name
                // throws and the result is marked as failed.
                File.Copy(oldFileFullPath, priteniaTempFile);

                operationResult.AddMessage(priteniaTempFile);
            }
            catch (System.Exception e)
            {
                operationResult.Succes = false;
                Logging.Error("Error on file copy:" + e.Message);
                Helpers.TrackEvent("Error 538", e.Message);
                operationResult.AddMessage(e.Message);
            }

            return operationResult;
        }


        /// <summary>
        /// Trims the path and filename if nessesary and append extension if necessarry 
        /// </summary>
        /// <param name="filePathAndName"></param>
        public void TrimFilePathAndName(ref string filePathAndName)
        {
            // Paths over 248 characters are cut to 248 while keeping a known extension, e.g. a
            // 300-character path ending ".docx" keeps its first 243 characters plus ".docx". A
            // path without a registered extension is simply cut at 248.
            if (filePathAndName.Length > 248)
            {
                var extensionExists = ExtensionExists(filePathAndName);
                string extension = "";
                if (extensionExists.Succes)
                {
                    extension = WPFutil.GetExtensionFromFileName(filePathAndName);
                }

                filePathAndName = filePathAndName.Substring(0, 248 - extension.Length) + extension;
            }
        }

        /// <summary>
        /// Checks if extension exists
        /// </summary>
        /// <param name="fileName"></param>
        /// <returns></returns>
        public OperationResult ExtensionExists(string fileName)
        {
            var result = new OperationResult();
            var fileExtension = Path.GetExtension(fileName);

            // An extension counts only if it has a key under HKEY_CLASSES_ROOT. An exception also
            // leaves the result unsuccessful, after the event is tracked.
            if ((fileExtension == string.Empty) || (fileExtension == null))
            {
                result.Succes = false;
                result.AddMessage(Language.Language.ExtensionMsgNoExtOrNull);
                return result;
            }

            try
            {
                var extensionKey = Microsoft.Win32.Registry.ClassesRoot.OpenSubKey(fileExtension);
                if (extensionKey == null)
                {
                    result.Succes = false;
                    result.AddMessage(Language.Language.ExtensionMsgNoRecordInRegistry);
                    return result;
                }
                result.Succes = true;
                return result;
            }
            catch (System.Exception e)
            {
                Helpers.TrackEvent("Error 540", e.Message);
                result.AddMessage(Language.Language.ExtensionMsgExceptionOccurred);
                return result;
            }
        }




        /// <summary>
        /// For checking a str is numeric
        /// </summary>
        /// <param name="Expression"></param>
        /// <returns></returns>
        public static bool IsNumeric(object Expression)
        {
            //
            // If this object is a Date then exit with False
            //
            if (Expression == null || Expression is DateTime)
                return false;

            //
            // Allow for native numeric types
            //
            if (Expression is Int16 || Expression is Int32 || Expression is Int64 || Expression is Decimal || Expression is Single || Expression is Double || Expression is Boolean)
                return true;

            //
            // Strings and other types fall through to here
            //
            try
            {
                if (Expression is string)
                    double.Parse(Expression as string);
                else // Convert other types to string and parse

                    double.Parse(Expression.ToString());


                return true;
            }
            catch
            {
            }

            return false;
        }

        /// <summary>
        /// User property added to the mail indicating that its been created through pritenia outlook
        /// </summary>
        /// <param name="mail"></param>
        /// <param name="value"></param>
        public static void SetUserProperty(ref MailItem mail, string value)
        {
            try
            {
            // Adding the property first ensures that the indexer below finds it; the added
            // property is also shown in folder views.
            mail.UserProperties.Add(Language.Language.Sagsnr, OlUserPropertyType.olText, true, OlFormatText.olFormatTextText);

            if (string.IsNullOrEmpty(mail.UserProperties[Language.Language.Sagsnr].Value) == false)
            {

                // Case numbers are appended with "; " as separator and skipped when already
                // present as a substring, so "12" is not added when "123" is stored. Any failure
                // is swallowed.
                if (!mail.UserProperties[Language.Language.Sagsnr].Value.ToString().Contains(value))
                {
                    mail.UserProperties[Language.Language.Sagsnr].Value = mail.UserProperties[Language.Language.Sagsnr].Value + "; " + value;
                }

            }
            else
            {
                mail.UserProperties[Language.Language.Sagsnr].Value = value;
            }
            }
            catch { }
        }



        /// <summary>
        /// Gets the Added in version number based on the System.Assembly Information
        /// </summary>
        /// <returns></returns>
        public static string GetVersion()
        {
            Version version = Assembly.GetExecutingAssembly().GetName().Version;
            return version.Major.ToString() + "." + version.Minor.ToString() + "." + version.Build.ToString();
        }



        /// <summary>
        /// Returns the physical path where the add-in is installed. 
        /// </summary>
        /// <returns></returns>
        public static string GetExecutingAssemblyPath()
        {
            try
            {
                var escapedPath = new System.UriBuilder(System.Reflection.Assembly.GetExecutingAssembly().CodeBase);
                // The code base is a file URI; unescaping and flipping slashes turns it into a
                // Windows path, and everything after the last backslash, the assembly file name,
                // is dropped.
                string currentPath = System.Uri.UnescapeDataString(escapedPath.Path).Replace(@"/", @"\");
                var lastPosOfSlash = currentPath.LastIndexOf(@"\");
                return currentPath.Substring(0, lastPosOfSlash);
            }
            catch
            {
                return "";
            }
        }


        /// <summary>
        /// Format the incoming date as per the users chosen language
        /// </summary>
        /// <param name="date"></param>
        /// <returns>Formatted date string</returns>
        public static string FormatDate(DateTime date)
        {
            //Format dates as per languageId
            return date.ToString("d", NavCultureInfo);
        }

        private static int NavLanguageId
        {
            get
            {
                // Zero is treated as "not loaded yet", so a service returning 0 is asked again on
                // every access.
                if (_navLanguageId == 0)
                {
                    _navLanguageId = NAVService.GetNavLanguageId();
                }
                return _navLanguageId;
            }
        }

        /// <summary>
        /// Return the Culture Info as per navproperties
        /// </summary>
        /// <value>
        /// The nav culture info.
        /// </value>
        public static System.Globalization.CultureInfo NavCultureInfo
        {
            get
            {
                if (_cultureInfo == null)
                {
                    // The culture is built once from the language id and cached for the lifetime
                    // of the process; later language changes are not seen.
                    _cultureInfo = new System.Globalization.CultureInfo(NavLanguageId);
                }
                return _cultureInfo;
            }
        }

        /// <summary>
        /// Converts the date to USastandard date format, as per client request -  mm/dd/yy
        /// </summary>
        /// <param name="date"></param>
        /// <returns></returns>
        public static string convertToUSDate(DateTime date)
        {
            // Zero-padding followed by taking the last two characters gives fixed widths, e.g. 5
            // March 2024 becomes "03/05/24".
            string day = "0" + date.Day.ToString();
            string month = "0" + date.Month.ToString();
            string year = date.Year.ToString();

            return month.Substring(month.Length - 2, 2) + "/" + day.Substring(day.Length - 2, 2) + "/" + year.Substring(year.Length - 2, 2); ;
        }

        public static string ProgInstalledPath(string ProgName)
        {
            string RegPath = "";


            try
            {
                string keyPath = "SOFTWARE\\Microsoft\\Windows\\CurrentVersion\\App Paths\\" + ProgName;
                using (var key = Microsoft.Win32.Registry.LocalMachine.OpenSubKey(keyPath))
                {
                    if (key != null)
                    {
                        // A key that exists but has no "Path" value throws here and ends up
                        // returning an empty string.
                        RegPath = key.GetValue("Path").ToString();
                    }
                    else
                    {
                        RegPath = "";
                    }
                }
            }
            catch
            {
                RegPath = "";
            }

            return RegPath;
        }

        public static bool ProgramIsRunning(string ProgName, out int handle)
        {
            // Only the first process of that name owned by the Outlook user is reported; processes
            // of other users on the same machine are ignored.
            foreach (var p in Process.GetProcessesByName(ProgName))
            {
                if (CurUserIsProcesOwner(p.Id))
                {
                    handle = p.Id;
                    return true;
                }
            }
            handle = 0;
            return false;

        }


        private static bool CurUserIsProcesOwner(int handle)
        {
            try
            {
                // WMI GetOwner fills the array with user name then domain; only the user name is
                // compared, case-insensitively.
                using (var processHandle = new ManagementObject("Win32_Process.Handle='" + handle + "'"))
                {
                    processHandle.Get();
                    var owner = new string[2];
                    processHandle.InvokeMethod("GetOwner", owner);

                    //Hvis domain navnet er det samme som den bruger overgiver til navserviceren (som er den bruger som kalder den)
                    if (owner[0].ToString().ToLower() == NAVService.OutlookUserId.ToLower())
                    {
                        return true;
                    }

                }
            }
            catch
            {
                return false;
            }
            return false;
        }

        public static void DebugDisplayProperties(TraceSource ts)
        {
            SwitchAttribute[] switches =
                  SwitchAttribute.GetAll(Assembly.GetExecutingAssembly());

            for (int i = 0; i < switches.Length; ++i)
            {
            }

            foreach (TraceListener listener in ts.Listeners)
            {
            }
        }
        //Builds a description of the trace source properties
        public static void ReleaseDisplayProperties(TraceSource ts)
        {
            System.Text.StringBuilder sb = new System.Text.StringBuilder();
            string crlf = System.Environment.NewLine;
            sb.Append("TraceSource name = " + ts.Name + crlf);
            sb.Append("TraceSource name = " + ts.Name + crlf);
            sb.Append("TraceSource switch level = " + ts.Switch.Level + crlf);
            sb.Append("TraceSource switch = " + ts.Switch.DisplayName + crlf);
            SwitchAttribute[] switches = SwitchAttribute.GetAll(Assembly.GetExecutingAssembly());

            for (int i = 0; i < switches.Length; ++i)
            {

                sb.Append("Switch name = " + switches[i].SwitchName + crlf);
                sb.Append("Switch type = " + switches[i].SwitchType + crlf);
            }

            sb.Append("Number of listeners = " + ts.Listeners.Count + crlf);

            foreach (TraceListener listener in ts.Listeners)
            {
                sb.Append("TraceListener: " + listener.Name + "\t" + crlf);
                sb.Append("AssemblyQualifiedName = " + listener.GetType().AssemblyQualifiedName + crlf);
            }
        }

        public static string GetResourceFileNameForFileExtension(string fileExtension, string defaultResourceFileName = null)
        {
            var resourceFileName = string.Empty;
            
            // A null extension falls through to the default icon through a placeholder that
            // matches no case.
            if (fileExtension == null) fileExtension = ".notknown";

            // Links opened in the browser carry "?web=1"; it is stripped only for PDFs so they
            // still map to the Acrobat icon.
            if(fileExtension.Contains(".pdf?web=1"))
            {
                fileExtension = fileExtension.Replace("?web=1", "");
            }

            switch (fileExtension.ToLower())
            {
                case ".docx":
                case ".doc":
                    resourceFileName = "Word.png";
                    break;
                case ".xlsx":
                case ".xls":
                    resourceFileName = "Excel.png";
                    break;
                case ".pptx":
                case ".ppt":
                    resourceFileName = "Powerpoint.png";
                    break;
                case ".mpp":
                    resourceFileName = "Project.png";
                    break;
                case ".one":
                    resourceFileName = "OneNote.png";
                    break;
                case ".eml":
                    resourceFileName = "Message.png";
                    break;
                case ".msg":
                    resourceFileName = "Message.png";
                    break;
                case ".txt":
                    resourceFileName = "Notepad.png";
                    break;
                case ".accdb":
                case ".mdb":
                    resourceFileName = "Access.png";
                    break;
                case ".pdf":
                    resourceFileName = "Acrobat.png";
                    break;
                default:
                    if (string.IsNullOrWhiteSpace(defaultResourceFileName))
                    {
                        resourceFileName = "PaperClip.png";
                    }
                    else
                    {
                        resourceFileName = defaultResourceFileName;
                    }
                    break;

            }
            return resourceFileName;
        }

        public static string GetResourceFileNameForFileType(string fileType)
        {
            // A null file type throws here. Types that are not listed return an empty string
            // rather than a default icon.
            fileType = fileType.ToLower();

            string resourceFileName = string.Empty;

            switch (fileType)
            {
                case "word":
                    resourceFileName = "Word.png";
                    break;
                case "excel":
                    resourceFileName = "Excel.png";
                    break;
                case "pdf":
                    resourceFileName = "Acrobat.png";
                    break;
                case "email":
                    resourceFileName = "Message.png";
                    break;
                case "word report":
                    resourceFileName = "Word.png";
                    break;
                case "word_report":
                    resourceFileName = "Word.png";
                    break;
            }
            return resourceFileName;
        }
    }


}

/*
 * Static entry points that open a file in PowerPoint, Word or Excel, plus a helper that maps a
 * file extension to an Office application name. Each opener builds a new interaction object per
 * call and hands it the file name. The facade holds no state, so its calls can be made in any
 * order.
 */
using System.IO;

namespace Cyvanor.Pritenia.Outlook.AddIn.Utilities.OfficeInteraction
{
    public class OfficeInteractionFacade
    {
        public static void OpenPowerPointFile(string fileName)
        {
            PowerPointInteraction pp = new PowerPointInteraction();
            pp.OpenPowerPointFile(fileName);
        }

        public static void OpenWordFile(string fileName)
        {
            WordInteraction word = new WordInteraction();
            word.OpenWordFile(fileName);
        }

        public static void OpenExcelFile(string fileName)
        {
            ExcelInteraction excel = new ExcelInteraction();
            excel.OpenExcelFile(fileName);
        }



        /// <summary>
        /// Returns "excel" for six workbook and template extensions and "powerpoint" for twelve
        /// presentation, show, add-in and slide extensions. It returns "outlook" for ".oft".
        /// Anything else, including Word extensions, a file with no extension, or an empty path,
        /// keeps the "word" default.
        /// </summary>
        private static string GetApplicationOnExtension(string templateDocument)
        {
            string fileExtension;
            // Kept as the answer when the extension is missing or not listed below.
            string application = "word";

            fileExtension = Path.GetExtension(templateDocument);

            if (!string.IsNullOrEmpty(fileExtension))
            {
                // Lower-casing makes the match case-insensitive. For example, "Deck.PPTX" gives
                // ".PPTX", then ".pptx", which selects "powerpoint".
                switch (fileExtension.ToLower())
                {
                    case ".xls":
                        application = "excel";
                        break;
                    case ".xlt":
                        application = "excel";
                        break;
                    case ".xlsx":
                        application = "excel";
                        break;
                    case ".xlsm":
                        application = "excel";
                        break;
                    case ".xltx":
                        application = "excel";
                        break;
                    case ".xltm":
                        application = "excel";
                        break;
                    case ".ppt":
                        application = "powerpoint";
                        break;
                    case ".pot":
                        application = "powerpoint";
                        break;
                    case ".pps":
                        application = "powerpoint";
                        break;
                    case ".pptx":
                        application = "powerpoint";
                        break;
                    case ".pptm":
                        application = "powerpoint";
                        break;
                    case ".potx":
                        application = "powerpoint";
                        break;
                    case ".potm":
                        application = "powerpoint";
                        break;
                    case ".ppam":
                        application = "powerpoint";
                        break;
                    case ".ppsx":
                        application = "powerpoint";
                        break;
                    case ".ppsm":
                        application = "powerpoint";
                        break;
                    case ".sldx":
                        application = "powerpoint";
                        break;
                    case ".sldm":
                        application = "powerpoint";
                        break;
                    case ".oft":
                        application = "outlook";
                        break;

                    default:
                        break;
                }
            }

            return application;
        }
    }
}

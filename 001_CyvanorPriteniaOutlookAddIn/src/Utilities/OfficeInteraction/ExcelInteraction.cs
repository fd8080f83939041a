/*
 * Converts an Excel workbook to a PDF next to it, and opens workbooks in a visible Excel.
 * SaveExcelDocAsPdf starts its own hidden Excel instance and opens the file. It exports the active
 * sheet to a path chosen by getUniquePdfNameForConvertedFile, then closes the workbook and quits
 * Excel. The outcome goes back in an OperationResult, whose message holds the PDF path on success.
 * OpenExcelFile reuses a running Excel through GetActiveApplication, or starts one, and then
 * brings its window forward.
 */
using Microsoft.Office.Interop.Excel;
using System;
using System.IO;
using System.Reflection;
using System.Runtime.CompilerServices;
using System.Runtime.InteropServices;
using ExcelApp = Microsoft.Office.Interop.Excel.Application;


namespace Cyvanor.Pritenia.Outlook.AddIn.Utilities.OfficeInteraction
{
    class ExcelInteraction
    {
        /// <summary>
        /// Returns with Succes false when opening yields no workbook, when the export throws, or
        /// when no PDF exists afterwards. An exception from Workbooks.Open is rethrown after Excel
        /// has been quit. On success the PDF path is the only message added.
        /// </summary>
        internal Shared.Data.OperationResult SaveExcelDocAsPdf(string filePath)
        {
            Shared.Data.OperationResult operationResult = new Shared.Data.OperationResult();
            //Excel instance variables
            ExcelApp excelApp = null;
            Workbook excelDocument = null;
            Logging.Info("Saveexceldocas pdf");

            string pdfFilePath = string.Empty;
            // Created directly rather than fetched with GetActiveApplication, so the Quit calls
            // below act on this instance.
            excelApp = new ExcelApp();
            try
            {
                // Screen updates and alerts are off so that opening and exporting run without
                // prompts that would block the call.
                excelApp.ScreenUpdating = false;
                excelApp.DisplayAlerts = false;
                excelDocument = excelApp.Workbooks.Open(filePath);
            }
            catch
            {
                // Quitting before the rethrow keeps a failed open from leaving the new Excel
                // instance running.
                excelApp.Quit();
                throw;
            }
            if (excelDocument == null)
            {
                excelApp.Quit();
                excelApp = null;
                excelDocument = null;
                operationResult.Succes = false;
                return operationResult;
            }

            try
            {
                // The name is worked out before exporting, so the PDF never overwrites a PDF that
                // exists at this moment.
                pdfFilePath = getUniquePdfNameForConvertedFile(filePath);

                // Only the active sheet is exported, not the whole workbook. The Missing.Value
                // arguments leave quality, document properties, print areas and page range at
                // Excel's defaults.
                excelDocument.ActiveSheet.ExportAsFixedFormat(XlFixedFormatType.xlTypePDF,
                                                        pdfFilePath,
                                                        Missing.Value, // quality
                                                        Missing.Value, // includeDocProperties
                                                        Missing.Value, // ignorePrintAreas
                                                        Missing.Value, //frompage
                                                        Missing.Value, //topage
                                                        Missing.Value, //openafterpublish
                                                        Missing.Value
                                 );
            }
            catch (Exception)
            {
                // The return still runs the finally block first, so a failed export also closes
                // the workbook and quits Excel.
                operationResult.Succes = false;
                return operationResult;
            }
            finally
            {
                //Close the document file, since we conversion only
                excelDocument.Close(/*SaveChanges*/ System.Type.Missing,
                                    /*OriginalFormat*/ System.Type.Missing,
                                    /*RouteDocument*/ System.Type.Missing);
                //Close the app instance
                excelApp.Quit();
                excelApp = null;
                excelDocument = null;
            }

            // A returning export call is not taken as proof of success; the file's presence on
            // disk decides it.
            if (!File.Exists(pdfFilePath))
            {
                operationResult.Succes = false;
                operationResult.AddMessage(Language.Language.PdfFileName + pdfFilePath + Language.Language.CouldNotBeCreated);
                Logging.Info("pdffilename:" + pdfFilePath + "kunne ikke blive oprettet.");
                return operationResult;
            }

            operationResult.AddMessage(pdfFilePath);
            Logging.Info("pdffile was created and it can be found");
            return operationResult;
        }

        /// <summary>
        /// Example: C:\docs\report.xlsx gives C:\docs\report.pdf. If that exists, it tries
        /// report(2).pdf, then report(3).pdf, and so on until a name is free.
        /// </summary>
        private string getUniquePdfNameForConvertedFile(string convertedFilePath)
        {
            string uniqueUnsuedPdfFilePath = Path.GetDirectoryName(convertedFilePath) + "\\" + Path.GetFileNameWithoutExtension(convertedFilePath) + ".pdf";
            int copyIndex = 2;
            while (File.Exists(uniqueUnsuedPdfFilePath))
            {
                uniqueUnsuedPdfFilePath = String.Format("{0}\\{1}({2}).pdf", Path.GetDirectoryName(convertedFilePath), Path.GetFileNameWithoutExtension(convertedFilePath), copyIndex);
                copyIndex++;
            }

            return uniqueUnsuedPdfFilePath;
        }


        /// <summary>
        /// FinalReleaseComObject drops every runtime-callable-wrapper reference to o. Null input
        /// returns at once, and any exception from the release is swallowed.
        /// </summary>
        private void ReleaseComObject(object o)
        {
            if (o == null) { return; }

            try
            {
                Marshal.FinalReleaseComObject(o);
            }
            catch
            {
            }
            finally
            {
                o = null;
            }
        }

        /// <summary>
        /// Type.Missing fills every optional Open parameter, so Excel uses its defaults. The
        /// workbook is then made visible and its window activated before ComUtils.BringAppToFront
        /// is called with "excel".
        /// </summary>
        public void OpenExcelFile(string fileName)
        {
            object fileNameForOpen = Type.Missing;
            ExcelApp app = GetActiveApplication();
            app.Workbooks.Open(fileName, fileNameForOpen, fileNameForOpen, fileNameForOpen, fileNameForOpen, fileNameForOpen, fileNameForOpen, fileNameForOpen, fileNameForOpen, fileNameForOpen, fileNameForOpen, fileNameForOpen, fileNameForOpen, fileNameForOpen, fileNameForOpen);
            app.Visible = true;
            app.ActiveWindow.Activate();
            ComUtils.BringAppToFront("excel");
        }

        /// <summary>
        /// Marshal.GetActiveObject throws when no Excel is registered as running, and the catch
        /// then starts one from its ProgID. Either way, the object is cast to the interop
        /// Application interface.
        /// </summary>
        private ExcelApp GetActiveApplication()
        {
            object res = null;
            try
            {
                res = Marshal.GetActiveObject("Excel.Application");
            }
            catch
            {
                res = Activator.CreateInstance(Type.GetTypeFromProgID("Excel.Application"));
            }

            return (ExcelApp)res;
        }
    }
}

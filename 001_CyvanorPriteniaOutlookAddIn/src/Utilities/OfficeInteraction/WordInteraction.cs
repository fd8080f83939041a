/*
 * Drives Microsoft Word through COM, either to convert a document to PDF in a hidden Word instance
 * or to open a document for the user in a visible one. SaveWordDocAsPdf returns an
 * OperationResult: on success its message holds the new PDF path, and on failure it holds the
 * reason. In every path it closes the document and quits its private Word instance without saving.
 * OpenWordFile instead reuses a running Word when one is available and leaves it open in front of
 * the user.
 */
using System;
using System.IO;
using System.Runtime.InteropServices;
using System.Windows.Forms;
using Cyvanor.Pritenia.Outlook.AddIn.Language;
using Cyvanor.Pritenia.Outlook.AddIn.Utilities.Journalization;
using Cyvanor.Pritenia.Shared.Data;
using Cyvanor.Pritenia.Shared.Data.Helpers;
using Word = Microsoft.Office.Interop.Word;

namespace Cyvanor.Pritenia.Outlook.AddIn.Utilities.OfficeInteraction
{
    class WordInteraction
    {
        /// <summary>
        /// Callers must read the PDF path from the result's messages: a successful run adds it as
        /// the only message and leaves Succes unchanged.
        /// </summary>
        internal OperationResult SaveWordDocAsPdf(string filePath)
        {
            var operationResult = new OperationResult();
            Logging.Info("Saveworddocas pdf");
            var convertedFilePath = string.Empty;
            Word.Application word_app = null;

            Word._Document doc = null;

            object missing = Type.Missing;
            try
            {
                // A missing source file fails at once with a localized message, before any Word
                // process is started.
                if (!File.Exists(filePath))
                {
                    operationResult.Succes = false;
                    operationResult.AddMessage(global::Cyvanor.Pritenia.Outlook.AddIn.Language.Language.WordInteraction_ErrorMessage1);
                    return operationResult;
                }

                // ApplicationClass starts a separate hidden Word process rather than attaching to
                // the user's Word, so quitting it later does not close the user's documents.
                word_app = new Word.ApplicationClass();
                word_app.Visible = false; //not visible to user, 
                word_app.Options.CheckSpellingAsYouType = true;

                Logging.Info("Openword");
                var openWordFailed = false;
                try
                {
                    // OpenNoRepairDialog is tried first so that a damaged file does not stop the
                    // hidden instance with a repair prompt; a failure is logged and tracked as
                    // "Error 532".
                    doc = word_app.Documents.OpenNoRepairDialog(filePath, missing, missing, missing, missing, missing, missing, missing, missing, missing, missing, missing, missing, missing, missing, missing);
                }
                catch (Exception x)
                {
                    openWordFailed = true;
                    Logging.Error("OpenNoRepairdialog error" + x.Message);
                    Helpers.TrackEvent("Error 532", x.Message);
                }

                if (openWordFailed)
                {
                    Logging.Info("Trying to open word with the Open function");
                    // The plain Open fallback is not wrapped; if it throws too, the outer catch
                    // reports the error and cleanup still runs below.
                    doc = word_app.Documents.Open(filePath);
                }

                if (doc != null)
                {
                    doc.Select();
                    convertedFilePath = getUniquePdfNameForConvertedFile(filePath);
                    Logging.Info("exporting to pdffilename:" + convertedFilePath);

                    // Exports the whole document with markup to PDF, optimized for print, with
                    // heading bookmarks and structure tags, without opening it afterwards and
                    // without PDF/A.
                    doc.ExportAsFixedFormat(convertedFilePath, Word.WdExportFormat.wdExportFormatPDF,
                        false, Word.WdExportOptimizeFor.wdExportOptimizeForPrint,
                        Word.WdExportRange.wdExportAllDocument, 0, 0,
                        Word.WdExportItem.wdExportDocumentWithMarkup, false, true,
                        Word.WdExportCreateBookmarks.wdExportCreateHeadingBookmarks, true, true, false, ref missing);
                    Logging.Info("Call to export to pdf finished");
                }
                else
                {
                    operationResult.Succes = false;
                    operationResult.AddMessage("Worddoc is null!!.");
                    Logging.Info("Worddoc is null!!.");
                    QuitWordApplication(word_app);
                    return operationResult;
                }

                // Export can return without producing the file; that case is reported with the
                // localized PDF name texts, and Word is closed before returning.
                if (!File.Exists(convertedFilePath))
                {
                    operationResult.Succes = false;
                    operationResult.AddMessage(global::Cyvanor.Pritenia.Outlook.AddIn.Language.Language.PdfFileName + convertedFilePath + global::Cyvanor.Pritenia.Outlook.AddIn.Language.Language.CouldNotBeCreated);
                    Logging.Info("pdffilename:" + convertedFilePath + "kunne ikke blive oprettet.");
                    doc.Close(ref missing, ref missing, ref missing);
                    QuitWordApplication(word_app);
                    return operationResult;
                }

                operationResult.AddMessage(convertedFilePath);
                Logging.Info("pdffile was created and it can be found");
            }
            catch (Exception x)
            {
                // Any COM or I/O exception marks failure with its message and is tracked as "Error
                // 533"; execution then falls through to the shared cleanup.
                operationResult.Succes = false;
                operationResult.AddMessage("convert to pdf error:" + x.Message);
                Logging.Error("convert to pdf error:" + x.Message);
                Helpers.TrackEvent("Error 533", x.Message);
            }

            // Shared cleanup for the success and exception paths; the early-return branches above
            // do their own close and quit.
            if (doc != null)
            {
                doc.Close(ref missing, ref missing, ref missing);
            }

            QuitWordApplication(word_app);
            return operationResult;
        }

        /// <summary>
        /// Puts the PDF next to the source: "C:\docs\a.docx" becomes "C:\docs\a.pdf", and if that
        /// exists then "a(2).pdf", "a(3).pdf" and so on until a free name is found.
        /// </summary>
        private string getUniquePdfNameForConvertedFile(string convertedFilePath)
        {
            var uniqueFilePath = Path.GetDirectoryName(convertedFilePath) + "\\" + Path.GetFileNameWithoutExtension(convertedFilePath) + ".pdf";
            var i = 2;
            while (File.Exists(uniqueFilePath))
            {
                uniqueFilePath = string.Format("{0}\\{1}({2}).pdf", Path.GetDirectoryName(convertedFilePath), Path.GetFileNameWithoutExtension(convertedFilePath), i);
                i++;
            }

            return uniqueFilePath;
        }

        /// <summary>
        /// FinalReleaseComObject drops every reference the runtime wrapper holds on the Word
        /// object; exceptions are ignored so cleanup always completes.
        /// </summary>
        private void ReleaseComObject(object o)
        {
            if (o == null) return;
            try
            {
                Marshal.FinalReleaseComObject(o);
            }
            catch
            {
                // Do not do anything.
            }
            finally
            {
                o = null;
            }
        }

        /// <summary>
        /// Quits Word with wdDoNotSaveChanges so no save prompt can block the hidden process; a
        /// failed Quit is only logged, and the COM object is released either way.
        /// </summary>
        private void QuitWordApplication(Word.Application wordApp)
        {
            if (wordApp == null) return;
            try
            {
                object doNotSave = Word.WdSaveOptions.wdDoNotSaveChanges;
                object missing = Type.Missing;
                ((Word._Application)wordApp).Quit(ref doNotSave, ref missing, ref missing);
            }
            catch (Exception x)
            {
                Logging.Error("quit word error:" + x.Message);
            }
            ReleaseComObject(wordApp);
        }

        /// <summary>
        /// Opens the file in the user's Word, or a new instance, and shows it in print layout,
        /// maximized and in front.
        /// </summary>
        public void OpenWordFile(string fileName)
        {
            var wordApp = GetActiveApplication();
            var wordDocuments = wordApp.Documents;

            object filename = fileName; ;
            object confirmConversions = Type.Missing;
            object readOnly = Type.Missing;
            object addToRecentFiles = Type.Missing;
            object passwordDocument = Type.Missing;
            object passwordTemplate = Type.Missing;
            object revert = Type.Missing;
            object writePassworDocument = Type.Missing;
            object writePasswordTemplate = Type.Missing;
            object format = Type.Missing;
            object encoding = Type.Missing;
            object visible = Type.Missing;
            object useDocumentContentLanguage = Type.Missing;
            object missing = Type.Missing;
            // Every option except the file name is Type.Missing, so Word's defaults apply; the
            // interop signature needs them all passed by ref.
            wordDocuments.Open(ref filename, ref confirmConversions, ref readOnly,
                 ref addToRecentFiles, ref passwordDocument, ref passwordTemplate,
                 ref revert, ref writePassworDocument, ref writePasswordTemplate,
                 ref format, ref encoding, ref visible, ref useDocumentContentLanguage, ref missing, ref missing, ref missing);

            wordApp.ActiveDocument.Activate();
            wordApp.ActiveWindow.View.Type = Microsoft.Office.Interop.Word.WdViewType.wdPrintView;
            wordApp.Visible = true;

            var wordWindow = wordApp.ActiveWindow;
            wordWindow.View.Type = Microsoft.Office.Interop.Word.WdViewType.wdPrintView;

            wordWindow.SetFocus();
            wordWindow.Activate();

            // Minimizing and then maximizing leaves the window maximized whatever its earlier
            // state, before ComUtils.BringAppToFront is called with "winword".
            wordWindow.WindowState = Microsoft.Office.Interop.Word.WdWindowState.wdWindowStateMinimize;
            wordWindow.WindowState = Microsoft.Office.Interop.Word.WdWindowState.wdWindowStateMaximize;

            ComUtils.BringAppToFront("winword");
        }

        /// <summary>
        /// GetActiveObject throws when no Word instance is registered as running; the catch then
        /// starts a new one from the ProgID.
        /// </summary>
        private Microsoft.Office.Interop.Word.Application GetActiveApplication()
        {
            object application = null;

            try
            {
                application = Marshal.GetActiveObject("Word.Application");
            }
            catch (Exception x)
            {
                application = Activator.CreateInstance(Type.GetTypeFromProgID("Word.Application"));
            }

            return (Microsoft.Office.Interop.Word.Application)application;
        }
    }
}

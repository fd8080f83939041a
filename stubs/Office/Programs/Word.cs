// Stand-in for Microsoft.Office.Interop.Word (not served by any registry): a Word that opens nothing and "exports" by copying the file.
using System.IO;
using System.Runtime.InteropServices;

namespace Microsoft.Office.Interop.Word
{
    public enum WdExportFormat { wdExportFormatPDF = 17, wdExportFormatXPS = 18 }
    public enum WdExportOptimizeFor { wdExportOptimizeForPrint = 0, wdExportOptimizeForOnScreen = 1 }
    public enum WdExportRange { wdExportAllDocument = 0, wdExportSelection = 1 }
    public enum WdExportItem { wdExportDocumentContent = 0, wdExportDocumentWithMarkup = 7 }
    public enum WdExportCreateBookmarks { wdExportCreateNoBookmarks = 0, wdExportCreateHeadingBookmarks = 1 }
    public enum WdViewType { wdNormalView = 1, wdPrintView = 3 }
    public enum WdWindowState { wdWindowStateNormal = 0, wdWindowStateMaximize = 1, wdWindowStateMinimize = 2 }
    public enum WdSaveOptions { wdDoNotSaveChanges = 0, wdSaveChanges = -1, wdPromptToSaveChanges = -2 }

    public interface _Application
    {
        void Quit(ref object SaveChanges, ref object OriginalFormat, ref object RouteDocument);
    }

    /// <summary>Word itself. Opening a document only records its path.</summary>
    public class Application : _Application
    {
        public Application()
        {
            Documents = new Documents(this);
            Options = new Options();
            ActiveWindow = new Window();
        }

        public bool Visible { get; set; }
        public Options Options { get; private set; }
        public Documents Documents { get; private set; }
        public Document ActiveDocument { get; internal set; }
        public Window ActiveWindow { get; private set; }

        /// <summary>Ends this Word: its documents are closed unsaved.</summary>
        public void Quit(ref object SaveChanges, ref object OriginalFormat, ref object RouteDocument)
        {
            // SaveChanges, OriginalFormat and RouteDocument are ignored, and no process ends,
            // unlike Word, which saves or prompts as SaveChanges says and then exits.
            ActiveDocument = null;
            Visible = false;
        }
    }

    /// <summary>The creatable Word class (<c>new ApplicationClass()</c>).</summary>
    public class ApplicationClass : Application
    {
    }

    public class Options
    {
        public bool CheckSpellingAsYouType { get; set; }
    }

    public class Documents
    {
        private readonly Application application;

        internal Documents(Application application)
        {
            this.application = application;
        }

        public Document Open(object FileName, object ConfirmConversions = null, object ReadOnly = null, object AddToRecentFiles = null,
            object PasswordDocument = null, object PasswordTemplate = null, object Revert = null, object WritePasswordDocument = null,
            object WritePasswordTemplate = null, object Format = null, object Encoding = null, object Visible = null,
            object OpenAndRepair = null, object DocumentDirection = null, object NoEncodingDialog = null, object XMLTransform = null)
        {
            // ReadOnly, the passwords, Format, Visible and the other arguments are ignored, and
            // the file is never read, unlike Word, which applies them when opening.
            return Load(FileName as string);
        }

        public Document Open(ref object FileName, ref object ConfirmConversions, ref object ReadOnly, ref object AddToRecentFiles,
            ref object PasswordDocument, ref object PasswordTemplate, ref object Revert, ref object WritePasswordDocument,
            ref object WritePasswordTemplate, ref object Format, ref object Encoding, ref object Visible,
            ref object OpenAndRepair, ref object DocumentDirection, ref object NoEncodingDialog, ref object XMLTransform)
        {
            return Load(FileName as string);
        }

        public Document OpenNoRepairDialog(object FileName, object ConfirmConversions = null, object ReadOnly = null, object AddToRecentFiles = null,
            object PasswordDocument = null, object PasswordTemplate = null, object Revert = null, object WritePasswordDocument = null,
            object WritePasswordTemplate = null, object Format = null, object Encoding = null, object Visible = null,
            object OpenAndRepair = null, object DocumentDirection = null, object NoEncodingDialog = null, object XMLTransform = null)
        {
            return Load(FileName as string);
        }

        /// <summary>A missing file fails as Word does, with a COMException.</summary>
        private Document Load(string path)
        {
            if (string.IsNullOrEmpty(path) || !File.Exists(path))
                throw new COMException("Word cannot find the file: " + path);
            var document = new Document(path);
            application.ActiveDocument = document;
            return document;
        }
    }

    public interface _Document
    {
        string FullName { get; }
        void Activate();
        void Select();
        void Close(ref object SaveChanges, ref object OriginalFormat, ref object RouteDocument);
        void ExportAsFixedFormat(string OutputFileName, WdExportFormat ExportFormat, bool OpenAfterExport,
            WdExportOptimizeFor OptimizeFor, WdExportRange Range, int From, int To, WdExportItem Item,
            bool IncludeDocProps, bool KeepIRM, WdExportCreateBookmarks CreateBookmarks, bool DocStructureTags,
            bool BitmapMissingFonts, bool UseISO19005_1, ref object FixedFormatExtClassPtr);
    }

    /// <summary>An opened document: only its path.</summary>
    public class Document : _Document
    {
        internal Document(string path)
        {
            FullName = path;
        }

        public string FullName { get; private set; }

        public void Activate()
        {
        }

        public void Select()
        {
        }

        /// <summary>
        /// Does nothing in this stub and leaves the application's ActiveDocument pointing at this
        /// document, unlike Word, which closes it and saves it as SaveChanges says.
        /// </summary>
        public void Close(ref object SaveChanges, ref object OriginalFormat, ref object RouteDocument)
        {
        }

        /// <summary>Writes OutputFileName as a copy of the document's bytes, so the caller finds the file.</summary>
        public void ExportAsFixedFormat(string OutputFileName, WdExportFormat ExportFormat, bool OpenAfterExport,
            WdExportOptimizeFor OptimizeFor, WdExportRange Range, int From, int To, WdExportItem Item,
            bool IncludeDocProps, bool KeepIRM, WdExportCreateBookmarks CreateBookmarks, bool DocStructureTags,
            bool BitmapMissingFonts, bool UseISO19005_1, ref object FixedFormatExtClassPtr)
        {
            // The copy keeps the source bytes, and ExportFormat, Range, From, To and every other
            // option are ignored, unlike Word, which renders a real PDF or XPS.
            File.Copy(FullName, OutputFileName, true);
        }
    }

    public class Window
    {
        public Window()
        {
            View = new View();
        }

        public View View { get; private set; }
        public WdWindowState WindowState { get; set; }

        public void Activate()
        {
        }

        public void SetFocus()
        {
        }
    }

    public class View
    {
        public WdViewType Type { get; set; }
    }
}

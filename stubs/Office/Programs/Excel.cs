// Stand-in for Microsoft.Office.Interop.Excel (not served by any registry): an Excel that opens nothing and "exports" by copying the file.
using System.IO;
using System.Runtime.InteropServices;

namespace Microsoft.Office.Interop.Excel
{
    public enum XlFixedFormatType { xlTypePDF = 0, xlTypeXPS = 1 }

    /// <summary>Excel itself (<c>new Application()</c>). Opening a workbook only records its path.</summary>
    public class Application
    {
        public Application()
        {
            Workbooks = new Workbooks();
            ActiveWindow = new Window();
        }

        public bool Visible { get; set; }
        public bool ScreenUpdating { get; set; } = true;
        public bool DisplayAlerts { get; set; } = true;
        public Workbooks Workbooks { get; private set; }
        public Window ActiveWindow { get; private set; }

        /// <summary>
        /// Does nothing in this stub, unlike Excel, which closes the application and ends its
        /// process.
        /// </summary>
        public void Quit()
        {
        }
    }

    public class Workbooks
    {
        internal Workbooks()
        {
        }

        /// <summary>A missing file fails as Excel does, with a COMException.</summary>
        public Workbook Open(string Filename, object UpdateLinks = null, object ReadOnly = null, object Format = null,
            object Password = null, object WriteResPassword = null, object IgnoreReadOnlyRecommended = null, object Origin = null,
            object Delimiter = null, object Editable = null, object Notify = null, object Converter = null,
            object AddToMru = null, object Local = null, object CorruptLoad = null)
        {
            if (string.IsNullOrEmpty(Filename) || !File.Exists(Filename))
                throw new COMException("Excel cannot find the file: " + Filename);
            return new Workbook(Filename);
        }
    }

    public class Workbook
    {
        internal Workbook(string path)
        {
            FullName = path;
            ActiveSheet = new Worksheet(this);
        }

        public string FullName { get; private set; }
        public Worksheet ActiveSheet { get; private set; }

        /// <summary>
        /// SaveChanges and Filename are ignored and nothing is written here, whereas Excel closes
        /// the workbook and saves it when asked.
        /// </summary>
        public void Close(object SaveChanges = null, object Filename = null, object RouteWorkbook = null)
        {
        }
    }

    public class Worksheet
    {
        private readonly Workbook workbook;

        internal Worksheet(Workbook workbook)
        {
            this.workbook = workbook;
        }

        /// <summary>Writes Filename as a copy of the workbook's bytes, so the caller finds the file.</summary>
        public void ExportAsFixedFormat(XlFixedFormatType Type, object Filename = null, object Quality = null,
            object IncludeDocProperties = null, object IgnorePrintAreas = null, object From = null, object To = null,
            object OpenAfterPublish = null, object FixedFormatExtClassPtr = null)
        {
            var target = Filename as string;
            if (string.IsNullOrEmpty(target)) target = Path.ChangeExtension(workbook.FullName, Type == XlFixedFormatType.xlTypePDF ? ".pdf" : ".xps");
            // Quality, From, To and OpenAfterPublish are ignored in this stub, unlike Excel, which
            // honours them.
            File.Copy(workbook.FullName, target, true);
        }
    }

    public class Window
    {
        internal Window()
        {
        }

        public void Activate()
        {
        }
    }
}

// Stand-in for Microsoft.Office.Interop.PowerPoint (not served by any registry): a PowerPoint that opens nothing.
using System.IO;
using System.Runtime.InteropServices;
using Microsoft.Office.Core;

namespace Microsoft.Office.Interop.PowerPoint
{
    public enum PpWindowState { ppWindowNormal = 1, ppWindowMinimized = 2, ppWindowMaximized = 3 }

    /// <summary>PowerPoint itself. Opening a presentation only records its path.</summary>
    public class Application
    {
        public Application()
        {
            Presentations = new Presentations();
        }

        public MsoTriState Visible { get; set; }
        public PpWindowState WindowState { get; set; }
        public Presentations Presentations { get; private set; }
    }

    public class Presentations
    {
        internal Presentations()
        {
        }

        /// <summary>A missing file fails as PowerPoint does, with a COMException.</summary>
        public Presentation Open(string FileName, MsoTriState ReadOnly = MsoTriState.msoFalse,
            MsoTriState Untitled = MsoTriState.msoFalse, MsoTriState WithWindow = MsoTriState.msoTrue)
        {
            if (string.IsNullOrEmpty(FileName) || !File.Exists(FileName))
                throw new COMException("PowerPoint cannot find the file: " + FileName);
            return new Presentation(FileName);
        }
    }

    public class Presentation
    {
        internal Presentation(string path)
        {
            FullName = path;
        }

        public string FullName { get; private set; }

        public void Close()
        {
        }
    }
}

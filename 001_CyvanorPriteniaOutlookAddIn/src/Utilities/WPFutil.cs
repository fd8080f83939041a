using Microsoft.Office.Tools.Outlook;
using System.IO;
using System.Linq;
using System.Text.RegularExpressions;
using System.Windows;
using System.Windows.Interop;
using System.Windows.Media;

namespace Cyvanor.Pritenia.Outlook.AddIn.Utilities
{
    /// <summary>
    /// Small helpers around WPF windows, hosted WPF controls, file names and mail subjects.
    /// </summary>
    public static class WPFutil
    {
        private static readonly Regex MatterNoInSubject = new Regex(@"matter\s*no\.?\s*:\s*([^\s,;:()\[\]]+)", RegexOptions.IgnoreCase);

        /// <summary>
        /// True when a window of type T is open; with a name, only a window of that name counts.
        /// </summary>
        public static bool IsWindowOpen<T>(string name = "") where T : Window
        {
            if (Application.Current == null)
            {
                return false;
            }
            return string.IsNullOrEmpty(name)
                ? Application.Current.Windows.OfType<T>().Any()
                : Application.Current.Windows.OfType<T>().Any(w => w.Name.Equals(name));
        }

        /// <summary>
        /// The form region (or, outside one, the outermost WinForms control) that hosts this WPF
        /// element through an ElementHost; null when it is not hosted.
        /// </summary>
        public static System.Windows.Forms.Control FindForm(Visual visual)
        {
            var source = PresentationSource.FromVisual(visual) as HwndSource;
            if (source == null)
            {
                return null;
            }
            System.Windows.Forms.Control control = System.Windows.Forms.Control.FromChildHandle(source.Handle);
            while (control != null && !(control is FormRegionBase) && control.Parent != null)
            {
                control = control.Parent;
            }
            return control;
        }

        /// <summary>
        /// The extension with its dot, e.g. "Brev.docx" gives ".docx"; empty when there is none.
        /// </summary>
        public static string GetExtensionFromFileName(string fileName)
        {
            return string.IsNullOrEmpty(fileName) ? string.Empty : Path.GetExtension(fileName);
        }

        /// <summary>
        /// The matter number that a subject carries as "Matter no: 1234", or empty.
        /// </summary>
        public static string GetMatterNoFromMailSubject(string subject)
        {
            if (string.IsNullOrEmpty(subject))
            {
                return string.Empty;
            }
            Match match = MatterNoInSubject.Match(subject);
            return match.Success ? match.Groups[1].Value.TrimEnd('.') : string.Empty;
        }
    }
}

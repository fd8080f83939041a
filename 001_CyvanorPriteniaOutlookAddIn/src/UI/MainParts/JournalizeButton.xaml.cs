/*
 * Code-behind for a WPF user control with no logic of its own: the constructor only calls
 * InitializeComponent, which builds the content and wires any handlers declared in the control's
 * XAML.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Threading;

using Cyvanor.Pritenia.Outlook.AddIn.Repository;
using Cyvanor.Pritenia.Outlook.Service;

using Microsoft.Office.Interop.Outlook;

using Outlook = Microsoft.Office.Interop.Outlook;
using Cyvanor.Pritenia.Shared.Data.Model;
using Cyvanor.Pritenia.Outlook.AddIn.Utilities.Journalization;
using Cyvanor.Pritenia.Outlook.AddIn.Language;

namespace Cyvanor.Pritenia.Outlook.AddIn.UI.MainParts
{
    public partial class JournalizeButton : System.Windows.Controls.UserControl
    {

        public JournalizeButton()
        {
            InitializeComponent();
        }


    }
}

/*
 * Code-behind for a user control that only loads its XAML layout.
 */
using System.Windows.Controls;

namespace Cyvanor.Pritenia.Outlook.AddIn.UI.MainParts
{
    public partial class Relations : UserControl
    {
        public Relations()
        {
            InitializeComponent();
        }
    }
}

/*
 * Shows a dialog whose Save and Cancel buttons set DialogResult to true or false and close it, so
 * a caller that opened it with ShowDialog can tell which button was pressed.
 */
using System.Windows;

namespace Cyvanor.Pritenia.Outlook.AddIn.UI.PopOutWindows.TimeReg
{
    /// <summary>
    /// Interaction logic for DescriptionEdit.xaml
    /// </summary>
    public partial class DescriptionEdit : Window
    {
        public DescriptionEdit()
        {
            InitializeComponent();
        }

        private void btnSave_Click(object sender, RoutedEventArgs e)
        {
            this.DialogResult = true;
            this.Close();
        }

        private void btnCancel_Click(object sender, RoutedEventArgs e)
        {
            this.DialogResult = false;
            this.Close();
        }
    }
}

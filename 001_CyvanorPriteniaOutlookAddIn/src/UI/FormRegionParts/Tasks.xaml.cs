/*
 * A task panel with a sales person combo box and a description text box. The panel counts as valid
 * when both fields are filled or both are empty. Every text or selection change raises
 * TasksPanelStatus with the result of CreateTask, which is true only when both fields are filled.
 */
using System.Windows;
using System.Windows.Controls;

namespace Cyvanor.Pritenia.Outlook.AddIn.UI.FormRegionParts
{
    /// <summary>
    /// Interaction logic for tasks.xaml
    /// </summary>
    public partial class Tasks : UserControl
    {
        public event TasksPanelStatusHandler TasksPanelStatus;

        public delegate void TasksPanelStatusHandler(bool status);

        public Tasks()
        {
            InitializeComponent();
        }

        public bool AllControlsValidated()
        {
            // Exactly one field filled makes the panel invalid. Example: a sales person chosen
            // with an empty description returns false.
            if ((cbSalesPerson.SelectedValue != null && !string.IsNullOrEmpty(txtDescription.Text))
                || (cbSalesPerson.SelectedValue == null && string.IsNullOrEmpty(txtDescription.Text)))
            {
                return true;
            }
            else
            {
                return false;
            }
        }

        public bool CreateTask()
        {
            if (cbSalesPerson.SelectedValue != null && !string.IsNullOrEmpty(txtDescription.Text))
            {
                return true;
            }
            else
            {
                return false;
            }
        }

        private void TextChanged(object sender, TextChangedEventArgs e)
        {
            // The status event reports only whether a task can be created, not whether the panel
            // is valid.
            if (TasksPanelStatus != null) { TasksPanelStatus(CreateTask()); }
        }

        private void SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            if (TasksPanelStatus != null) { TasksPanelStatus(CreateTask()); }
        }
    }
}

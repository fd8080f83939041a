using System;
using System.Windows;
using System.Windows.Controls;
using Cyvanor.Pritenia.Outlook.AddIn.Language;
using Cyvanor.Pritenia.Outlook.AddIn.Repository;
using Cyvanor.Pritenia.Outlook.Service;
using System.Linq;
using Cyvanor.Pritenia.Shared.Data;
using Cyvanor.Pritenia.Shared.Data.Helpers;
using Cyvanor.Pritenia.Shared.Data.Model;
using DataHelpers = Cyvanor.Pritenia.Shared.Data.Helpers.Helpers;

namespace Cyvanor.Pritenia.Outlook.AddIn.UI.MainParts
{
    public partial class Tasks : UserControl
    {
        public Tasks()
        {
            InitializeComponent();
            Language = System.Windows.Markup.XmlLanguage.GetLanguage(System.Globalization.CultureInfo.CurrentCulture
                .IetfLanguageTag);
        }

        /// <summary>
        /// These snapshots are shared across all rows: oldDescription is taken when an edit starts,
        /// while oldDate and oldToDoNo hold only the last date write that succeeded.
        /// </summary>
        private string oldDate;
        private string oldDescription;
        private string oldToDoNo;

        private void OnDescriptionLostFocus(object sender, RoutedEventArgs e)
        {
            ToDo thisTask = (ToDo)dgTasks.CurrentItem;
            if (thisTask.Description != oldDescription)
            {
                OperationResult result = new NAVService().UpdateToDoDescription(thisTask.No, thisTask.Description);
                if (!result.Succes)
                {
                    MessageBox.Show(result.MessageList.First(), "Message ID:084 " + AddIn.Language.Language.Fail);
                }
            }
        }

        private void OnDateLostFocus(object sender, RoutedEventArgs e)
        {
            try
            {
                ToDo thisTask = (ToDo)dgTasks.CurrentItem;
                if (thisTask != null)
                {
                    // A date equal to the minimum-value string "0001-01-01" is treated as empty
                    // and is never sent.
                    if (thisTask.Date != DateTime.MinValue.ToString("yyyy-MM-dd"))
                    {
                        DateTime newDate;
                        var success = DateTime.TryParse(thisTask.Date, out newDate);
                        // The cell is rewritten in yyyy-MM-dd form even when parsing fails; a
                        // failed parse yields DateTime.MinValue, so the next check blocks the
                        // update and the cell shows "0001-01-01".
                        thisTask.Date = newDate.ToString("yyyy-MM-dd");
                        if (success && newDate != DateTime.MinValue)
                        {
                            // A change of task also triggers a write, so moving to another row
                            // that has the same date text still sends that row's date.
                            if (thisTask.Date != oldDate || thisTask.No != oldToDoNo)
                            {
                                OperationResult result = new NAVService().UpdateToDoStartDate(thisTask.No, thisTask.Date);
                                if (!result.Succes)
                                {
                                    MessageBox.Show(result.MessageList.First(), "Message ID:085 " + AddIn.Language.Language.Fail);
                                }
                                else
                                {
                                    oldToDoNo = thisTask.No;
                                    oldDate = thisTask.Date;
                                }
                            }

                        }
                    }
                }
            }
            catch (Exception exception)
            {
                DataHelpers.TrackEvent("Error 086", exception.Message);
                MessageBox.Show(exception.Message, "Message ID:086");
            }
        }

        private void dgSalesPerson_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            // The salesperson is compared with the task's current code only when the combo text is
            // not empty and a new item was added to the selection.
            if (((ComboBox) sender).Text != "" & e.AddedItems.Count > 0)
            {
                SalesPersons item = (SalesPersons) e.AddedItems[0];

                ToDo toDoItem = (ToDo) dgTasks.CurrentItem;

                if (item.VmCode != toDoItem.SalespersonCode)
                {
                    OperationResult result = new NAVService().UpdateToDoSalesPerson(toDoItem.No, item.VmCode);
                    if (!result.Succes)
                    {
                        MessageBox.Show(result.MessageList.First(), "Message ID:087 " + AddIn.Language.Language.Fail);
                    }
                }
            }
        }

        private void dgTasks_BeginningEdit(object sender, DataGridBeginningEditEventArgs e)
        {
            ToDo toDoItem = (ToDo) e.Row.DataContext;
            oldDescription = toDoItem.Description;
        }
    }
}

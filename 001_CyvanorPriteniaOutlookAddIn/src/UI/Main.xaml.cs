/*
 * Handlers in the Main control for four child panels: time registration, tasks, the relations grid
 * and new interactions. Each handler reads values from its panel, checks them, and calls
 * NAVService. It reports each outcome in a MessageBox whose caption carries a "Message ID", then
 * resets or reloads the affected view. The work-type and usage-category combo boxes share two
 * fields, curSelWorkTypeValue and curSelUsageCategoryValueFromWorkType. These let choosing a work
 * type switch the usage category without losing the chosen work type. Creating a document runs
 * ValidateNewInteractionInput, then GetDocumentData (which uses GetCheckedRecipients), then opens
 * the resulting files.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Markup;
using Cyvanor.Pritenia.Outlook.AddIn.Repository;
using Cyvanor.Pritenia.Outlook.AddIn.UI.MainParts;
using Cyvanor.Pritenia.Outlook.AddIn.UI.PopOutWindows;
using Cyvanor.Pritenia.Outlook.AddIn.Utilities;
using Cyvanor.Pritenia.Outlook.Service;
using Cyvanor.Pritenia.Outlook.Service.Factory;
using Cyvanor.Pritenia.Shared.Data;
using Cyvanor.Pritenia.Shared.Data.Helpers;
using Cyvanor.Pritenia.Shared.Data.Model;
using MessageBox = System.Windows.Forms.MessageBox;
using DataHelpers = Cyvanor.Pritenia.Shared.Data.Helpers.Helpers;

namespace Cyvanor.Pritenia.Outlook.AddIn.UI
{
    public partial class Main : UserControl
    {
        /// <summary>
        /// Posts a time registration for the current contact. It needs a contact, at least one of
        /// hours or minutes, a description, a resource, a usage category, a work type and a date. If any of
        /// these is missing, the code falls through to message 024 at the end.
        /// </summary>
        private void TimeRegOK()
        {
            // When called from a non-UI thread, the method reposts itself to the text box's
            // dispatcher and returns, so all control access below runs on the UI thread.
            if (!TimeRegistration.txtHours.Dispatcher.CheckAccess())
            {
                TimeRegistration.txtHours.Dispatcher.BeginInvoke(new SimpleDelegate(TimeRegOK));
                return;
            }

            // Disables OK to block a second submission while this one is handled; each path
            // further down turns it back on.
            TimeRegistration.btnOK.IsEnabled = false;

            if (ContactNo != "")
            {
                // This check fails only when both time fields are empty; a value in either one is
                // enough to continue.
                if (!(TimeRegistration.txtHours.Text == "" && TimeRegistration.txtMinutes.Text == ""))
                {
                    if (TimeRegistration.txtDescription.Text != "" && TimeRegistration.cbResNo.SelectedValue != null &&
                        TimeRegistration.cbUsageTypeCategory.SelectedValue != null &&
                        TimeRegistration.cbWorkTypeCategory.SelectedValue != null &&
                        TimeRegistration.dpTimeReg.SelectedDate != null)
                    {
                        // error becomes 1 after any failed time check. Both fields are checked
                        // even when the first one fails, so two message boxes can appear in a row.
                        int error = 0;
                        int result;
                        if (TimeRegistration.txtMinutes.Text != "")
                        {
                            // For example, "30" parses and passes, "0" or "-5" parses but shows
                            // message 017, and "abc" or "1.5" fails TryParse and shows 018. In
                            // each failing case the field is cleared.
                            if (int.TryParse(TimeRegistration.txtMinutes.Text, out result))
                            {
                                if (result <= 0)
                                {
                                    MessageBox.Show(Cyvanor.Pritenia.Outlook.AddIn.Language.Language.main_Message1,
                                        "Message ID:017 " + Cyvanor.Pritenia.Outlook.AddIn.Language.Language.errorMessage);
                                    TimeRegistration.txtMinutes.Text = "";
                                    error = 1;
                                    TimeRegistration.btnOK.IsEnabled = true;
                                }
                            }
                            else
                            {
                                MessageBox.Show(Cyvanor.Pritenia.Outlook.AddIn.Language.Language.main_errorMessage2,
                                    "Message ID:018 " + Cyvanor.Pritenia.Outlook.AddIn.Language.Language.errorMessage);
                                TimeRegistration.txtMinutes.Text = "";
                                error = 1;
                                TimeRegistration.btnOK.IsEnabled = true;
                            }
                        }

                        // Same checks as for minutes, applied to hours with messages 019 and 020.
                        if (TimeRegistration.txtHours.Text != "")
                        {
                            if (int.TryParse(TimeRegistration.txtHours.Text, out result))
                            {
                                if (result <= 0)
                                {
                                    MessageBox.Show(Cyvanor.Pritenia.Outlook.AddIn.Language.Language.main_ErrorMessage3,
                                        "Message ID:019 " + Cyvanor.Pritenia.Outlook.AddIn.Language.Language.errorMessage);
                                    TimeRegistration.txtHours.Text = "";
                                    error = 1;
                                    TimeRegistration.btnOK.IsEnabled = true;
                                }
                            }
                            else
                            {
                                MessageBox.Show(Cyvanor.Pritenia.Outlook.AddIn.Language.Language.main_errorMessage4,
                                    "Message ID:020 " + Cyvanor.Pritenia.Outlook.AddIn.Language.Language.errorMessage);
                                TimeRegistration.txtHours.Text = "";
                                error = 1;
                                TimeRegistration.btnOK.IsEnabled = true;
                            }
                        }

                        // The selected value is preferred; the typed combo text is used only when
                        // the value's string is empty.
                        var resNo = string.Empty;
                        if (TimeRegistration.cbResNo.SelectedValue != null)
                        {
                            resNo = TimeRegistration.cbResNo.SelectedValue.ToString();
                        }

                        if (String.IsNullOrEmpty(resNo))
                        {
                            resNo = TimeRegistration.cbResNo.Text;
                        }

                        // SelectedValue is already known to be non-null from the guard above, so
                        // this ToString cannot hit null; the Text fallback only applies when the
                        // value's string is empty.
                        var usage = TimeRegistration.cbUsageTypeCategory.SelectedValue.ToString();
                        if (TimeRegistration.cbUsageTypeCategory.SelectedValue != null)
                        {
                            usage = TimeRegistration.cbUsageTypeCategory.SelectedValue.ToString();
                        }

                        if (String.IsNullOrEmpty(usage))
                        {
                            usage = TimeRegistration.cbUsageTypeCategory.Text;
                        }

                        var work = TimeRegistration.cbWorkTypeCategory.SelectedValue.ToString();
                        if (TimeRegistration.cbWorkTypeCategory.SelectedValue != null)
                        {
                            work = TimeRegistration.cbWorkTypeCategory.SelectedValue.ToString();
                        }

                        if (String.IsNullOrEmpty(work))
                        {
                            work = TimeRegistration.cbWorkTypeCategory.Text;
                        }

                        // SelectedIndex -1 (nothing chosen) and 0 both send an empty dimension;
                        // only index 1 and above send the selected value.
                        var dimension = TimeRegistration.cbDimensionValue.SelectedIndex < 1
                            ? ""
                            : TimeRegistration.cbDimensionValue.SelectedValue.ToString();

                        // The cast is safe because SelectedDate was checked for null in the guard
                        // above.
                        var date = (DateTime) TimeRegistration.dpTimeReg.SelectedDate;

                        var prospectNo = ContactNo;

                        // Hours and minutes are passed as the raw text, not the parsed integers;
                        // an empty field is sent as "".
                        var minutes = TimeRegistration.txtMinutes.Text;
                        var hours = TimeRegistration.txtHours.Text;
                        var description = TimeRegistration.txtDescription.Text;

                        // Nothing is posted when a time check failed. The return below still runs
                        // in that case, so message 024 is not added on top of the earlier
                        // messages.
                        if (error == 0)
                        {
                            try
                            {
                                var operationResult = new NAVService().CreateJobJournalLine(resNo, date, prospectNo,
                                    usage, work, description, hours, minutes, dimension);

                                if (operationResult.Succes)
                                {
                                    MessageBox.Show(Cyvanor.Pritenia.Outlook.AddIn.Language.Language.main_ErrorMessage5,
                                        Cyvanor.Pritenia.Outlook.AddIn.Language.Language.msg_information_caption);
                                    // Fields are reset only on success; after a failure the
                                    // entered values stay so the user can correct them.
                                    TimeRegistration.ResetFields();
                                    TimeRegistration.btnOK.IsEnabled = true;
                                    GetDailyMinutes();
                                }
                                else
                                {
                                    TimeRegistration.btnOK.IsEnabled = true;
                                    // Only the first message of the failed result is shown.
                                    MessageBox.Show(operationResult.MessageList.First(),
                                        "Message ID:022 " + Cyvanor.Pritenia.Outlook.AddIn.Language.Language.msg_error_caption);
                                }
                            }
                            catch (Exception exc)
                            {
                                // The button is re-enabled before the error is logged and shown,
                                // so the user can retry.
                                TimeRegistration.btnOK.IsEnabled = true;
                                DataHelpers.TrackEvent("Error 023", exc.Message);
                                MessageBox.Show(exc.Message, "Message ID:023 " + Cyvanor.Pritenia.Outlook.AddIn.Language.Language.msg_error_caption);
                            }
                        }

                        return;
                    }
                }
            }

            // Reached when the contact number is empty, both time fields are empty, or the
            // description, a combo box or the date is missing.
            TimeRegistration.btnOK.IsEnabled = true;
            MessageBox.Show(Cyvanor.Pritenia.Outlook.AddIn.Language.Language.main_ErrorMessage6,
                "Message ID:024 " + Cyvanor.Pritenia.Outlook.AddIn.Language.Language.msg_error_caption);
        }
        /// <summary>
        /// Shortcuts on the relations grid. Ctrl+1, Ctrl+2 and Ctrl+3 (main row or numpad) pass To,
        /// CC and BCC to createMailFromCell. Ctrl+N opens PartCreation, Ctrl+Delete deletes
        /// relations and Ctrl+R edits one. Modifiers are compared with ==, so Ctrl+Shift+1 does
        /// nothing.
        /// </summary>
        private void dgRelations_KeyUp(object sender, KeyEventArgs e)
        {
            if (e.Key == Key.NumPad1 || e.Key == Key.D1)
            {
                if (Keyboard.Modifiers == ModifierKeys.Control)
                {
                    createMailFromCell(Utilities.Utilities.MailDestination.To);
                }
            }

            if (e.Key == Key.NumPad2 || e.Key == Key.D2)
            {
                if (Keyboard.Modifiers == ModifierKeys.Control)
                {
                    createMailFromCell(Utilities.Utilities.MailDestination.CC);
                }
            }

            if (e.Key == Key.NumPad3 || e.Key == Key.D3)
            {
                if (Keyboard.Modifiers == ModifierKeys.Control)
                {
                    createMailFromCell(Utilities.Utilities.MailDestination.BCC);
                }
            }

            if (e.Key == Key.N && Keyboard.Modifiers == ModifierKeys.Control)
            {
                var partCreation = new PartCreation {CurrentMatterNo = ContactNo};
                // ShowDialog blocks until the dialog is closed.
                partCreation.ShowDialog();
            }

            if (e.Key == Key.Delete && Keyboard.Modifiers == ModifierKeys.Control)
            {
                // Each selected relation is deleted with its own service call; a failure shows a
                // message but does not stop the loop.
                foreach (ContactRelations row in MyRelations.dgRelations.SelectedItems)
                {
                    var operationResult = new NAVService().DeleteRelation(row.RelationNo);
                    if (!operationResult.Succes)
                    {
                        MessageBoxResult messageBoxResult = System.Windows.MessageBox.Show(operationResult.MessageList.First(),
                            "Message ID:025 " + Cyvanor.Pritenia.Outlook.AddIn.Language.Language.msg_information_caption, MessageBoxButton.OK,
                            MessageBoxImage.Asterisk);
                    }
                }

                // The grid is reloaded once after the loop, whether or not any deletion failed.
                GetRelationContent(ContactNo, CompanyNo, ContactType);
            }

            if (e.Key == Key.R & Keyboard.Modifiers == ModifierKeys.Control)
            {
                EditRelation();
            }
        }
        private void dgTasks_KeyUp(object sender, KeyEventArgs e)
        {
            if (e.Key == Key.Delete & Keyboard.Modifiers == ModifierKeys.Control)
            {
                CloseTasks();
            }
        }
        private void dgTasks_Sorting(object sender, DataGridSortingEventArgs e)
        {
            // WPF raises Sorting before it applies the new sort, so this records the column sort
            // as it was before the click. If several columns have a direction, the last one in
            // column order wins.
            foreach (DataGridColumn col in MyTasks.dgTasks.Columns)
            {
                if (col.SortDirection.HasValue)
                {
                    tasksSortDirection = col.SortDirection;
                    tasksSortMemberPath = col.SortMemberPath;
                }
            }
        }
        private void btnTimeRegCancel_Click(object sender, RoutedEventArgs e)
        {
            TimeRegistration.ResetFields();
        }
        /// <summary>
        /// Rebuilds the work-type list whenever the usage category changes. An empty
        /// curSelUsageCategoryValueFromWorkType means the user changed the category directly. A
        /// non-empty value means cbWorkType_SelectionChanged set the category to match a chosen
        /// work type.
        /// </summary>
        private void cbUsageTypeCategory_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            var usageType = (ComboBox) sender;
            if (String.IsNullOrEmpty(curSelUsageCategoryValueFromWorkType))
            {
                curSelWorkTypeValue = "";
                // With no selection or the first entry, every work type in
                // NAVServiceRepository.WorkTypes is offered and the selection goes back to the
                // leading entry.
                if (usageType.SelectedIndex == -1 || usageType.SelectedIndex == 0)
                {
                    TimeRegistration.cbWorkTypeCategory.IsEnabled = true;
                    TimeRegistration.cbWorkTypeCategory.DisplayMemberPath = "DmDescription";
                    TimeRegistration.cbWorkTypeCategory.SelectedValuePath = "VmPhaseCode";
                    var filterList = new List<WorkTypes>();
                    // Each rebuilt list starts with a "choose" entry whose VmPhaseCode is empty,
                    // so index 0 is never a real work type.
                    filterList.Add(new WorkTypes {DmDescription = Cyvanor.Pritenia.Outlook.AddIn.Language.Language.ChooseWithDots, VmPhaseCode = ""});
                    filterList.AddRange(NAVServiceRepository.WorkTypes);
                    TimeRegistration.cbWorkTypeCategory.ItemsSource = filterList;
                    TimeRegistration.cbWorkTypeCategory.SelectedIndex = 0;
                }
                else
                {
                    // The current work type is captured before ItemsSource is replaced, so it can
                    // be selected again by value in the new list.
                    if (TimeRegistration.cbWorkTypeCategory.SelectedIndex > 0)
                    {
                        curSelWorkTypeValue = TimeRegistration.cbWorkTypeCategory.SelectedValue.ToString();
                    }

                    TimeRegistration.cbWorkTypeCategory.IsEnabled = true;
                    TimeRegistration.cbWorkTypeCategory.DisplayMemberPath = "DmDescription";
                    TimeRegistration.cbWorkTypeCategory.SelectedValuePath = "VmPhaseCode";
                    var filterList = new List<WorkTypes>();
                    filterList.Add(new WorkTypes {DmDescription = Cyvanor.Pritenia.Outlook.AddIn.Language.Language.ChooseWithDots, VmPhaseCode = ""});
                    // A null SelectedValue falls back to the full list. A value whose string is
                    // empty leaves only the leading "choose" entry.
                    if (TimeRegistration.cbUsageTypeCategory.SelectedValue != null)
                    {
                        if (!String.IsNullOrEmpty(TimeRegistration.cbUsageTypeCategory.SelectedValue.ToString()))
                        {
                            filterList.AddRange(
                                NAVServiceRepository.GetWorkTypes(TimeRegistration.cbUsageTypeCategory.SelectedValue
                                    .ToString()));
                        }
                    }
                    else
                    {
                        filterList.AddRange(NAVServiceRepository.WorkTypes);
                    }

                    TimeRegistration.cbWorkTypeCategory.ItemsSource = filterList;
                    if (String.IsNullOrEmpty(curSelWorkTypeValue))
                    {
                        TimeRegistration.cbWorkTypeCategory.SelectedIndex = 0;
                    }
                    else
                    {
                        // The old work type is selected again by value. If it is missing from the
                        // filtered list, SelectedIndex becomes -1 and is set back to 0. For
                        // example, a work type from another category drops back to the "choose"
                        // entry.
                        TimeRegistration.cbWorkTypeCategory.SelectedValue = curSelWorkTypeValue;
                        if (TimeRegistration.cbWorkTypeCategory.SelectedIndex == -1)
                        {
                            TimeRegistration.cbWorkTypeCategory.SelectedIndex = 0;
                        }
                    }
                }
            }
            else
            {
                // This branch runs when the change came from picking a work type; the list is
                // filtered by that work type's category, not by SelectedValue.
                if (TimeRegistration.cbWorkTypeCategory.SelectedIndex > 0)
                {
                    curSelWorkTypeValue = TimeRegistration.cbWorkTypeCategory.SelectedValue.ToString();
                }

                TimeRegistration.cbWorkTypeCategory.IsEnabled = true;
                TimeRegistration.cbWorkTypeCategory.DisplayMemberPath = "DmDescription";
                TimeRegistration.cbWorkTypeCategory.SelectedValuePath = "VmPhaseCode";
                var filterList = new List<WorkTypes>();
                filterList.Add(new WorkTypes {DmDescription = Cyvanor.Pritenia.Outlook.AddIn.Language.Language.ChooseWithDots, VmPhaseCode = ""});
                if (!String.IsNullOrEmpty(curSelUsageCategoryValueFromWorkType))
                {
                    filterList.AddRange(NAVServiceRepository.GetWorkTypes(curSelUsageCategoryValueFromWorkType));
                }

                TimeRegistration.cbWorkTypeCategory.ItemsSource = filterList;
                if (String.IsNullOrEmpty(curSelWorkTypeValue))
                {
                    TimeRegistration.cbWorkTypeCategory.SelectedIndex = 0;
                }
                else
                {
                    TimeRegistration.cbWorkTypeCategory.SelectedValue = curSelWorkTypeValue;
                }

                // Clearing the field makes the next category change behave like a direct user
                // change again.
                curSelUsageCategoryValueFromWorkType = "";
            }
        }
        private void cbWorkType_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            var workType = (ComboBox) sender;
            // Ignores an empty selection and the "choose" entry at index 0.
            if (workType.SelectedValue != null && workType.SelectedIndex > 0)
            {
                var workTypes = (WorkTypes) workType.SelectedItem;
                curSelWorkTypeValue = workType.SelectedValue.ToString();
                // When the work type belongs to a different category, the field is set before the
                // category is selected. The usage handler then takes its second branch and keeps
                // this work type. For example, picking a work type with category "X" while "Y" is
                // shown stores "X", selects "X", and refilters while reselecting
                // curSelWorkTypeValue. When the categories already match, nothing is refiltered.
                if (TimeRegistration.cbUsageTypeCategory.SelectedValue?.ToString() != workTypes.UsageCategoryCode)
                {
                    curSelUsageCategoryValueFromWorkType = workTypes.UsageCategoryCode;
                    TimeRegistration.cbUsageTypeCategory.SelectedValue = workTypes.UsageCategoryCode;
                }
            }
        }
        private void cmiDelTask_Click(object sender, RoutedEventArgs e)
        {
            // Saves the sort direction of the first displayed column across CloseTasks, then
            // restores it and refreshes the grid.
            var sortDirection = MyTasks.dgTasks.ColumnFromDisplayIndex(0).SortDirection;
            CloseTasks();

            MyTasks.dgTasks.ColumnFromDisplayIndex(0).SortDirection = sortDirection;
            MyTasks.dgTasks.Items.Refresh();
            // The tracked row indices are cleared because they no longer match the refreshed rows.
            myselectedIndex.Clear();
        }
        private void dgTasks_Selection(object sender, SelectedCellsChangedEventArgs e)
        {
            // IndexOf returns -1 when CurrentItem is null or not among Items, and that -1 is then
            // stored like any other index.
            int index = MyTasks.dgTasks.Items.IndexOf(MyTasks.dgTasks.CurrentItem);
            // With Ctrl held, the current row index is toggled; without it, the list holds only
            // the current row. For example, click row 2, Ctrl-click 5, Ctrl-click 2 gives [5].
            if (Keyboard.IsKeyDown(Key.LeftCtrl) || Keyboard.IsKeyDown(Key.RightCtrl))
            {
                if (myselectedIndex.Contains(index))
                {
                    myselectedIndex.Remove(index);
                }
                else
                {
                    myselectedIndex.Add(index);
                }
            }
            else
            {
                myselectedIndex.Clear();
                myselectedIndex.Add(index);
            }
        }
        private void btnCreateTask_Click(object sender, RoutedEventArgs e)
        {
            CreateTask();
        }
        private void CreateTask()
        {
            if (!MyTasks.cbSalesPerson.Dispatcher.CheckAccess())
            {
                MyTasks.cbSalesPerson.Dispatcher.BeginInvoke(new SimpleDelegate(CreateTask));
            }

            try
            {
                // ToUpper on both sides makes the archived contact-type match case-insensitive.
                if (PriteniaSetupRepository.PriteniaSetup.ArchivedJobContactType.ToUpper() ==
                    ContactType.ToUpper())
                {
                    System.Windows.MessageBox.Show(Cyvanor.Pritenia.Outlook.AddIn.Language.Language.ArchivedMatterErrorTask,
                        "Message ID:026 " + Cyvanor.Pritenia.Outlook.AddIn.Language.Language.priteniaErrorMessage, MessageBoxButton.OK,
                        MessageBoxImage.Hand);
                    return;
                }

                // The non-short-circuit | evaluates both checks, but one message covers either a
                // missing salesperson or a missing description.
                if (string.IsNullOrEmpty(MyTasks.cbSalesPerson.Text) | string.IsNullOrEmpty(MyTasks.txtDescription.Text))
                {
                    MessageBox.Show(Cyvanor.Pritenia.Outlook.AddIn.Language.Language.main_ErrorMessage7,
                        "Message ID:027 " + Cyvanor.Pritenia.Outlook.AddIn.Language.Language.msg_error_caption);
                    return;
                }

                if (MyTasks.dpTaskDate.SelectedDate == null)
                {
                    MessageBox.Show(Cyvanor.Pritenia.Outlook.AddIn.Language.Language.main_ErrorMessage8,
                        "Message ID:028 " + Cyvanor.Pritenia.Outlook.AddIn.Language.Language.msg_error_caption);
                    return;
                }

                var interactedWithContactNo = ContactNo;
                var salesCode = string.Empty;
                if (MyTasks.cbSalesPerson.SelectedValue != null)
                {
                    salesCode = MyTasks.cbSalesPerson.SelectedValue.ToString();
                }

                // Falls back to the typed salesperson text when no value is selected or its string
                // is empty.
                if (String.IsNullOrEmpty(salesCode))
                {
                    salesCode = MyTasks.cbSalesPerson.Text;
                }

                var taskDate = (DateTime) MyTasks.dpTaskDate.SelectedDate;
                // interactedWithContactNo is passed by ref, so CreateShortTask can change it. The
                // possibly updated number is what GetTodoContent reloads below.
                new NAVService().CreateShortTask(ref interactedWithContactNo, salesCode, MyTasks.txtDescription.Text,
                    Utilities.Utilities.FormatDate(taskDate));

                GetTodoContent(interactedWithContactNo);
                MyTasks.txtDescription.Text = string.Empty;
                MyTasks.cbSalesPerson.SelectedIndex = -1;
                // After a task is created, the description and salesperson are cleared and the
                // date returns to today for the next entry.
                MyTasks.dpTaskDate.SelectedDate = DateTime.Now;
            }
            catch (Exception exc)
            {
                DataHelpers.TrackEvent("Error 0292", exc.Message);
                MessageBox.Show(exc.Message,
                    "Message ID:0292 " + Cyvanor.Pritenia.Outlook.AddIn.Language.Language.msg_error_caption);
            }
        }
        private void btnCreateDoc_Click(object sender, RoutedEventArgs e)
        {
            // ValidateNewInteractionInput shows its own messages, so a failure here just returns.
            var validationOperationResult = ValidateNewInteractionInput(out var showTimeReg, out var defaultTimeHour,
                out var defaultTimeMin, out var interactionTemplate,
                out var contactFolder, out var signer, out var subject);

            if (!validationOperationResult.Succes)
            {
                return;
            }

            var operationResult = GetDocumentData(interactionTemplate,
                contactFolder, signer, subject,
                out var templateFileName, out var endFilename, out var mergeData, out bool merge,
                out var documentJournalLineNo);

            if (operationResult.Succes)
            {
                try
                {
                    var beforeMerge =
                        ((DocumentTemplate) NewInteraction.cbInteractionType.SelectedItem)
                        .RunMacroBeforeMerge;
                    var afterMerge =
                        ((DocumentTemplate) NewInteraction.cbInteractionType.SelectedItem)
                        .RunMacroAfterMerge;
                    var templateDocument =
                        ((DocumentTemplate) NewInteraction.cbInteractionType.SelectedItem)
                        .TemplateDocument;

                    var d = new Documents();
                    // endFilename can hold several paths separated by ';'. When the first two
                    // parts are equal, only the first is opened; otherwise every part is opened.
                    // For example, "a.docx;a.docx" opens a.docx once, while "a.docx;b.pdf" opens
                    // both.
                    if (endFilename.Split(';').Length > 1)
                    {
                        var split = endFilename.Split(';');
                        if (split[0] == split[1])
                        {
                            Documents.OpenFile(split[0]);
                        }
                        else
                        {
                            foreach (var s in split)
                            {
                                Documents.OpenFile(s);
                            }
                        }
                    }
                    else
                    {
                        Documents.OpenFile(endFilename);
                    }

                    // The input is reset only after the files were opened without an exception.
                    ResetNewInteractionInput(showTimeReg, defaultTimeHour, defaultTimeMin);
                }
                catch (Exception exc)
                {
                    DataHelpers.TrackEvent("Error 4532", exc.Message);
                    MessageBox.Show(exc.Message + " - Error:4532",
                        Cyvanor.Pritenia.Outlook.AddIn.Language.Language.msg_error_caption);
                }
            }
            else
            {
                // Only the first message of the failed result is shown.
                MessageBox.Show(operationResult.MessageList.First(),
                    Cyvanor.Pritenia.Outlook.AddIn.Language.Language.msg_error_caption + " - Error:8745");
            }
        }

        /// <summary>
        /// Collects the checked recipients and asks NAVService for either a mail or a merge
        /// document. All outputs start empty or false, and any exception becomes a failed result
        /// holding the exception message.
        /// </summary>
        private OperationResult GetDocumentData(string templateCode, string contactFolder, string signer,
            string subject,
            out string templateFilename, out string endFilename, out string mergeData, out bool merge,
            out string documentJournalLineNo)
        {
            var operationResult = new OperationResult();
            templateFilename = string.Empty;
            endFilename = string.Empty;
            mergeData = string.Empty;
            documentJournalLineNo = string.Empty;
            merge = false;
            var fileType = ((DocumentTemplate) NewInteraction.cbInteractionType.SelectedItem)
                .FileType;
            try
            {
                // The returned sequence is a deferred query, so Count and Select below each read
                // the list box items again.
                var recipients = GetCheckedRecipients();

                // merge is true only when exactly one recipient is checked.
                merge = recipients.Count() == 1;

                string attentionNo = "";
                // Tags are joined with ';'. For example, tags "10" and "12" give "10;12", and an
                // empty list gives "0".
                var recipientTags = recipients.Select(i => i.Tag.ToString()).ToList();
                if (recipientTags.Count == 0)
                {
                    attentionNo = "0";
                }
                else
                {
                    attentionNo = string.Join(";", recipientTags);
                }

                var service = new NAVService();
                // The "Outlook" file type goes to CreateMail, which returns the template file name
                // and merge data. Every other type goes to GetMergeDataDocument, which also
                // returns the end file name and the journal line number.
                if (fileType == "Outlook")
                {
                    service.CreateMail(ContactNo, templateCode, attentionNo, subject, signer, out templateFilename,
                        out mergeData);
                }
                else
                {
                    service.GetMergeDataDocument(ContactNo, templateCode, attentionNo, subject, contactFolder, signer,
                        out endFilename,
                        out templateFilename, out mergeData, out documentJournalLineNo);
                }
            }
            catch (Exception e)
            {
                operationResult.Succes = false;
                operationResult.AddMessage(e.Message);
                // The exception is logged and turned into a result message, so the caller decides
                // how to show it.
                DataHelpers.TrackEvent("Error 516", e.Message);
            }

            return operationResult;
        }

        private IEnumerable<RelationCheckBoxItem> GetCheckedRecipients()
        {
            // Where is deferred, so the query reflects the list box items at the moment it is
            // enumerated.
            var recipients = NewInteraction.lbRecipients.Items.Cast<RelationCheckBoxItem>()
                .Where(item => item.IsChecked == true);
            // When nothing is checked, a checked item tagged with the current search item's
            // MatterId is added to the list box itself. It stays there afterwards, already
            // checked.
            if (recipients.Count() == 0)
            {
                var relationCheckBoxItem = new RelationCheckBoxItem();
                relationCheckBoxItem.IsChecked = true;
                relationCheckBoxItem.AttentionNo = "";
                relationCheckBoxItem.RelationType = "";
                relationCheckBoxItem.Tag = _currentSelectedSearchItem.MatterId;
                NewInteraction.lbRecipients.Items.Add(relationCheckBoxItem);
                recipients = NewInteraction.lbRecipients.Items.Cast<RelationCheckBoxItem>()
                    .Where(item => item.IsChecked == true);
            }

            return recipients;
        }

        /// <summary>
        /// Runs all four checks without stopping early, so one click can show several messages. The
        /// out values are filled from the controls only when every check passes; otherwise they
        /// stay empty or false.
        /// </summary>
        private OperationResult ValidateNewInteractionInput(out bool showTimeReg,
            out string defaultTimeHour,
            out string defaultTimeMin,
            out string interactionTemplate,
            out string contactFolder,
            out string signer,
            out string subject)
        {
            var operationResult = new OperationResult();

            if (NewInteraction.cbInteractionType.SelectedValue == null)
            {
                MessageBox.Show(Cyvanor.Pritenia.Outlook.AddIn.Language.Language.main_ErrorMessage9,
                    "Message ID:030 " + Cyvanor.Pritenia.Outlook.AddIn.Language.Language.msg_information_caption);
                operationResult.Succes = false;
            }

            if (NewInteraction.cbFolder.SelectedValue == null || string.IsNullOrEmpty(NewInteraction.cbFolder.Text))
            {
                MessageBox.Show(Cyvanor.Pritenia.Outlook.AddIn.Language.Language.EmptyInteractionFolder,
                    "Message ID:031 " + Cyvanor.Pritenia.Outlook.AddIn.Language.Language.msg_information_caption);
                operationResult.Succes = false;
            }

            // A subject is required only while the subject box is enabled.
            if (NewInteraction.txtInteractionSubject.IsEnabled)
            {
                if (NewInteraction.txtInteractionSubject.Text == string.Empty)
                {
                    MessageBox.Show(Cyvanor.Pritenia.Outlook.AddIn.Language.Language.main_ErrorMessage15,
                        "Message ID:032 " + Cyvanor.Pritenia.Outlook.AddIn.Language.Language.msg_information_caption);
                    operationResult.Succes = false;
                }
            }

            if (NewInteraction.cbDocSigner.SelectedValue == null)
            {
                MessageBox.Show(Cyvanor.Pritenia.Outlook.AddIn.Language.Language.main_ErrorMessage10,
                    "Message ID:033 " + Cyvanor.Pritenia.Outlook.AddIn.Language.Language.msg_information_caption);
                operationResult.Succes = false;
            }

            showTimeReg = false;
            defaultTimeHour = string.Empty;
            defaultTimeMin = string.Empty;
            interactionTemplate = string.Empty;
            contactFolder = string.Empty;
            signer = string.Empty;
            subject = string.Empty;

            if (operationResult.Succes)
            {
                defaultTimeHour = ((DocumentTemplate) NewInteraction.cbInteractionType.SelectedItem)
                    .DefaultTimeHour;
                defaultTimeMin = ((DocumentTemplate) NewInteraction.cbInteractionType.SelectedItem)
                    .DefaultTimeMin;

                // The non-short-circuit | means a default hour or a default minute alone is enough
                // to turn on the time registration.
                if (!string.IsNullOrEmpty(defaultTimeHour) | !string.IsNullOrEmpty(defaultTimeMin))
                {
                    showTimeReg = true;
                }

                interactionTemplate = ((DocumentTemplate) NewInteraction.cbInteractionType.SelectedItem).Code;
                // Falls back to the typed combo text when the selected template has no Code.
                if (string.IsNullOrEmpty(interactionTemplate) & !string.IsNullOrEmpty(NewInteraction.cbInteractionType.Text))
                {
                    interactionTemplate = NewInteraction.cbInteractionType.Text;
                }

                if (NewInteraction.cbFolder.SelectedValue != null)
                {
                    contactFolder = NewInteraction.cbFolder.SelectedValue.ToString();
                }

                if (string.IsNullOrEmpty(contactFolder) & !string.IsNullOrEmpty(NewInteraction.cbFolder.Text))
                {
                    contactFolder = NewInteraction.cbFolder.Text;
                }

                // SelectedValue is known to be non-null here, because a null value would have
                // failed the signer check above.
                signer = NewInteraction.cbDocSigner.SelectedValue.ToString();
                if (string.IsNullOrEmpty(signer) & !string.IsNullOrEmpty(NewInteraction.cbDocSigner.Text))
                {
                    signer = NewInteraction.cbDocSigner.Text;
                }

                if (NewInteraction.txtInteractionSubject.ToString() != null)
                {
                    subject = NewInteraction.txtInteractionSubject.Text.ToString();
                }


                // The chosen signer is also stored in the Signer member.
                Signer = signer;
            }

            return operationResult;
        }
    }
}

/*
 * Drives a window where the user picks a report, an employee, a client or matter and a date range,
 * then fetches the report as a PDF and opens it. The constructor fills the report and employee
 * combo boxes. Choosing a report sets which record type the contact search keeps and enables or
 * disables the date pickers. Pressing Return in the contact box searches matters and fills the box
 * with formatted entries. btnShow_Click validates the choices, takes the matter number from the
 * text before the first colon, requests the report and writes the decoded file to a temporary
 * folder before opening it.
 */
using Cyvanor.Pritenia.Outlook.AddIn.Repository;
using Cyvanor.Pritenia.Outlook.Service;
using Cyvanor.Pritenia.Shared.Data;
using Cyvanor.Pritenia.Shared.Data.Helpers;
using Cyvanor.Pritenia.Shared.Data.Model;
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Windows.Input;
using Lang = Cyvanor.Pritenia.Outlook.AddIn.Language.Language;
using DataHelpers = Cyvanor.Pritenia.Shared.Data.Helpers.Helpers;

namespace Cyvanor.Pritenia.Outlook.AddIn.UI.PopOutWindows
{
    /// <summary>
    /// Interaction logic for ShowReport.xaml
    /// </summary>
    public partial class ShowReport
    {
        /// <summary>
        /// Placeholder text used to detect that no real client or matter was chosen; btnShow_Click
        /// rejects any matter number that contains it.
        /// </summary>
        internal string defaultInitValue = Lang.ChooseWithDots;
        /// <summary>
        /// Stays null until a report whose RecordType is "Job" or "Client" is selected. The contact
        /// search refuses to run while it is null and uses its value to pick which contact type to
        /// keep.
        /// </summary>
        private Record_Type? ReportRecortClientMatterType;

        public ShowReport()
        {
            InitializeComponent();

            // Setting the window Language to the current culture's tag makes WPF format dates and
            // numbers in bound controls by the user's regional settings instead of the default
            // en-US.
            Language = System.Windows.Markup.XmlLanguage.GetLanguage(System.Globalization.CultureInfo.CurrentCulture.IetfLanguageTag);

            #region Reporting

            // The report list is loaded for the current Windows account name, and index 0 is
            // selected straight away so a report is chosen by default.
            var repository = new ReportRepository(System.Security.Principal.WindowsIdentity.GetCurrent().Name.ToString());

            cbReport.ItemsSource = repository.ReportList;
            cbReport.SelectedValuePath = "ReportId";
            cbReport.DisplayMemberPath = "ReportName";
            cbReport.SelectedIndex = 0;

            var service = new NAVService();
            var lstEmployee = new List<SalesPersons>();

            // The first employee entry has an empty VmCode, so leaving it selected yields an empty
            // resource number, which the EmployeeMandatory check rejects.
            lstEmployee.Add(new SalesPersons { VmCode = "", DmDescription = Lang.ChooseWithDots });
            lstEmployee.AddRange(service.GetSalespersons());

            cbEmployee.ItemsSource = lstEmployee;
            cbEmployee.SelectedValuePath = "VmCode";
            cbEmployee.DisplayMemberPath = "DmDescription";
            cbEmployee.SelectedIndex = 0;

            #endregion Reporting
        }

        private void btnClose_Click(object sender, System.Windows.RoutedEventArgs e)
        {
            Close();
        }

        private void btnReset_Click(object sender, System.Windows.RoutedEventArgs e)
        {
            // Restores the same state as after construction: first report, placeholder employee,
            // an empty contact box with no search results, and no dates, which btnShow_Click then
            // treats as DateTime's default value.
            cbReport.SelectedIndex = 0;
            cbContactNo.Items.Clear();
            cbContactNo.Text = string.Empty;
            cbEmployee.SelectedIndex = 0;
            dpFromDate.SelectedDate = null;
            dpToDate.SelectedDate = null;
        }

        private void btnShow_Click(object sender, System.Windows.RoutedEventArgs e)
        {
            ReportList selectedReport;

            if (cbReport.SelectedValue != null)
            {
                selectedReport = (ReportList)cbReport.SelectedItem;
            }
            else
            {
                System.Windows.MessageBox.Show(Lang.SelectReport,
                                        "Message ID:104 " + Lang.msg_information_caption,
                                        System.Windows.MessageBoxButton.OK,
                                        System.Windows.MessageBoxImage.Information);
                return;
            }

            // Both dates default to DateTime.MinValue and are passed to GetReport as such when the
            // report does not use the date filter or a picker is left empty.
            var _fromDate = new DateTime();
            var _toDate = new DateTime();

            if (selectedReport.UseDateFilter)
            {
                if (dpToDate.SelectedDate.HasValue)
                {
                    _toDate = dpToDate.SelectedDate.Value;
                }

                if (dpFromDate.SelectedDate.HasValue)
                {
                    _fromDate = dpFromDate.SelectedDate.Value;
                }

                // Rejects a range whose start lies at least one whole day after its end: from the
                // 10th to the 9th gives Days 1 and stops, while the same day gives 0 and passes.
                // With only the from date picked, the to date stays MinValue, so the difference is
                // positive and the range is rejected.
                if ((_fromDate - _toDate).Days > 0)
                {
                    System.Windows.MessageBox.Show(Lang.ShowReport_ErrorMessage1, "Message ID:105 " + Lang.msg_information_caption, System.Windows.MessageBoxButton.OK, System.Windows.MessageBoxImage.Information);
                    return;
                }
            }

            if (selectedReport.EmployeeMandatory)
            {
                if (cbEmployee.SelectedValue == null || string.IsNullOrEmpty(cbEmployee.SelectedValue.ToString()))
                {
                    System.Windows.MessageBox.Show(Lang.SelectEmployee, "Message ID:106 " + Lang.msg_information_caption, System.Windows.MessageBoxButton.OK, System.Windows.MessageBoxImage.Information);
                    return;
                }
            }

            // When the report does not require an employee, this is an empty string while the
            // placeholder employee is selected.
            var resourceNo = cbEmployee.SelectedValue.ToString();

            if (selectedReport.ContactMandatory && cbContactNo.SelectedValue == null)
            {
                System.Windows.MessageBox.Show(Lang.ChooseClientOrMatter, "Message ID:107 " + Lang.msg_information_caption, System.Windows.MessageBoxButton.OK, System.Windows.MessageBoxImage.Information);
                return;
            }

            // For a box text such as "M100: Name (C1-Client)" this yields "M100".
            string _matterNo = GetMatterNo();

            // These three texts are the placeholders the contact search puts into the box, so any
            // of them here means no actual matter was picked.
            if (_matterNo.Contains(defaultInitValue)
                || cbContactNo.Text == Lang.nothingFound
                || cbContactNo.Text.EndsWith(Lang.ChooseWithDash))
            {
                System.Windows.MessageBox.Show(Lang.ChooseClientOrMatter, "Message ID:108 " + Lang.msg_information_caption
                                        , System.Windows.MessageBoxButton.OK
                                        , System.Windows.MessageBoxImage.Information);
                return;
            }

            //Define ref params for reports

            string validationString = "";
            string b64File = "";

            /* Get Report */
            var result = NAVServiceRepository.NAVService.GetReport(selectedReport.ReportId, _matterNo, _fromDate, _toDate, resourceNo, ref validationString, ref b64File);

            if (result.Succes)
            {
                if (b64File == "")
                {
                    System.Windows.MessageBox.Show(Lang.ShowReport_ErrorMessage2, "Message ID:1091"
                                           , System.Windows.MessageBoxButton.OK
                                           , System.Windows.MessageBoxImage.Information);
                    return;
                }

                string folderPath = System.Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData)
                     + "\\PriteniaOutlookReportTemp";

                if (!Directory.Exists(folderPath))
                {
                    Directory.CreateDirectory(folderPath);
                }

                byte[] data = Convert.FromBase64String(b64File);
                var newGuid = Guid.NewGuid();

                // validationString is reused to hold the file name, a new GUID with a .pdf
                // extension, so each report gets its own file and earlier ones are not
                // overwritten.
                validationString = @"\" + newGuid + ".pdf";

                // Trailing zero bytes are trimmed before writing, and the resulting path is passed
                // to Process.Start to open the file.
                File.WriteAllBytes(folderPath + validationString, cleanFile(data));
                Process.Start(folderPath + validationString);
            }
            else
            {
                System.Windows.MessageBox.Show(Lang.ShowReport_ErrorMessage2 + Environment.NewLine + result.MessageList.First(), "Message ID:109 " + Lang.msg_error_caption
                                        , System.Windows.MessageBoxButton.OK
                                        , System.Windows.MessageBoxImage.Information);
                return;
            }
        }

        /// <summary>
        /// Scans back from the last byte while bytes are zero, then copies the prefix up to the
        /// last non-zero byte; for {1, 2, 0, 0} it returns {1, 2}. When every byte is zero or the
        /// array is empty, the index reaches -1, the out-of-range read is caught and ends the scan,
        /// and an empty array is returned.
        /// </summary>
        private byte[] cleanFile(byte[] rawFile)
        {
            /* Trim trailing zero bytes */
            int i = rawFile.Length - 1;
            byte[] CleanedFile = new byte[1 + i];

            try
            {
                while (rawFile[i] == 0)
                    --i;
            }
            catch
            {
            }

            Array.Copy(rawFile, CleanedFile, i + 1);
            return CleanedFile;
        }

        /// <summary>
        /// Return with a non-empty box runs the search; any other key only toggles the hint text,
        /// which shows the default hint while the box is empty.
        /// </summary>
        private void cbContactNo_KeyUp(object sender, KeyEventArgs e)
        {
            try
            {
                if (e.Key == System.Windows.Input.Key.Return & !string.IsNullOrEmpty(cbContactNo.Text))
                {
                    // Texts of one or two characters get a warning, but execution goes on to the
                    // report-type check and skips the search below, which needs at least three
                    // characters.
                    if (cbContactNo.Text.Length <= 2)
                    {
                        System.Windows.Forms.MessageBox.Show(Lang.formRegionMain_ErrorMessage1
                                                , "Message ID:110 " + Lang.msg_information_caption
                                                , System.Windows.Forms.MessageBoxButtons.OK
                                                , System.Windows.Forms.MessageBoxIcon.Hand);
                    }

                    if (!this.ReportRecortClientMatterType.HasValue)
                    {
                        System.Windows.Forms.MessageBox.Show(Lang.PleaseChooseReport
                                                , Lang.priteniaErrorMessage
                                                , System.Windows.Forms.MessageBoxButtons.OK
                                                , System.Windows.Forms.MessageBoxIcon.Hand);
                        return;
                    }

                    if (cbContactNo.Text.Length >= 3)
                    {
                        // The search text is upper-cased and sent with the job and archived-job
                        // contact types from the setup. The results are then narrowed to the
                        // contact type that matches the selected report's record type.
                        var result = NAVServiceRepository.NAVService.SearchMatter(
                                                    cbContactNo.Text.ToUpper(),
                                                    false,
                                                    PriteniaSetupRepository.PriteniaSetup.JobContactType,
                                                    PriteniaSetupRepository.PriteniaSetup.ArchivedJobContactType);

                        SearchResult[] contactList = null;

                        switch (this.ReportRecortClientMatterType.Value)
                        {
                            case Record_Type.JOB:
                                contactList = result.Where(o => o.ContactType == PriteniaSetupRepository.PriteniaSetup.JobContactType).ToArray();
                                break;

                            case Record_Type.CLIENT:
                                contactList = result.Where(o => o.ContactType == PriteniaSetupRepository.PriteniaSetup.ClientContactType).ToArray();
                                break;
                        }

                        if (contactList.Count() == 1)
                        {
                            cbContactNo.Items.Clear();
                            // A single match is shown as "MatterId: MatterName
                            // (ClientNo-ClientName)" and selected, which puts that text in the box
                            // so GetMatterNo can read the id before the colon.
                            cbContactNo.Items.Add(contactList[0].MatterId + ": " + contactList[0].MatterName + " (" + contactList[0].ClientNo + "-" + contactList[0].ClientName + ")");
                            cbContactNo.SelectedIndex = 0;
                        }
                        else if (contactList.Count() > 1)
                        {
                            cbContactNo.Items.Clear();
                            // With several matches, the first entry is the typed text plus the
                            // choose marker and is selected, so the user must pick a later entry;
                            // blocked matches are left out of the list.
                            cbContactNo.Items.Add(cbContactNo.Text + Lang.ChooseWithDash);
                            foreach (var contact in contactList)
                            {
                                if (!contact.Blocked) cbContactNo.Items.Add(contact.MatterId + ": " + contact.MatterName + " (" + contact.ClientNo + "-" + contact.ClientName + ")");
                            }
                            cbContactNo.SelectedIndex = 0;
                        }
                        else
                        {
                            cbContactNo.Items.Clear();
                            cbContactNo.Items.Add(Lang.nothingFound);
                            cbContactNo.SelectedIndex = 0;
                        }
                    }

                    if (cbContactNo.Text.Length == 0)
                    {
                        cbContactNo.Items.Clear();
                    }
                }
                else
                {
                    if (cbContactNo.Text.Length == 0)
                    {
                        SearchBoxText.Text = Lang.formRegionMain_DefaultJobNotext;
                    }
                    else
                    {
                        SearchBoxText.Text = "";
                    }
                }
            }
            catch (Exception ex)
            {
                // Errors are tracked, logged with the stack trace and shown to the user, so a
                // failed search leaves the window open.
                DataHelpers.TrackEvent("Error 111", ex.Message);
                Utilities.Logging.Error(ex.Message + ex.StackTrace);
                System.Windows.Forms.MessageBox.Show(Lang.formRegionMain_ErrorMessage2 + ex.Message
                                        , "Message ID:111 " + Lang.priteniaErrorMessage
                                        , System.Windows.Forms.MessageBoxButtons.OK
                                        , System.Windows.Forms.MessageBoxIcon.Hand);
            }
        }

        private void cbContactNo_SelectionChanged(object sender, System.Windows.Controls.SelectionChangedEventArgs e)
        {
            var selectedCbx = (System.Windows.Controls.ComboBox)sender;
            if (selectedCbx.SelectedItem != null)
            {
                // Copies the chosen entry into the editable text, because btnShow_Click and
                // GetMatterNo read Text rather than the selected item.
                cbContactNo.Text = selectedCbx.SelectedItem.ToString();
            }
        }

        private string GetMatterNo()
        {
            string result;

            // Only the first colon counts; text without a colon, such as a typed number, is
            // returned whole.
            if (cbContactNo.Text.IndexOf(':') != -1)
            {
                result = cbContactNo.Text.Substring(0, cbContactNo.Text.IndexOf(':'));
            }
            else
            {
                result = cbContactNo.Text;
            }

            return result;
        }

        private void cbReport_SelectionChanged(object sender, System.Windows.Controls.SelectionChangedEventArgs e)
        {
            var cb = (System.Windows.Controls.ComboBox)sender;
            var selectedReport = (ReportList)cb.SelectedItem;

            // Both pickers follow the report's UseDateFilter flag; their values are kept while
            // disabled, but btnShow_Click ignores them.
            dpFromDate.IsEnabled = selectedReport.UseDateFilter;
            dpToDate.IsEnabled = selectedReport.UseDateFilter;

            // Any RecordType other than "Job" or "Client" leaves the previous record type in place
            // rather than clearing it.
            if (selectedReport.RecordType == "Job")
            {
                ReportRecortClientMatterType = Record_Type.JOB;
            }
            else if (selectedReport.RecordType == "Client")
            {
                ReportRecortClientMatterType = Record_Type.CLIENT;
            }
        }

        private void Window_Loaded(object sender, System.Windows.RoutedEventArgs e)
        {
            // The hint is set at load so the empty contact box shows it before any key is pressed.
            SearchBoxText.Text = Lang.formRegionMain_DefaultJobNotext;
        }
    }
}

/*
 * Code-behind for a time registration form. ResetFields restores defaults from the Outlook setup
 * and loads work types and dimension values from NAVService. Work types are fetched for whichever
 * usage category ends up selected, so the category has to be set first. The dimension combo is
 * shown only when a default dimension exists and values are available, and the grid rows below it
 * move to match. Pasted text is limited to 250 characters, and focusing an empty description runs
 * a client language check for the main contact.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using Cyvanor.Pritenia.Outlook.AddIn.Language;
using Cyvanor.Pritenia.Shared.Data.Model;
using Cyvanor.Pritenia.Outlook.AddIn.Repository;
using Cyvanor.Pritenia.Outlook.AddIn.Utilities.Timeregistration;

namespace Cyvanor.Pritenia.Outlook.AddIn.UI.MainParts
{
    public partial class TimeRegistration
    {
        public TimeRegistration()
        {
            InitializeComponent();
        }
        public void ResetFields()
        {
            dpTimeReg.SelectedDate = DateTime.Now;
            txtDescription.Text = "";
            txtHours.Text = "";
            txtMinutes.Text = "";
            // With no default usage category configured, the first entry is chosen; the work type
            // lookup below reads SelectedValue, so a selection must exist by then.
            if (string.IsNullOrEmpty(PriteniaOutlookSetupRepository.PriteniaOutlookSetup.DefaultUsageCategoryCode))
            {
                cbUsageTypeCategory.SelectedIndex = 0;
            }
            else
            {
                cbUsageTypeCategory.SelectedValue =
                    PriteniaOutlookSetupRepository.PriteniaOutlookSetup.DefaultUsageCategoryCode;
            }
            cbWorkTypeCategory.ItemsSource =
                NAVServiceRepository.GetWorkTypes(cbUsageTypeCategory.SelectedValue.ToString());

            cbWorkTypeCategory.SelectedValue = PriteniaOutlookSetupRepository.PriteniaOutlookSetup.DefaultWorkTypeCode;
            // Index 0 is a placeholder with an empty code, so selecting index 0 means no dimension
            // is chosen.
            List<DimensionValues> dimensionValuesList = new List<DimensionValues>();
            dimensionValuesList.Add(new DimensionValues() {Code = "", Name = AddIn.Language.Language.ChooseWithDots});
            List<DimensionValues> dimensionValues = NAVServiceRepository.NAVService.TimeDimensionValue();
            cbDimensionValue.DisplayMemberPath = "Name";
            cbDimensionValue.SelectedValuePath = "Code";

            string defaultDimensionValue = NAVServiceRepository.NAVService.GetTimeDimensionDefault();
            if (string.IsNullOrEmpty(defaultDimensionValue) || dimensionValues.Count() < 1)
            {
                cbDimensionValue.IsEnabled = false;
                cbDimensionValue.Visibility = Visibility.Hidden;
                lblDimensionValue.Visibility = Visibility.Hidden;

                // With the dimension row hidden, the controls below move up two grid rows (13 to
                // 11, 14 to 12 and so on) to close the gap.
                Grid.SetRow(lblConsumption, 11);
                Grid.SetRow(textTimes, 12);
                Grid.SetRow(lblDescription, 14);
                Grid.SetRow(txtDescription, 15);
                Grid.SetRow(btnOK, 16);
                Grid.SetRow(btnCancel, 16);

                cbDimensionValue.ItemsSource = dimensionValuesList;
                cbDimensionValue.SelectedIndex = 0;
            }
            else
            {
                cbDimensionValue.IsEnabled = true;
                cbDimensionValue.Visibility = Visibility.Visible;
                lblDimensionValue.Visibility = Visibility.Visible;

                Grid.SetRow(lblConsumption, 13);
                Grid.SetRow(textTimes, 14);
                Grid.SetRow(lblDescription, 16);
                Grid.SetRow(txtDescription, 17);
                Grid.SetRow(btnOK, 18);
                Grid.SetRow(btnCancel, 18);

                dimensionValuesList.AddRange(dimensionValues);
                cbDimensionValue.ItemsSource = dimensionValuesList;
                int i = 0;
                bool found = false;
                // The loop looks for the default by display name and adds a "Code: " prefix to
                // each entry it passes, skipping the placeholder at index 0. It stops at the
                // match, so entries after it keep their plain names. Example: placeholder, A
                // "Alpha", B "Beta", default "Beta": "Alpha" becomes "A: Alpha", and the loop
                // breaks with i = 2, which is then selected.
                foreach (DimensionValues value in dimensionValuesList)
                {
                    if (value.Name == defaultDimensionValue)
                    {
                        found = true;
                        break;
                    }
                    if (i > 0)
                    {
                        // The Contains check stops a name that already carries its prefix from
                        // being prefixed twice.
                        if (!value.Name.Contains(value.Code + ": "))
                        {
                            value.Name = value.Code + ": " + value.Name;
                        }
                    }
                    i++;
                }

                if (found)
                {
                    cbDimensionValue.SelectedIndex = i;
                }
                else
                {
                    cbDimensionValue.SelectedIndex = 0;
                }
            }

            cbResNo.SelectedValue = NAVServiceRepository.NAVService.OutlookUserId;
        }

        private void OnPaste(object sender, DataObjectPastingEventArgs e)
        {
            if (!e.SourceDataObject.GetDataPresent(System.Windows.DataFormats.Text, true))
            {
                return;
            }

            string text = e.SourceDataObject.GetData(System.Windows.DataFormats.Text) as string;
            // Text over 250 characters is rejected. The message box is queued at background
            // priority so it appears after paste handling returns, and the paste is cancelled. A
            // sender that is not a DependencyObject lets the paste go through.
            if (text.Length > 250)
            {
                DependencyObject source = sender as DependencyObject;

                if (source != null)
                {
                    source.Dispatcher.BeginInvoke(new Action(() =>
                    {
                        MessageBox.Show(AddIn.Language.Language.timeRegistration_ErrorMessage5, "Message ID:088 " + AddIn.Language.Language.Fail, MessageBoxButton.OK,
                            MessageBoxImage.Exclamation);
                    }), System.Windows.Threading.DispatcherPriority.Background);
                    e.CancelCommand();
                    e.Handled = true;
                }
            }
        }
        private void CheckClientLanguage()
        {
            TimeRegistrationUtil trUtil = new TimeRegistrationUtil();
            trUtil.CheckClientLanguage(MainObjectHub.Main.ContactNo);
        }

        private void txtDescription_GotFocus(object sender, RoutedEventArgs e)
        {
            // The language check runs only while the description is empty, and focus is requested
            // on the description again afterwards.
            if (string.IsNullOrEmpty(txtDescription.Text))
            {
                CheckClientLanguage();
                txtDescription.Focus();
            }
        }
    }
}

/*
 * Loads the user's companies into a combo box and, when the button is clicked, makes the chosen
 * company current through UserSetupHandler. Each company is labelled with its display name, or
 * with its name when there is none. The click handler keeps only the cached user email, which gets
 * a new 59-minute expiry. It ignores the localized placeholder entry and calls SetCompany. Only
 * after both SetCompany and the config update succeed does it ask the user whether to quit
 * Outlook.
 */
using static Cyvanor.Pritenia.Outlook.AddIn.Repository.UserSetupRepository;
using Cyvanor.Pritenia.Shared.Data.Cache;
using Cyvanor.Pritenia.Shared.Data.Model;
using Microsoft.Win32;
using System;
using System.Windows;
using System.Windows.Controls;

namespace Cyvanor.Pritenia.Outlook.AddIn.UI.PopOutWindows
{
    /// <summary>
    /// Interaction logic for CompanySelector.xaml
    /// </summary>
    public partial class CompanySelector : Window
    {
        public CompanySelector()
        {
           InitializeComponent();

           foreach (BCCompany company in UserSetupHandler.GetListOfCompanies())
           {
                // For example, a company with an empty DisplayName and the Name "Contoso" is
                // listed as "Contoso".
                company.CompanySelectorName = string.IsNullOrEmpty(company.DisplayName) ? company.Name : company.DisplayName;
                CompanyComboBox.Items.Add(company);
           }

            CompanyComboBox.SelectedIndex = 0;
        }

        private void CompanySelectionButton_Click(object sender, RoutedEventArgs e)
        {
            // 59 minutes to make the cash not expire during the input of the credencials
            var userEmail = MemoryCacheForAddin.Instance.Get<string>("userEmail");
            // Clear removes every cached entry, so the email is read first and then stored again.
            MemoryCacheForAddin.Instance.Clear();
            //lets set the cache to 59 minutes
            MemoryCacheForAddin.Instance.Set("userEmail", userEmail, DateTime.Now.AddMinutes(59));

            string companyName = ((BCCompany)CompanyComboBox.SelectedItem).Name;

            // Check that a company other than the default value is selected
            string defaultComboBoxValue = global::Cyvanor.Pritenia.Outlook.AddIn.Language.Language.CompanySelectionComboBoxDefaultValue;
            // The comparison uses the company Name, so a real company whose Name equals the
            // localized default text is also ignored.
            if (companyName != defaultComboBoxValue)
            {
                UpdateCompanyResponseFromService serviceResponse = UserSetupHandler.SetCompany(companyName);
                // If SetCompany does not succeed, no message is shown and the config is left
                // unchanged.
                if (serviceResponse.Succes)
                {
                    //update config
                    if (UserSetupHandler.UpdateCompanyInConfig(companyName, ((BCCompany)CompanyComboBox.SelectedItem).Id))
                    {
                        MessageBoxResult messageBoxResult = 
                            MessageBox.Show(global::Cyvanor.Pritenia.Outlook.AddIn.Language.Language.CompanySelectionCloseOutlook, $"Message ID:090 {(global::Cyvanor.Pritenia.Outlook.AddIn.Language.Language.RestartRequiredCaption)}", MessageBoxButton.OKCancel, MessageBoxImage.Asterisk);
                        if (messageBoxResult == MessageBoxResult.Yes || messageBoxResult == MessageBoxResult.OK)
                        {
                            // Quitting happens only when the user confirms with OK; Cancel leaves
                            // Outlook running.
                            Globals.ThisAddIn.Quit();
                        }
                }
                    else
                    {
                        // This message is shown when the service call succeeded but
                        // UpdateCompanyInConfig returned false.
                        MessageBox.Show(global::Cyvanor.Pritenia.Outlook.AddIn.Language.Language.CompnyCouldNotBeUpdated, $"Message ID:394 ", MessageBoxButton.OK, MessageBoxImage.Asterisk);
                    }                 
                }
            }   
        }
    }
}

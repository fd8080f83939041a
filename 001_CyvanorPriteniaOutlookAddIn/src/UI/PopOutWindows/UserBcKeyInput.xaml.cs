/*
 * Asks the user for a Business Central key, prefilled from the registry, and turns it into tenant
 * details and a list of companies to choose from. Connect clears the cache except for the user
 * email, then looks up tenant information for the key through NAVService. If the client, tenant
 * and environment values are all present, it fetches that tenant's companies and shows the company
 * list and the Submit button. Choosing a company sets CompanyID and CompanyName. Submit closes the
 * window with DialogResult true so the caller can read these properties. Pressing Enter in the key
 * box runs Connect, and pressing Enter in the company list runs Submit.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Threading;
using System.Windows;
using System.Windows.Controls;
using Cyvanor.Pritenia.Outlook.Service;
using Cyvanor.Pritenia.Shared.Data;
using Microsoft.Win32;
using System.Windows.Input;
using System.Runtime.CompilerServices;
using System.ComponentModel;
using Cyvanor.Pritenia.Outlook.AddIn.Language;
using Cyvanor.Pritenia.Shared.Data.Model;
using Cyvanor.Pritenia.Shared.Data.Helpers;
using System.Net.NetworkInformation;
using Cyvanor.Pritenia.Shared.Data.Cache;
using DataHelpers = Cyvanor.Pritenia.Shared.Data.Helpers.Helpers;

namespace Cyvanor.Pritenia.Outlook.AddIn.UI.PopOutWindows
{
    /// <summary>
    /// Interaction logic for UserBcKeyInput.xaml
    /// </summary>
    public partial class UserBcKeyInput : Window
    {
        public string CompanyID { get; set; }
        public string ClientId { get; set; }
        public string TenantId { get; set; }
        public string BcEnvironment { get; set; }
        public TenantInformation TenantInformation { get; set; }
        private bool SubmitBtnClicked { get; set; }

        public string CompanyName { get; set; }
        /// <summary>
        /// The value is read straight from the text box, so it holds whatever was prefilled or
        /// typed when it is read.
        /// </summary>
        public string UserBcKey
        {
            get { return UserBcKeyBox.Text; }


        }
        public UserBcKeyInput()
        {
            SubmitBtnClicked = false;
            InitializeComponent();
            BCCompanyLabel.Content = global::Cyvanor.Pritenia.Outlook.AddIn.Language.Language.BCCompanySelector;
            // An empty list is bound first, so the combo box has a source before Connect fills it.
            cmbCompanies.ItemsSource = new List<BCCompany>();
            PrefillBCkey();
            
        }

        /// <summary>
        /// The current-user key is tried first and is opened writable; the local-machine key is
        /// used only when the current-user key or its BCkey value is missing. Any exception leaves
        /// the box as it was.
        /// </summary>
        private void PrefillBCkey()
        {
            try
            {               
                RegistryKey key;
                key = Registry.CurrentUser.OpenSubKey(@"SOFTWARE\Microsoft\Office\Outlook\Addins\Cyvanor.PriteniaOutlookAddin", true);
                if (key != null && key.GetValue("BCkey") != null)
                {
                    UserBcKeyBox.Text = key.GetValue("BCkey").ToString();
                }
                else
                {
                    key = Registry.LocalMachine.OpenSubKey(@"SOFTWARE\Microsoft\Office\Outlook\Addins\Cyvanor.PriteniaOutlookAddin");
                    if (key != null && key.GetValue("BCkey") != null)
                    {
                        UserBcKeyBox.Text = key.GetValue("BCkey").ToString();
                    }                    
                }
            }
                
            catch (Exception)
            {}
        }


        private void SubmitButton_Click(object sender, RoutedEventArgs e)
        {
            SubmitBtnClicked = true;

            // Setting DialogResult tells a caller that used ShowDialog that the window was
            // confirmed; Close then ends the window.
            DialogResult = true;
            this.Close();
        }

        private void cmbCompanies_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            var selectedComapny = (BCCompany)cmbCompanies.SelectedItem;
            // SelectedItem is null when the selection is cleared, for example when ItemsSource is
            // replaced; the earlier CompanyID and CompanyName are then kept.
            if (selectedComapny == null) return;
            this.CompanyID = selectedComapny.Id;
            this.CompanyName = selectedComapny.Name;
        }

        private void btnConnect_Click(object sender, RoutedEventArgs e)
        {
            // 59 minutes to make the cash not expire during the input of the credencials
            var userEmail = MemoryCacheForAddin.Instance.Get<string>("userEmail");
            // Clear removes every cached entry, so the email is read first and then stored again
            // with a new 59-minute expiry.
            MemoryCacheForAddin.Instance.Clear();
            //lets set the cache to 59 minutes
            MemoryCacheForAddin.Instance.Set("userEmail", userEmail, DateTime.Now.AddMinutes(59));
            var navService = new NAVService();
            TenantInformation = navService.GetTenantInfoFromDatabaseWithUserBcKey(UserBcKey);
            // These three values are copied into properties so the caller can read them after the
            // dialog closes.
            ClientId = TenantInformation.ClientId;
            TenantId = TenantInformation.TenantId;
            BcEnvironment = TenantInformation.BcEnvironment;
            List<BCCompany> bcCompanies =new  List<BCCompany>();
            // Companies are requested only if all three tenant values are non-empty; otherwise the
            // "Tenant information missing" message is shown.
            if (!string.IsNullOrEmpty(TenantId) && !string.IsNullOrEmpty(ClientId) && !string.IsNullOrEmpty(BcEnvironment))
            {
                try
                {
                    var bcCompanyGetUrl = navService.GetBCCompanyUrl();
                    // The URL from GetBCCompanyUrl is a template: its "{TenantID}" and
                    // "{BCEnvironment}" placeholders are replaced with this tenant's values.
                    bcCompanyGetUrl = bcCompanyGetUrl.Replace("{TenantID}", TenantId);
                    bcCompanyGetUrl = bcCompanyGetUrl.Replace("{BCEnvironment}", BcEnvironment);
                    bcCompanies = navService.GetBCCompanies(bcCompanyGetUrl, TenantId, ClientId, false, true);
                    //Waith for init to happen!
                    Thread.Sleep(1000);
                    foreach (BCCompany company in bcCompanies)
                    {
                        company.CompanySelectorName = string.IsNullOrEmpty(company.DisplayName) ? company.Name : company.DisplayName;
                    }
                    // The list shows only companies that have both a Name and an Id. Each one's
                    // CompanySelectorName falls back to Name when DisplayName is empty.
                    cmbCompanies.ItemsSource = bcCompanies?.Where(i=>!string.IsNullOrEmpty(i.Name)&& !string.IsNullOrEmpty(i.Id));
                    // The count is taken from the full list returned by the service, before the
                    // filter above.
                    if (bcCompanies.Count != 0)

                    {
                        cmbCompanies.SelectedItem=bcCompanies[0];
                        cmbCompanies.Visibility = Visibility.Visible;
                        btnConnect.Visibility = Visibility.Visible;
                        BCCompanyLabel.Visibility = Visibility.Visible;
                        SubmitButton.Visibility = Visibility.Visible;
                    }
                    else
                    {
                        MessageBox.Show("Business Central returned 0 companies, please check the Environment, Tenant ID and/or Client ID.");
                    }
                }
                catch (Exception ex)
                {
                    // Any failure while building the URL or fetching companies is tracked and
                    // shown as "8758" together with the exception message.
                    DataHelpers.TrackEvent("Error 8758", ex.Message);
                    MessageBox.Show($"error: {ex.Message}, 8758");
                }
            }
            else
            {
                MessageBox.Show("Tenant information missing.", "Message ID: 400");
            }
        }

        private void UserBCKeyInputWindow_Closing(object sender, CancelEventArgs e)
        {
        }

        private void UserBcKeyBox_KeyDown(object sender, KeyEventArgs e)
        {
            if (e.Key == Key.Return)
            {
                // The KeyEventArgs is passed on as the RoutedEventArgs, so pressing Enter behaves
                // like clicking Connect.
                btnConnect_Click(sender, e);
            }
        }

        private void cmbCompanies_KeyDown(object sender, KeyEventArgs e)
        {
            if (e.Key == Key.Return)
            {
                // Pressing Enter in the company list confirms the dialog in the same way as
                // clicking Submit.
                SubmitButton_Click(sender, e);
            }
        }
    }
}

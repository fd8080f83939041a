/*
 * Shows a dialog that collects a Business Central environment, a tenant ID and a client ID, and
 * lets the user pick one company reachable with them. Connect fills these values into the
 * service's company URL template and loads the companies into the combo box. It then reveals the
 * company selector and the Save button. Choosing a company stores its Id and Name in CompanyID and
 * CompanyName. Pressing Enter either confirms the dialog or runs Connect, depending on whether
 * Save is already visible.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using Cyvanor.Pritenia.Outlook.Service;
using Cyvanor.Pritenia.Shared.Data.Helpers;
using Cyvanor.Pritenia.Shared.Data.Model;
using DataHelpers = Cyvanor.Pritenia.Shared.Data.Helpers.Helpers;

namespace Cyvanor.Pritenia.Outlook.AddIn.UI.PopOutWindows
{
    /// <summary>
    /// Interaction logic for ConfigOAuth.xaml
    /// </summary>
    public partial class ConfigOAuth : Window
    {
        private bool UpdatePart { get; set; }
        internal string defaultCountryCode = "DK";

        public string CompanyID { get; set; }
        /// <summary>
        /// These three properties read the text boxes at the moment they are accessed, so they
        /// always reflect the current input.
        /// </summary>
        public string BCEnvironment { get { return configNameInput1.Text; } }
        public string TenantID { get { return configNameInput2.Text; } }
        public string ClientID { get { return configNameInput3.Text; } }
        public string CompanyName { get; set; }

        public ConfigOAuth()
        {
            InitializeComponent();

            Title = Cyvanor.Pritenia.Outlook.AddIn.Language.Language.Config_Title;
            Label1.Content = Cyvanor.Pritenia.Outlook.AddIn.Language.Language.BCEnvironment_Title;
            Label2.Content = Cyvanor.Pritenia.Outlook.AddIn.Language.Language.AADTenant_Title;
            Label3.Content = Cyvanor.Pritenia.Outlook.AddIn.Language.Language.AADClient_Title;
            BCCompanyLabel.Content = Cyvanor.Pritenia.Outlook.AddIn.Language.Language.BCCompanySelector;
            btnSave.Content = Cyvanor.Pritenia.Outlook.AddIn.Language.Language.Save;
            KeyUp += config_PreviewKeyUp;
            // Binds an empty list so the combo box starts with no companies until Connect
            // succeeds.
            cmbCompanies.ItemsSource = new List<BCCompany> { };
        }

        private void btnSave_Click(object sender, RoutedEventArgs e)
        {
            DialogResult = true;
            Close();
        }

        /// <summary>
        /// Click on connect
        /// </summary>
        private void btnConnect_Click(object sender, RoutedEventArgs e)
        {
            var service = new NAVService();
            List<BCCompany> companies = new List<BCCompany>();

            // All three inputs are required; for example, a blank tenant ID stops the request here
            // with a message.
            if (string.IsNullOrEmpty(TenantID) || string.IsNullOrEmpty(ClientID) || string.IsNullOrEmpty(BCEnvironment))
            {
                MessageBox.Show("All fields are mandatory");
                return;
            }
            try
            {
                // check tenant info
                string uri = service.GetBCCompanyUrl();
                // The URL from the service is treated as a template whose {TenantID} and
                // {BCEnvironment} placeholders are replaced with the user's input.
                uri = uri.Replace("{TenantID}", TenantID);
                uri = uri.Replace("{BCEnvironment}", BCEnvironment);

                // This blocks the UI thread for one second before the request, so the window does
                // not respond during that time.
                System.Threading.Thread.Sleep(1000);
                companies = service.GetBCCompanies(uri, TenantID, ClientID, false, true); 
                // A null result is replaced by an empty list so the loop does not throw. Companies
                // without a DisplayName fall back to Name for the selector label.
                foreach (BCCompany company in companies ?? new List<BCCompany>())
                {
                    company.CompanySelectorName = string.IsNullOrEmpty(company.DisplayName) ? company.Name : company.DisplayName;
                }

                // Only companies that have both a Name and an Id are offered in the combo box.
                cmbCompanies.ItemsSource = companies?.Where(i => !String.IsNullOrEmpty(i.Name) && !String.IsNullOrEmpty(i.Id));

                if(companies.Count() > 0)
                {
                    // Setting SelectedItem raises SelectionChanged, which fills CompanyID and
                    // CompanyName with the first company's values.
                    cmbCompanies.SelectedItem = companies[0];

                    cmbCompanies.Visibility = Visibility.Visible;
                    btnConnect.Visibility = Visibility.Collapsed;
                    btnSave.Visibility = Visibility.Visible;
                    BCCompanyLabel.Visibility = Visibility.Visible;
                }
                else
                {
                    MessageBox.Show("Business Central returned 0 companies, please check the Environment, Tenant ID and/or Client ID.");
                }

            }
            catch (Exception Err)
            {
                // The failure is recorded under the code 8758 and also shown to the user with the
                // same code.
                DataHelpers.TrackEvent("Error 8758", Err.Message);
                MessageBox.Show(string.Format("error: {0}, 8758", Err.Message));
            }
        }
        
        private void Window_Loaded(object sender, RoutedEventArgs e)
        {
        }
        private void cmbCompanies_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            BCCompany comp = (BCCompany)cmbCompanies.SelectedItem;

            CompanyID = comp.Id;
            CompanyName = comp.Name;
        }
        // if enter is clicked save the values
        private void config_PreviewKeyUp(object sender, System.Windows.Input.KeyEventArgs e)
        {
            // Enter confirms only when Save is visible and all three inputs are non-empty.
            // Otherwise it acts as Connect, which reports any empty fields itself.
            if (e.Key == Key.Return)
            {
                if ((configNameInput1.Text != "" && configNameInput2.Text != "" && configNameInput3.Text != "" && btnSave.Visibility == Visibility.Visible))
                {
                    DialogResult = true;
                    Close();
                }
                else
                {
                    btnConnect_Click(sender, e);
                }
            }
        }
    }
}

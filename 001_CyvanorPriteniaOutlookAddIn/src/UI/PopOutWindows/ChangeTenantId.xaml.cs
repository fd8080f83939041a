/*
 * Lets the user change the stored tenant ID, prefilled with its current value. Confirming by
 * button or Return first asks the service for companies under the typed ID, saves it to config
 * only if some are found, then offers to quit the add-in so it restarts.
 */
using Cyvanor.Pritenia.Outlook.AddIn.Language;
using Cyvanor.Pritenia.Outlook.Service;
using Cyvanor.Pritenia.Shared.Data;
using Cyvanor.Pritenia.Shared.Data.User;
using System.Windows;
using System.Windows.Input;

namespace Cyvanor.Pritenia.Outlook.AddIn.UI.PopOutWindows
{
	/// <summary>
	/// Interaction logic for ChangeTenantId.xaml
	/// </summary>
	public partial class ChangeTenantId : Window
	{
		public ChangeTenantId()
		{
			InitializeComponent();
			UserSetupHandler userSetupHandler = new UserSetupHandler();
			TenantIdBox.Text = userSetupHandler.GetTenantID();
		}

		private void ChangeTenantButton_Click(object sender, RoutedEventArgs e)
		{
			UserSetupHandler userSetupHandler = new UserSetupHandler();
			NAVService navService = new NAVService();

			string tenantID = TenantIdBox.Text;
			string environment = userSetupHandler.GetBCEnvironment();
			string clientID = userSetupHandler.GetClientID();
			string companyUrl = navService.GetBCCompanyUrl();

			// Fills the template's {TenantID} and {BCEnvironment} placeholders, giving the URL
			// that probes the new tenant before anything is saved.
			companyUrl = companyUrl.Replace("{TenantID}", tenantID);
			companyUrl = companyUrl.Replace("{BCEnvironment}", environment);

			// An empty company list is treated as an invalid tenant and leaves the config
			// unchanged.
			if (navService.GetBCCompanies(companyUrl, tenantID, clientID, false, true).Count > 0)
			{
				//Skriv id til filen
				if (userSetupHandler.UpdateTenantIdInConfig(tenantID)) 
				{
					MessageBoxResult messageBoxResult = MessageBox.Show(Cyvanor.Pritenia.Outlook.AddIn.Language.Language.TenantIdCloseOutlook, "Message ID:091 " + Cyvanor.Pritenia.Outlook.AddIn.Language.Language.RestartRequiredCaption, MessageBoxButton.OKCancel, MessageBoxImage.Asterisk);

					//Exit addin
					if (messageBoxResult == MessageBoxResult.Yes || messageBoxResult == MessageBoxResult.OK)
					{
						// OK quits the add-in so the saved tenant ID is picked up once Outlook is
						// restarted; Cancel keeps it running with the old one.
						Globals.ThisAddIn.Quit();
					}
				}
			}
			else
			{
				MessageBox.Show(Cyvanor.Pritenia.Outlook.AddIn.Language.Language.TenantCouldNotBeUpdated, "Message ID:395 ", MessageBoxButton.OK, MessageBoxImage.Asterisk);
			}
		}

		private void TenantIdBox_KeyDown(object sender, KeyEventArgs e)
		{
			if (e.Key == Key.Return)
			{
				// Return reuses the click path, so both entry points validate the same way.
				ChangeTenantButton_Click(sender, e);
			}
		}
	}
}

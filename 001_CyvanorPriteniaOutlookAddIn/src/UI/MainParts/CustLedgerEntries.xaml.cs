using System.Windows.Controls;

namespace Cyvanor.Pritenia.Outlook.AddIn.UI.MainParts
{
    /// <summary>
    /// Interaction logic for CustLedgerEntries.xaml. The Stats tab of Main; Main loads the
    /// customer ledger entries of the open matter and sets the grid's ItemsSource.
    /// </summary>
    public partial class CustLedgerEntries : UserControl
    {
        public CustLedgerEntries()
        {
            InitializeComponent();

            // WPF formats as en-US by default; the user's culture makes dates and amounts read the
            // user's way, as ShowReport does.
            Language = System.Windows.Markup.XmlLanguage.GetLanguage(System.Globalization.CultureInfo.CurrentCulture.IetfLanguageTag);
        }
    }
}

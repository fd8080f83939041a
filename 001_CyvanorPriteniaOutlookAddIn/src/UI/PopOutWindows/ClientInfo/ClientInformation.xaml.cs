/*
 * Shows a client's description from the NAV service in a dialog and, when the user has a role on
 * the client, lets them edit and save it. The constructor chooses which button panel is visible
 * and loads the text. The editable OK handler saves through SetClientText, sets TextIsEmpty when
 * an empty text was saved, and shows the first error message if the save fails.
 */
using System.Linq;
using System.Windows;
using Cyvanor.Pritenia.Outlook.AddIn.Repository;

namespace Cyvanor.Pritenia.Outlook.AddIn.UI.PopOutWindows.ClientInfo
{
    /// <summary>
    ///     Interaction logic for ClientInformation.xaml
    /// </summary>
    public partial class ClientInformation
    {
        /// <summary>
        /// Set to true only after a successful save of null or empty text, so callers should read
        /// it once the window has closed.
        /// </summary>
        public bool TextIsEmpty;
        private readonly string _clientNo;

        public ClientInformation(string clientNo,bool hasRoleOnClient)
        {
            InitializeComponent();

            _clientNo = clientNo;

            // The role flag both enables the text box and picks which of the two button panels is
            // visible.
            txtDescription.IsEnabled = hasRoleOnClient;
            if (hasRoleOnClient)
            {
                pnlEditable.Visibility = Visibility.Visible;
                pnlNotEditable.Visibility = Visibility.Collapsed;
            }
            else
            {
                pnlEditable.Visibility = Visibility.Collapsed;
                pnlNotEditable.Visibility = Visibility.Visible;
            }

            txtDescription.Text = NAVServiceRepository.NAVService.GetClientText(_clientNo);
        }

        private void btnOKNotEditable_Click(object sender, RoutedEventArgs e)
        {
            Close();
        }

        private void btnCancelEditable_Click(object sender, RoutedEventArgs e)
        {
            Close();
        }

        private void btnOKEditable_Click(object sender, RoutedEventArgs e)
        {
            var operationResult = NAVServiceRepository.NAVService.SetClientText(_clientNo,
                txtDescription.Text);

            if (operationResult.Succes)
            {
                if (string.IsNullOrEmpty(txtDescription.Text))
                {
                    TextIsEmpty = true;
                }
            }
            else
            {
                MessageBox.Show(operationResult.MessageList.First(), "Message ID:089 " + Cyvanor.Pritenia.Outlook.AddIn.Language.Language.msg_error_caption,
                    MessageBoxButton.OK, MessageBoxImage.Hand);
            }

            // The window closes whether or not the save succeeded, so edits that failed to save
            // are discarded after the message box.
            Close();
        }
    }
}

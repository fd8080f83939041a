using System;
using System.IO;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using Cyvanor.Pritenia.Outlook.AddIn.Repository;
using Cyvanor.Pritenia.Outlook.AddIn.Utilities;
using MessageBox = System.Windows.MessageBox;
using DataHelpers = Cyvanor.Pritenia.Shared.Data.Helpers.Helpers;

namespace Cyvanor.Pritenia.Outlook.AddIn.UI
{
    /// <summary>
    /// The create-mail panel: relations as recipients and documents as attachments are gathered
    /// in CreateMailPanel's grid, and OK turns them into an Outlook mail.
    /// </summary>
    public partial class Main : UserControl
    {
        #region Grid rows

        /// <summary>
        /// Adds a row to the mail grid: a recipient ("To:address", no url) or an attachment (local
        /// file in url). checkboxVisible offers the PDF conversion (Word and Excel files);
        /// resetButtonVisible lets the name be edited and reset.
        /// </summary>
        private void AddItemIntoGrid(string description, string url, Utilities.Utilities.MailDestination destination, bool checkboxVisible, bool resetButtonVisible)
        {
            var picHelper = new PictureHelper();
            var icon = destination == Utilities.Utilities.MailDestination.Attachment
                ? picHelper.LoadBitmapFromResource(Utilities.Utilities.GetResourceFileNameForFileExtension(Path.GetExtension(url), "Attachment.png"))
                : picHelper.LoadBitmapFromResource("Message.png");

            CreateMailPanel.mailDataItems.Add(new MailDataItem
            {
                Icon = icon,
                Description = description,
                OrigDescription = description,
                URL = url,
                Destination = destination,
                CheckboxVisible = checkboxVisible,
                // Word and Excel attachments start as PDF when the user's setup says so.
                ToPdf = checkboxVisible && UserSetupRepository.UserSetup.CreateMailToPdfDefault,
                ResetButtonVisible = resetButtonVisible,
                UndoButtonImage = picHelper.LoadBitmapFromResource("ArrowUndo.png"),
                IsReadOnly = !resetButtonVisible
            });

            CreateMailPanel.dgCreateMail.ItemsSource = CreateMailPanel.mailDataItems;
            CreateMailPanel.dgCreateMail.Items.Refresh();
        }

        /// <summary>
        /// True when the recipient row ("To:address", "Cc:address", …) is in the grid already.
        /// </summary>
        private bool Mail_HasDuplicateOnList(string description)
        {
            return CreateMailPanel.mailDataItems.Any(i => string.IsNullOrEmpty(i.URL) &&
                string.Equals(i.Description, description, StringComparison.OrdinalIgnoreCase));
        }

        /// <summary>
        /// True when the file is attached in the grid already.
        /// </summary>
        private bool Att_HasDuplicateOnList(string filePath)
        {
            return CreateMailPanel.mailDataItems.Any(i => string.Equals(i.URL, filePath, StringComparison.OrdinalIgnoreCase));
        }

        #endregion

        #region Recipients from the relations

        /// <summary>
        /// Adds the e-mail addresses of the selected relations as To, Cc or Bcc recipients; what
        /// could not be added is shown.
        /// </summary>
        private void createMailFromCell(Utilities.Utilities.MailDestination destination)
        {
            var result = AddMailItemToCreateMailList(destination);
            if (!result.Succes)
            {
                MessageBox.Show(string.Join(Environment.NewLine, result.MessageList.Distinct()),
                    "Message ID:620 " + Cyvanor.Pritenia.Outlook.AddIn.Language.Language.msg_information_caption,
                    MessageBoxButton.OK, MessageBoxImage.Information);
            }
        }

        private void menuItemMailTo_Click(object sender, RoutedEventArgs e)
        {
            createMailFromCell(Utilities.Utilities.MailDestination.To);
        }

        private void menuItemMailCc_Click(object sender, RoutedEventArgs e)
        {
            createMailFromCell(Utilities.Utilities.MailDestination.CC);
        }

        private void menuItemMailBcc_Click(object sender, RoutedEventArgs e)
        {
            createMailFromCell(Utilities.Utilities.MailDestination.BCC);
        }

        #endregion

        #region Panel buttons

        /// <summary>
        /// OK: creates and shows the Outlook mail, then empties the panel.
        /// </summary>
        private void btnOKCreateMail_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                CreateMailPanel.CreateMail();
                CreateMailPanel.ClearCreateMailList();
                Documents.DeselectAllItems();
            }
            catch (Exception ex)
            {
                DataHelpers.TrackEvent("Error 621", ex.Message);
                Logging.Error(ex.Message + ex.StackTrace);
                MessageBox.Show(ex.Message,
                    "Message ID:621 " + Cyvanor.Pritenia.Outlook.AddIn.Language.Language.msg_error_caption,
                    MessageBoxButton.OK, MessageBoxImage.Error);
            }
        }

        /// <summary>
        /// Cancel: empties the panel, which then closes (CreateMailGridIsEmpty).
        /// </summary>
        private void btnCancelCreateMail_Click(object sender, RoutedEventArgs e)
        {
            CreateMailPanel.ClearCreateMailList();
        }

        /// <summary>
        /// The last row is gone: the panel closes and the document tree gets its height back.
        /// </summary>
        private void MyCreateMailPanel_CreateMailGridIsEmpty(object sender, EventArgs e)
        {
            CreateMailExpander.IsExpanded = false;
            CreateMail.Visibility = Visibility.Collapsed;
            Documents.tvDocumentEntries.Height = double.NaN;
        }

        #endregion
    }
}

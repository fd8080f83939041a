using System;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using Cyvanor.Pritenia.Outlook.AddIn.Language;
using Cyvanor.Pritenia.Shared.Data;
using Cyvanor.Pritenia.Shared.Data.Helpers;
using Cyvanor.Pritenia.Shared.Data.Model;
using Cyvanor.Pritenia.Outlook.AddIn.Model;
using Cyvanor.Pritenia.Outlook.AddIn.Repository;
using Cyvanor.Pritenia.Outlook.Service;
using Cyvanor.Pritenia.Outlook.Service.Factory;
using Microsoft.Office.Interop.Word;

namespace Cyvanor.Pritenia.Outlook.AddIn.UI.MainParts
{
    public partial class NewInteraction : UserControl
    {
        public NewInteraction()
        {
            InitializeComponent();
            // Dates and numbers in bindings follow the user's current culture instead of the WPF
            // default of en-US.
            Language = System.Windows.Markup.XmlLanguage.GetLanguage(System.Globalization.CultureInfo.CurrentCulture
                .IetfLanguageTag);
        }

        private void cbInteractionType_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            ComboBox combo = sender as ComboBox;
            if (combo.SelectedItem != null)
            {
                // Only templates whose FileType is "Outlook" prefill the subject; other templates
                // leave whatever text is already there.
                if (((DocumentTemplate)combo.SelectedItem).FileType == "Outlook")
                {
                    Mail mailModel = new Mail();
                    txtInteractionSubject.Text = mailModel.GetMailSubject("");
                }
                string folder = ((DocumentTemplate)combo.SelectedItem).DefaultFolder;
                // The template's own folder wins; the setup default is only a fallback when the
                // template has none.
                if (string.IsNullOrEmpty(folder))
                {
                    folder = PriteniaOutlookSetupRepository.PriteniaOutlookSetup.DefaultDocCreationFolder;
                }

                if (!string.IsNullOrEmpty(folder))
                {
                    // Items may be plain strings or FolderCbItem objects, so each is matched first
                    // by ToString and then by full path; the cast throws for other types and that
                    // item is skipped.
                    foreach (object oFolder in cbFolder.Items)
                    {
                        if (oFolder.ToString() == folder)
                        {
                            cbFolder.SelectedItem = oFolder;
                            break;
                        }

                        try
                        {
                            if (((FolderCbItem)oFolder).FolderNameAndPath == folder)
                            {
                                cbFolder.SelectedItem = oFolder;
                                break;
                            }
                        }
                        catch
                        {
                            // ignored
                        }
                    }
                }

                // This is really ugly!!!! But neccesary when filling in the filter manually
                combo.Dispatcher.BeginInvoke((Action) (() => { combo.Text = ((DocumentTemplate) combo.SelectedItem).Description; }));
            }
        }

        /// <summary>
        /// This will refresh all visible items in the docTemplates cb
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void Cb_OnPreviewTextInput(object sender, KeyEventArgs e)
        {
            // Filtering runs only on Return, not on every keystroke, so typing stays responsive.
            if (e.Key == Key.Return)
            {
                string cbText = cbInteractionType.Text;

                // The filter reads the combo text at evaluation time, so it must be set before
                // Refresh is called.
                cbInteractionType.Items.Filter = o => Filter(o as DocumentTemplate);
                cbInteractionType.Items.Refresh();
                cbInteractionType.IsDropDownOpen = true;
                // This is really ugly!!!! But neccesary when filling in the filter manually
                cbInteractionType.Dispatcher.BeginInvoke((Action) (() => { cbInteractionType.Text = cbText; }));
            }
        }

        /// <summary>
        /// This method will tell if an item should remain visible, if it is no longer visible, it will not be used as the lookup is made from visible items
        /// </summary>
        /// <param name="docTemplate"></param>
        /// <returns></returns>
        private bool Filter(DocumentTemplate docTemplate)
        {
            string filtertext = cbInteractionType.Text;
            // A null text shows every template; an empty string also matches all because IndexOf
            // of "" returns 0.
            return filtertext == null || docTemplate.Description.IndexOf(filtertext, StringComparison.OrdinalIgnoreCase) != -1;
        }
    }
}

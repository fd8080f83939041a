/*
 * Shows a client's notes in a window. The constructor builds one rich-text paragraph from the note
 * list: for each note, the note text, then a grey line with the date and user, then an empty line.
 * It then puts that paragraph into the text box's document. The close button only closes the
 * window.
 */
using Cyvanor.Pritenia.Shared.Data.Model;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Documents;
using System.Windows.Media;

namespace Cyvanor.Pritenia.Outlook.AddIn.UI.PopOutWindows
{
    /// <summary>
    /// Interaction logic for Notes.xaml
    /// </summary>
    public partial class Notes : Window
    {
        /// <summary>
        /// Stored from the constructor; nothing else in this class reads it.
        /// </summary>
        string _clientNo;
        public bool TextIsEmpty = false;

        public Notes(string clientNo, List<NotesObject> notes)
        {
            InitializeComponent();

            this._clientNo = clientNo;

            // All notes share this single paragraph, so the spacing between them comes only from
            // the extra LineBreak added after each note.
            Paragraph paragraph = new Paragraph();

            Run run;

            foreach (NotesObject item in notes)
            {
                run = new Run();
                run.Foreground = Brushes.LightSeaGreen;
                run.Text = item.Note;
                paragraph.Inlines.Add(run);                
                paragraph.Inlines.Add(new LineBreak());
                run = new Run();
                run.Foreground = Brushes.DimGray;
                System.DateTime dateValue;
                // When CreatedOn does not parse as a date, the grey line holds only the user ID.
                // When it does parse, the time of day is dropped and the date is shown day-first.
                if (System.DateTime.TryParse(item.CreatedOn, out dateValue))
                {
                    run.Text = dateValue.Date.ToString("dd-MM-yyyy") + " - " + item.UserID;
                }
                else
                {
                    run.Text = item.UserID;
                }
                paragraph.Inlines.Add(run);
                paragraph.Inlines.Add(new LineBreak());
                paragraph.Inlines.Add(new LineBreak());
            }

            txtBox.Document.Blocks.Add(paragraph);
            // This removes the document's first block, which is whatever came before the added
            // paragraph, such as the empty paragraph a new RichTextBox document starts with.
            txtBox.Document.Blocks.Remove(txtBox.Document.Blocks.FirstBlock);
        }

        private void btnClose_Click(object sender, RoutedEventArgs e)
        {
            this.Close();
        }
    }
}

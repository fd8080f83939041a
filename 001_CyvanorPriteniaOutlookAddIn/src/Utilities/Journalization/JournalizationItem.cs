using Cyvanor.Pritenia.Outlook.AddIn.Repository;
using Cyvanor.Pritenia.Shared.Data.Model;
using System;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Linq;
using System.Xml.Serialization;

namespace Cyvanor.Pritenia.Outlook.AddIn.Utilities.Journalization
{
    /// <summary>
    /// One mail, attachment or file on its way to a matter: a row of the filing grids, and the
    /// CurrentItem of a queue item, which XmlSerializer stores in qitem.xml and queue.xml. The
    /// Outlook object and the images are not stored.
    /// </summary>
    [Serializable]
    public class JournalizationItem : INotifyPropertyChanged
    {
        /// <summary>
        /// Email is the name the local cache and the upload read for what the filing lists set
        /// as Mail: the same kind of item.
        /// </summary>
        public enum ItemType
        {
            Mail,
            MailAttachment,
            Attachment,
            File,
            Email = Mail
        }

        private string _description;
        private bool _include;
        private FolderCbItem _cbFolder;
        private FolderCbItem _cbFolderFR;
        private ObservableCollection<FolderCbItem> _cbFolders = new ObservableCollection<FolderCbItem>();
        private ObservableCollection<FolderCbItem> _cbFoldersFR = new ObservableCollection<FolderCbItem>();

        /// <summary>
        /// Used by XmlSerializer, and for mails, whose folders come with the matter.
        /// </summary>
        public JournalizationItem()
        {
        }

        /// <summary>
        /// Until a matter is chosen the folder lists hold the default folders only; with
        /// useAttachmentFolder the default attachment folder is among them.
        /// </summary>
        public JournalizationItem(bool useAttachmentFolder)
        {
            _cbFolders = DefaultFolders(useAttachmentFolder);
            _cbFoldersFR = DefaultFolders(useAttachmentFolder);
        }

        public ItemType Type { get; set; }
        public Guid ItemGuid { get; set; }
        public Guid ParentGuid { get; set; }

        public string Description
        {
            get { return _description; }
            set { _description = value; OnPropertyChanged("Description"); }
        }

        public string OriginalTxt { get; set; }

        public bool Include
        {
            get { return _include; }
            set { _include = value; OnPropertyChanged("Include"); }
        }

        public bool IsMailFile { get; set; }
        public int AttachmentIndex { get; set; }

        /// <summary>
        /// The MailItem, Attachment or file path to file.
        /// </summary>
        [XmlIgnore]
        public object Object { get; set; }

        /// <summary>
        /// The grid's icons (WPF images, typed object so this class loads without WPF).
        /// </summary>
        [XmlIgnore]
        public object Image { get; set; }

        [XmlIgnore]
        public object UndoButtonImage { get; set; }

        public FolderCbItem CbFolder
        {
            get { return _cbFolder; }
            set { _cbFolder = value; OnPropertyChanged("CbFolder"); }
        }

        [XmlIgnore]
        public ObservableCollection<FolderCbItem> cbFolders
        {
            get { return _cbFolders; }
            set { _cbFolders = value; OnPropertyChanged("cbFolders"); }
        }

        public FolderCbItem CbFolderFR
        {
            get { return _cbFolderFR; }
            set { _cbFolderFR = value; OnPropertyChanged("CbFolderFR"); }
        }

        [XmlIgnore]
        public ObservableCollection<FolderCbItem> cbFoldersFR
        {
            get { return _cbFoldersFR; }
            set { _cbFoldersFR = value; OnPropertyChanged("cbFoldersFR"); }
        }

        public string ContactNo { get; set; }
        public string ContactFolder { get; set; }
        public bool SaveOnMatter { get; set; }
        public bool Asynch { get; set; }
        public string MailHash { get; set; }
        public bool TimeRegistrationDone { get; set; }
        public bool TodoCreationDone { get; set; }
        public bool ToAssignCategory { get; set; }

        public string oMailItemEntryID { get; set; }
        public string oMAPIFolderEntryID { get; set; }
        public string TempFileName { get; set; }
        public string Destination { get; set; }

        public string Subject { get; set; }
        public string SenderEmailAddress { get; set; }
        public string AuthorFullName { get; set; }
        public string To { get; set; }
        public string CC { get; set; }
        public string BCC { get; set; }
        public string ConversationtionTopic { get; set; }
        public int NoOfEmailAttachments { get; set; }
        public DateTime ReceivedDateTime { get; set; }
        public DateTime SentOn { get; set; }

        /// <summary>
        /// Fills the main pane's folder list with the matter's folders and selects the default
        /// folder (of attachments when useAttachmentFolder and one is set up, else of e-mails).
        /// </summary>
        public void RefreshItemFolders(string matterNo, bool useAttachmentFolder)
        {
            cbFolders = MatterFolders(matterNo, useAttachmentFolder);
            CbFolder = DefaultFolder(cbFolders, useAttachmentFolder);
        }

        /// <summary>
        /// As RefreshItemFolders, for the compose form region's folder list.
        /// </summary>
        public void SetItemFolders(string matterNo, bool useAttachmentFolder)
        {
            cbFoldersFR = MatterFolders(matterNo, useAttachmentFolder);
            CbFolderFR = DefaultFolder(cbFoldersFR, useAttachmentFolder);
        }

        private static ObservableCollection<FolderCbItem> DefaultFolders(bool useAttachmentFolder)
        {
            var folders = new ObservableCollection<FolderCbItem>();
            AddDefaultFolders(folders, useAttachmentFolder);
            return folders;
        }

        /// <summary>
        /// The matter's folders as the shared folder box shows them: with sub-folders, each '/'
        /// indents the last part by three spaces; the default folders are added when missing.
        /// </summary>
        private static ObservableCollection<FolderCbItem> MatterFolders(string matterNo, bool useAttachmentFolder)
        {
            var folders = new ObservableCollection<FolderCbItem>();
            var contactEntries = NAVServiceRepository.NAVService.GetContactFolderAndEntries(matterNo).Item2;
            bool showSubFolders = NAVServiceRepository.NAVService.GetShowSubFolders();

            var folderEntries = showSubFolders
                ? contactEntries.Where(x => x.Indentation == x.FolderName.Count(f => f == '/'))
                : contactEntries.Where(x => x.Indentation == 0);

            foreach (ContactEntry entry in folderEntries.OrderBy(x => x.FolderName + "/"))
            {
                if (showSubFolders)
                {
                    int indentation = entry.FolderName.Count(f => f == '/') * 3;
                    string name = entry.FolderName.Split('/').Last();
                    folders.Add(new FolderCbItem { FolderNameAndPath = entry.FolderName, FolderDescription = name.PadLeft(indentation + name.Length, ' '), Level = indentation.ToString() });
                }
                else
                {
                    folders.Add(new FolderCbItem { FolderNameAndPath = entry.FolderName, FolderDescription = entry.FolderName, Level = "0" });
                }
            }

            AddDefaultFolders(folders, useAttachmentFolder);
            return folders;
        }

        private static FolderCbItem DefaultFolder(ObservableCollection<FolderCbItem> folders, bool useAttachmentFolder)
        {
            string attachmentFolder = PriteniaOutlookSetupRepository.PriteniaOutlookSetup.DefaultFolderForAttachments;
            string folder = useAttachmentFolder && !string.IsNullOrEmpty(attachmentFolder)
                ? attachmentFolder
                : PriteniaOutlookSetupRepository.PriteniaOutlookSetup.DefaultEmailfolder;
            return folders.FirstOrDefault(i => i.FolderNameAndPath == folder || i.FolderDescription == folder);
        }

        /// <summary>
        /// Adds the default e-mail folder, and with useAttachmentFolder the default attachment
        /// folder, where the list lacks them.
        /// </summary>
        private static void AddDefaultFolders(ObservableCollection<FolderCbItem> folders, bool useAttachmentFolder)
        {
            AddIfMissing(folders, PriteniaOutlookSetupRepository.PriteniaOutlookSetup.DefaultEmailfolder);
            if (useAttachmentFolder)
            {
                AddIfMissing(folders, PriteniaOutlookSetupRepository.PriteniaOutlookSetup.DefaultFolderForAttachments);
            }
        }

        private static void AddIfMissing(ObservableCollection<FolderCbItem> folders, string folder)
        {
            if (!string.IsNullOrEmpty(folder) && !folders.Any(i => i.FolderNameAndPath == folder || i.FolderDescription == folder))
            {
                folders.Add(new FolderCbItem { FolderNameAndPath = folder, FolderDescription = folder, Level = "0" });
            }
        }

        [field: NonSerialized]
        public event PropertyChangedEventHandler PropertyChanged;

        private void OnPropertyChanged(string propertyName)
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }
    }
}

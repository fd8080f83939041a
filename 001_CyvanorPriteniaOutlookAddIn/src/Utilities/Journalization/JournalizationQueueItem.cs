/*
 * Holds one journalization entry in the queue: the JournalizationItem being filed plus queue
 * metadata such as the id, file name, status, contact data and timestamps. QueueId, FileName,
 * Status, ContactNo and ContactFolder raise PropertyChanged when set, and the remaining
 * auto-properties do not. The full constructor derives FileName from the item and copies its
 * contact fields, while the parameterless one leaves everything at defaults for deserialization.
 */
using System;
using System.ComponentModel;

namespace Cyvanor.Pritenia.Outlook.AddIn.Utilities.Journalization
{
    [Serializable]
    public class JournalizationQueueItem : INotifyPropertyChanged
    {
        /// <summary>
        /// QueueId and FileName start as empty strings rather than null; the other fields default
        /// to null or the first enum value.
        /// </summary>
        private string _queueId = string.Empty;
        private string _fileName = string.Empty;
        private QueueItemStatus _status;
        private string _contactNo;
        private string _contactFolder;

        /// <summary>
        /// Each of the five backed properties raises PropertyChanged with its own name after
        /// storing the value; in the constructor no handler is attached yet, so nothing fires
        /// there.
        /// </summary>
        public string QueueId
        {
            get
            {
                return _queueId;
            }
            set
            {
                _queueId = value;
                if (this.PropertyChanged != null)
                {
                    this.PropertyChanged(this, new PropertyChangedEventArgs("QueueId"));
                }
            }
        }

        public string FileName
        {
            get
            {
                return _fileName;
            }

            set
            {
                _fileName = value;
                if (this.PropertyChanged != null)
                {
                    this.PropertyChanged(this, new PropertyChangedEventArgs("FileName"));
                }
            }
        }

        public QueueItemStatus Status
        {
            get
            {
                return _status;
            }

            set
            {
                _status = value;
                if (this.PropertyChanged != null)
                {
                    this.PropertyChanged(this, new PropertyChangedEventArgs("Status"));
                }
            }
        }

        public string ContactNo
        {
            get
            {
                return _contactNo;
            }

            set
            {
                _contactNo = value;
                if (this.PropertyChanged != null)
                {
                    this.PropertyChanged(this, new PropertyChangedEventArgs("ContactNo"));
                }
            }
        }

        public string ContactFolder
        {
            get
            {
                return _contactFolder;
            }

            set
            {
                _contactFolder = value;
                if (this.PropertyChanged != null)
                {
                    this.PropertyChanged(this, new PropertyChangedEventArgs("ContactFolder"));
                }
            }
        }

        /// <summary>
        /// JournalizationQueue prunes by this timestamp: more than 15 days old, or from an earlier
        /// calendar day once 100 or more items are transferred.
        /// </summary>
        public DateTime Transferred { get; set; }

        public DateTime Errored { get; set; }

        /// <summary>
        /// JournalizationQueue.Instance reads Description and Subject from this on every access,
        /// copying Subject into an empty Description.
        /// </summary>
        public JournalizationItem CurrentItem { get; set; }

        public DateTime Created { get; set; }

        public DateTime Modified { get; set; }

        public DateTime ReceivedDatetime { get; set; }

        public bool PostponeJournalization { get; set; }

        /// <summary>
        /// XmlSerializer needs a public parameterless constructor to rebuild items from queue.xml;
        /// all values then come from the file.
        /// </summary>
        public JournalizationQueueItem()
        {

        }

        public JournalizationQueueItem(JournalizationItem item, string queueId, DateTime created, DateTime modified, bool postponeJournalization = false)
        {
            CurrentItem = item;
            QueueId = queueId;
            Created = created;
            Modified = modified;
            PostponeJournalization = postponeJournalization;


            // FileName is taken from OriginalTxt when present, otherwise from Subject, otherwise
            // an empty string.
            if (!string.IsNullOrEmpty(item.OriginalTxt))
            {
                FileName = item.OriginalTxt;
            }
            else
            {
                if (string.IsNullOrEmpty(item.Subject))
                {
                    FileName = "";
                }
                else
                {
                    FileName = item.Subject;
                }
            }

            // Trailing dots are stripped one at a time: "Minutes of meeting..." becomes "Minutes
            // of meeting", and "..." becomes "".
            while (FileName.EndsWith("."))
            {
                FileName = FileName.Substring(0, FileName.Length - 1);
            }

            // Contact data is copied once here; later changes on CurrentItem are not reflected in
            // these properties.
            ContactNo = CurrentItem.ContactNo;
            ContactFolder = CurrentItem.ContactFolder;
        }

        public event PropertyChangedEventHandler PropertyChanged;
    }
}

/*
 * Loads, prunes and exposes the add-in's single shared journalization queue, which is deserialized
 * from queue.xml in the local cache directory. The Instance getter builds an empty queue on first
 * use and, once startup has completed, replaces it with the queue read from disk; it drops old
 * transferred items and their cached directories before persisting. Every static and instance
 * counter below reads through Instance, so any read can trigger a reload while ThisAddIn.ForceLoad
 * is set. HistoryLabel also signals ThisAddIn.ReloadDocumentList once each time the queue goes
 * from busy to idle.
 */
using Cyvanor.Pritenia.Shared.Data.Helpers;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.IO;
using System.Linq;
using System.Xml;
using System.Xml.Serialization;

namespace Cyvanor.Pritenia.Outlook.AddIn.Utilities.Journalization
{
    [Serializable]
    public class JournalizationQueue : ObservableCollection<JournalizationQueueItem>, INotifyPropertyChanged
    {
        /// <summary>
        /// The shared queue returned by Instance; a successful load replaces it with a different
        /// object, so a reference taken before a forced reload may point at a discarded queue.
        /// </summary>
        private static JournalizationQueue instance;

        /// <summary>
        /// Guards only the file load and pruning block, not the null check or the Description
        /// fill-in further down.
        /// </summary>
        private static object syncRoot = new object();
        /// <summary>
        /// One-shot flag for HistoryLabel: cleared when the queue is first seen idle and set again
        /// when anything is queued or processing, so the reload signal fires once per busy-to-idle
        /// change; it starts true, so the first idle read also fires it.
        /// </summary>
        static bool RefreshDocuments = true;

        public static JournalizationQueue Instance
        {
            get
            {
                // A load happens when no queue exists yet or when ThisAddIn.ForceLoad is set; the
                // flag is consumed at once, so only the next read reloads.
                if (instance == null || ThisAddIn.ForceLoad)
                {
                    if (ThisAddIn.ForceLoad)
                    {
                        ThisAddIn.ForceLoad = false;
                    }

                    if (instance == null)
                    {
                        // An empty queue exists from here on, so callers get a usable object even
                        // before startup completes or when the file cannot be read.
                        instance = new JournalizationQueue();
                    }

                    // Until ThisAddIn.startUpCompleted is true no file is read, and the empty or
                    // existing queue is returned as is.
                    if (ThisAddIn.startUpCompleted)
                    {
                        lock (syncRoot)
                        {
                            string xmlFilePath = LocalCache.AppDataCacheDirectory + "\\queue.xml";
                            if (!Directory.Exists(LocalCache.AppDataCacheDirectory))
                            {
                                Directory.CreateDirectory(LocalCache.AppDataCacheDirectory);
                            }

                            try
                            {
                                XmlSerializer mySerializer = new XmlSerializer(typeof(JournalizationQueue));

                                // FileMode.Open throws when queue.xml does not exist yet; the
                                // catch below absorbs that and the current instance stays in
                                // place.
                                using (FileStream myStream = new FileStream(xmlFilePath, FileMode.Open, FileAccess.Read))
                                {
                                    JournalizationQueue loadedQueue = (JournalizationQueue)mySerializer.Deserialize(myStream);


                                    if (loadedQueue.Items.Where(i => i.Status == QueueItemStatus.Transferred) != null)
                                    {
                                        // Pruning depends on how many transferred items there are:
                                        // below 100, only items transferred more than 15 days ago
                                        // go. For example, an item transferred 16 days ago is
                                        // dropped and one from 10 days ago is kept. At 100 or
                                        // more, anything transferred on an earlier calendar day
                                        // goes.
                                        if ( loadedQueue.Items.Where(i => i.Status == QueueItemStatus.Transferred).Count() < 100) //Slet alle transferreder der er ældre end 15 dage
                                        {
                                            if (loadedQueue.Items.Where(i => i.Status == QueueItemStatus.Transferred && i.Transferred.AddDays(15) < DateTime.Now) != null)
                                            {
                                                // ToList takes a snapshot first, because removing
                                                // from the collection while enumerating the live
                                                // Where query would throw InvalidOperationException.
                                                foreach (JournalizationQueueItem itemToRemove in loadedQueue.Items.Where(i => i.Status == QueueItemStatus.Transferred && i.Transferred.AddDays(15) < DateTime.Now).ToList())
                                                {
                                                    // Removing through Items raises no
                                                    // CollectionChanged; the freshly deserialized queue
                                                    // has no subscribers at this point.
                                                    loadedQueue.Items.Remove(itemToRemove);
                                                    LocalCache.DeleteDirectory(itemToRemove); //Fjern thumbnail med
                                                }
                                            }
                                        }
                                        else // Slet alle transferreder der er ældre end 1 dag
                                        {
                                            // Compares calendar dates, not times: an item
                                            // transferred yesterday at 23:59 has Date+1 equal to
                                            // today and is removed at 00:01.
                                            if (loadedQueue.Items.Where(i => i.Status == QueueItemStatus.Transferred && i.Transferred.Date.AddDays(1) <= DateTime.Today) != null)
                                            {
                                                foreach (JournalizationQueueItem itemToRemove in loadedQueue.Items.Where(i => i.Status == QueueItemStatus.Transferred && i.Transferred.Date.AddDays(1) <= DateTime.Today).ToList())
                                                {
                                                    loadedQueue.Items.Remove(itemToRemove);
                                                    LocalCache.DeleteDirectory(itemToRemove); //Fjern thumbnail med
                                                }
                                            }
                                        }
                                    }

                                    instance = loadedQueue;
                                }

                                // Runs only after a successful load, once instance already points
                                // at the pruned queue; if deserialization throws it is skipped.
                                LocalCache.PersistQueue();
                            }
                            catch (Exception x)
                            {
                                // Missing file, malformed XML and I/O errors all end here and are
                                // only tracked as "Error 534"; the getter still returns the
                                // current instance.
                                Helpers.TrackEvent("Error 534", x.Message);
                            }
                        }
                    }
                }

                // Runs on every read, not just after loading: each item whose
                // CurrentItem.Description is empty gets its Subject copied in.
                if (instance.Items.Where(i => string.IsNullOrEmpty(i.CurrentItem.Description)) != null)
                {
                    foreach (JournalizationQueueItem item in instance.Items.Where(i => string.IsNullOrEmpty(i.CurrentItem.Description)).ToList())
                    {
                        item.CurrentItem.Description = item.CurrentItem.Subject;
                    }

                }

                return instance;
            }
        }

        /// <summary>
        /// RaisePropertyChanged and NotifyPropertyChanged both raise this class's own
        /// PropertyChanged event with the given name; nothing is sent when there are no
        /// subscribers.
        /// </summary>
        public void RaisePropertyChanged(string propertyName)
        {
            if (this.PropertyChanged != null)
            {
                this.PropertyChanged(this, new PropertyChangedEventArgs(propertyName));
            }
        }

        public event PropertyChangedEventHandler PropertyChanged;

        public void NotifyPropertyChanged(string propertyName)
        {
            if (this.PropertyChanged != null)
            {
                this.PropertyChanged(this, new PropertyChangedEventArgs(propertyName));
            }
        }

        /// <summary>
        /// Static count of every item in any status; it reads through Instance, so it can trigger a
        /// reload.
        /// </summary>
        public static int Number
        {
            get
            {
                return Instance.Count;
            }
        }

        public static int Transferred
        {
            get
            {
                if (Instance.Count == 0)
                {
                    return 0;
                }
                else
                {
                    return Instance.Where(i => i.Status == QueueItemStatus.Transferred).Count();
                }
            }
        }

        /// <summary>
        /// Errors and Processing are instance properties, but they count items in the shared
        /// Instance rather than in this object.
        /// </summary>
        public int Errors
        {
            get
            {
                if (Instance.Count == 0)
                    return 0;
                else
                    return Instance.Where(i => i.Status == QueueItemStatus.Error).Count();
            }
        }

        public int Processing
        {
            get
            {
                if (Instance.Count == 0)
                {
                    return 0;
                }
                else
                {
                    return Instance.Where(i => i.Status == QueueItemStatus.Processing).Count();
                }
            }
        }

        /// <summary>
        /// Counts items in any status other than Transferred: 10 items with 4 transferred gives 6.
        /// </summary>
        public int GetJounLogAmountWaiting()
        {
            return Number - JournalizationQueue.Transferred;
        }

        public string HistoryLabel
        {
            get
            {
                // Only Processing and Queued count as busy; Error items do not stop the reload
                // signal.
                int processing = Instance.Count(x => x.Status == QueueItemStatus.Processing);
                int queued = Instance.Count(x => x.Status == QueueItemStatus.Queued);

                if (processing == 0 && queued == 0)
                {
                    if (RefreshDocuments)
                    {
                        RefreshDocuments = false;
                        // Blocks whichever thread reads the label for one second before the
                        // release.
                        System.Threading.Thread.Sleep(1000);
                        ThisAddIn.ReloadDocumentList.Release(); //giv loop mulighed for helt at fjerne listen inden vi genindlæser. Vi må gerne modificere current list.

                    }
                }
                else
                {
                    RefreshDocuments = true;
                }

                // With 10 items of which 4 are transferred, the text is JourLog, then "6", then a
                // space and Awaits.
                return global::Cyvanor.Pritenia.Outlook.AddIn.Language.Language.JourLog + (Number - JournalizationQueue.Transferred) + " " + global::Cyvanor.Pritenia.Outlook.AddIn.Language.Language.Awaits;
            }
            // The assigned value is ignored; setting the property only raises the change
            // notification so that bindings read the getter again.
            set
            {
                NotifyPropertyChanged("HistoryLabel");
            }
        }
    }
}

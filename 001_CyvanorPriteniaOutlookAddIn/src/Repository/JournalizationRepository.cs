/*
 * Holds the shared list of journalization items and a handler in static state, along with helpers
 * that find Outlook mail items, move them and strip two categories from them. Most callers reach a
 * mail through GetMailItem, which looks the item up by its stored entry ID first. If that fails,
 * it searches today's sent mail for a matching hash and writes the found ID back onto the item.
 * DeleteMailItems and UndoJournalization build on that lookup. Errors are swallowed, so a failure
 * shows up as a null result or as nothing happening, never as an exception.
 */
using Cyvanor.Pritenia.Outlook.AddIn.Language;
using Cyvanor.Pritenia.Outlook.AddIn.Utilities.Journalization;
using Microsoft.Office.Interop.Outlook;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Runtime.InteropServices;

namespace Cyvanor.Pritenia.Outlook.AddIn.Repository
{
    class JournalizationRepository
    {
        /// <summary>
        /// Created on first access and shared by the whole process; as a BindingList it raises
        /// change notifications for any control bound to it.
        /// </summary>
        private static BindingList<JournalizationItem> _journalizationItemList = null;
        public static BindingList<JournalizationItem> JournalizationItemList
        {
            get
            {
                if (_journalizationItemList == null)
                {
                    _journalizationItemList = new BindingList<JournalizationItem>();
                }
                return _journalizationItemList;
            }
        }

        /// <summary>
        /// Created on first access; it is a separate instance from the handler that
        /// OutlookToNavRepository creates.
        /// </summary>
        private static JournalizationItemHandler _journalizationItemHandler = null;
        public static JournalizationItemHandler JournalizationItemHandler
        {
            get
            {
                if (_journalizationItemHandler == null)
                {
                    _journalizationItemHandler = new JournalizationItemHandler();
                }
                return _journalizationItemHandler;
            }
        }

        /// <summary>
        /// Handles every included item that has an entry ID. If GetMailItem returns null or the
        /// move throws, the catch skips that item and the loop goes on with the rest.
        /// </summary>
        public static void DeleteMailItems()
        {
            foreach (var item in JournalizationItemList)
            {
                if (!string.IsNullOrEmpty(item.oMailItemEntryID) && item.Include)
                {
                    try
                    {
                        Microsoft.Office.Interop.Outlook.MailItem mailItem = GetMailItem(item);
                        mailItem = mailItem.Move(Globals.ThisAddIn.DeletedMailsFolder);
                        // Move returns the moved item, and its entry ID is stored so later lookups
                        // find the mail in its new folder.
                        item.oMailItemEntryID = mailItem.EntryID;

                        // The queue is persisted after each move, so the saved entry IDs match
                        // where each mail now lies even if a later item fails.
                        AddIn.Utilities.Journalization.LocalCache.PersistQueue();
                    }
                    catch (System.Exception) { }
                }
            }
        }

        /// <summary>
        /// Null gives false. Otherwise the item must be of type Mail and either carry an entry ID
        /// or be flagged ToAssignCategory.
        /// </summary>
        public static bool IsJournalizationMail(JournalizationItem journalizationItem)
        {
            if (journalizationItem != null && (!string.IsNullOrEmpty(journalizationItem.oMailItemEntryID)
                || journalizationItem.ToAssignCategory) && journalizationItem.Type == JournalizationItem.ItemType.Mail)
            {
                return true;
            }
            else
            {
                return false;
            }
        }

        /// <summary>
        /// Each call opens a new Application and MAPI namespace. An empty ID, a lookup error or an
        /// item that is not a mail all return null.
        /// </summary>
        public static Microsoft.Office.Interop.Outlook.MailItem GetMailItemFromID(string entryId)
        {
            if (String.IsNullOrEmpty(entryId))
            {
                return null;
            }

            try
            {
                return ((_NameSpace)new Microsoft.Office.Interop.Outlook.Application().GetNamespace("MAPI")).GetItemFromID(entryId, Type.Missing) as Microsoft.Office.Interop.Outlook.MailItem;

            }
            catch
            {
                return null;
            }
        }

        /// <summary>
        /// Items with no entry ID and no ToAssignCategory flag return null at once. Items flagged
        /// ToAssignCategory but without an ID fail the ID lookup, which returns null for an empty
        /// ID, and go on to the sent-folder hash search.
        /// </summary>
        public static Microsoft.Office.Interop.Outlook.MailItem GetMailItem(JournalizationItem journalizationItem)
        {
            var oMailItemEntryID = journalizationItem.oMailItemEntryID;

            if (string.IsNullOrEmpty(oMailItemEntryID) && !journalizationItem.ToAssignCategory)
            {
                return null;
            }

            try
            {
                MailItem mail = GetMailItemFromID(oMailItemEntryID);
                if (mail != null)
                {
                    return mail;
                }

                return GetMailItemFromSentFolder(journalizationItem);
            }
            catch
            {
                return null;
            }
        }

        /// <summary>
        /// Removes the categories and saves, keeping the COM reference alive because the same
        /// object is moved next. The mail goes back to the folder in oMAPIFolderEntryID unless
        /// journalization was postponed.
        /// </summary>
        public static void UndoJournalization(JournalizationQueueItem journalizationQueueItem)
        {
            Microsoft.Office.Interop.Outlook.MailItem mailItem = GetMailItem(journalizationQueueItem.CurrentItem);
            if (mailItem != null)
            {
                RemoveCategoryAndSave(ref mailItem, true);

                try
                {
                    if (!journalizationQueueItem.PostponeJournalization)
                    {
                        // If the folder ID resolves to null, Move throws and the catch leaves the
                        // mail where it is.
                        mailItem = mailItem.Move(GetFolderItem(journalizationQueueItem.CurrentItem.oMAPIFolderEntryID));
                    }
                }
                catch { }

                Marshal.ReleaseComObject(mailItem);
            }
        }

        /// <summary>
        /// Searches the default Sent Items folder, newest first, for a mail whose hash equals the
        /// stored MailHash. On a match it records the mail's entry ID on the item so that later
        /// lookups succeed by ID. No match or any error gives null.
        /// </summary>
        private static Microsoft.Office.Interop.Outlook.MailItem GetMailItemFromSentFolder(JournalizationItem journalizationItem)
        {
            try
            {
                _Items sentItems = (_Items)new Microsoft.Office.Interop.Outlook.Application().GetNamespace("MAPI").GetDefaultFolder(OlDefaultFolders.olFolderSentMail).Items;
                sentItems.Sort("[SentOn]", true);
                // DateTime.Today is midnight of the current day, formatted with "g" (short date
                // and time in the current culture), so only mail sent today is searched.
                string filter = "[SentOn] >= '" + DateTime.Today.ToString("g") + "'";
                foreach (var mailItem in sentItems.Restrict(filter))
                {
                    var oMailItem = mailItem as Microsoft.Office.Interop.Outlook.MailItem;
                    Microsoft.Office.Interop.Outlook.MailItem oMail = oMailItem;

                    if (oMailItem != null)
                    {
                        var mailHash = AddIn.Utilities.Journalization.JournalizationItemHandler.GetMailHash(oMail);

                        if (mailHash == journalizationItem.MailHash)
                        {
                            journalizationItem.oMailItemEntryID = oMail.EntryID;
                            return oMail;
                        }
                    }
                }
            } catch { }

            return null;
        }

        /// <summary>
        /// Resolves a folder through a fresh MAPI namespace. An empty ID or a failed lookup returns
        /// null.
        /// </summary>
        public static MAPIFolder GetFolderItem(string entryId)
        {
            if (String.IsNullOrEmpty(entryId))
            {
                return null;
            }

            try
            {
                MAPIFolder folder;
                folder = ((_NameSpace)new Microsoft.Office.Interop.Outlook.Application().GetNamespace("MAPI")).GetFolderFromID(entryId, Type.Missing);
                return folder;
            }
            catch (System.Exception)
            {
                return null;
            }
        }

        /// <summary>
        /// Null returns an empty string. The first occurrence of each of the two Language category
        /// names is cut out of the Categories text, and surrounding separators stay as they are.
        /// Without skipSave the mail is saved and its COM object released, and the saved categories
        /// are returned. With skipSave the edited text is returned unsaved and the caller keeps the
        /// object.
        /// </summary>
        public static string RemoveCategory(Microsoft.Office.Interop.Outlook.MailItem item, Boolean skipSave = false)
        {
            if (item == null)
            {
                return String.Empty;
            }

            try
            {
                var removeList = new List<string>()
                {
                    Language.Language.createdInPritenia,
                    Language.Language.CyvanorLegalUploadInProgress
                };

                foreach (var value in removeList)
                {
                    // Categories is read again on each pass because the first removal may have
                    // changed or emptied it.
                    if (!string.IsNullOrEmpty(item.Categories))
                    {
                        int index = item.Categories.IndexOf(value);
                        if (index >= 0)
                        {
                            item.Categories = item.Categories.Remove(index, value.Length);
                        }
                    }
                }

                if (!skipSave)
                {
                    item.Save();
                    string categories = item.Categories;
                    Marshal.ReleaseComObject(item);
                    return categories;
                }
            } catch { }

            return item.Categories;
        }

        /// <summary>
        /// Performs the same removal as RemoveCategory but always saves. The COM object is released
        /// unless skipReleaseObject is set, which lets the caller keep using the item. Errors are
        /// swallowed.
        /// </summary>
        public static void RemoveCategoryAndSave(ref Microsoft.Office.Interop.Outlook.MailItem item, Boolean skipReleaseObject = false)
        {
            if (item == null)
            {
                return;
            }

            try
            {
                var removeList = new List<string>()
                {
                    Language.Language.createdInPritenia,
                    Language.Language.CyvanorLegalUploadInProgress
                };

                foreach (var value in removeList)
                {
                    if (!string.IsNullOrEmpty(item.Categories))
                    {
                        int index = item.Categories.IndexOf(value);
                        if (index >= 0)
                        {
                            item.Categories = item.Categories.Remove(index, value.Length);
                        }
                    }
                }

                item.Save();
                if (!skipReleaseObject)
                {
                    Marshal.ReleaseComObject(item);
                }
            }
            catch { }
        }

        public static void ClearJournalizationList()
        {
            // Empties the shared list, and controls bound to it are notified.
            JournalizationItemList.Clear();
        }

        public static void AddItemToJournalizationItemList(JournalizationItem JournalizationItem)
        {
            // Appends without any duplicate check.
            JournalizationItemList.Add(JournalizationItem);
        }

        public static void AddListJournalizationItemList(List<JournalizationItem> journalizationItemList)
        {
            // Items are appended in the order given, each raising its own change notification.
            foreach (var item in journalizationItemList)
            {
                AddItemToJournalizationItemList(item);
            }
        }
    }
}

/*
 * A window that lists a matter's documents as a folder tree and attaches the selected ones to the
 * current mail. The constructor starts an async fetch of contact entries. The fetch splits the
 * entries into folder headers and file contents by indentation, then hands both lists to
 * UpdateDocumentUI. That method builds a flat folder list, or, when subfolders are enabled, a
 * nested tree through AddChildNodes. The Add button or Shift+M resolves each selected node to a
 * local file, downloading it when its path is an http address. Each file is passed to the
 * FormRegion given at construction, and then the window closes.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.IO;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using Cyvanor.Pritenia.Outlook.AddIn.Repository;
using Cyvanor.Pritenia.Outlook.AddIn.UI.MainParts;
using Cyvanor.Pritenia.Shared.Data.Model;

namespace Cyvanor.Pritenia.Outlook.AddIn.UI.FormRegionParts
{
	public partial class AddDocument : Window
	{
		/// <summary>
		/// Lets UpdateDocumentUI re-queue itself on the tree's dispatcher when it is called from
		/// another thread.
		/// </summary>
		private delegate void UpdateDocumentUIDelegate(IList<ContactEntry> headers, IList<ContactEntry> contents, TreeView tv, string searchString);

		private BackgroundWorker bgw;

		private List<string> _filteredContentURL = null;

		/// <summary>
		/// The matter number from the constructor, used again when a SharePoint document must be
		/// downloaded.
		/// </summary>
		private string _curJobNo;

		public KeyEventHandler txtSearch_Documents_PreviewKeyUp
		{
			get;
			set;
		}

		public event EventHandler ConvertDocumentsToPdf;

		/// <summary>
		/// The mail panel that receives every attachment; the constructor casts the passed object
		/// to FormRegion, so any other type throws there.
		/// </summary>
		private FormRegion _currentMailPanel;

		public AddDocument(string matterNo, object currentPanel, bool ConvertToPdf)
		{
			InitializeComponent();
			tvAddDocuments.ContactNo = matterNo;
			_curJobNo = matterNo;
			// The call is async void, so the constructor continues after its first await and the
			// tree fills in later.
			GetSharepointContactEntries(matterNo);
			tvAddDocuments.MoreFilterVisibilityChanged += tvAddDocuments_MoreFilterVisibilityChanged;
			_currentMailPanel = (FormRegion)currentPanel;
			chbConvertWordDocs.IsChecked = ConvertToPdf;
			tvAddDocuments.tvDocumentEntries.PreviewKeyUp += tv_PreviewKeyUp;
			bgw = new BackgroundWorker();
			bgw.DoWork += bgw_DoWork;
			bgw.Disposed += bgw_Disposed;
			bgw.RunWorkerCompleted += bgw_RunWorkerCompleted;
			_filteredContentURL = new List<string>();
		}

		/// <summary>
		/// The window grows from 360 to 450 units tall while the extra filter area is shown.
		/// </summary>
		private void tvAddDocuments_MoreFilterVisibilityChanged(Visibility visibility)
		{
			if (visibility == Visibility.Collapsed)
			{
				addDocument.Height = 360.0;
			}
			else
			{
				addDocument.Height = 450.0;
			}
		}

		private void btnCancel_Click(object sender, RoutedEventArgs e)
		{
			tvAddDocuments.DeselectAllItems();
			Close();
		}

		/// <summary>
		/// Empty matter numbers leave the tree untouched. Any failure in the fetch or tree build is
		/// logged and shown as message 003 rather than rethrown.
		/// </summary>
		private async void GetSharepointContactEntries(string contactNo)
		{
			if (string.IsNullOrEmpty(contactNo))
			{
				return;
			}
			try
			{
				List<ContactEntry> records = await NAVServiceRepository.NAVService.GetContactEntriesAsync(contactNo);
				List<ContactEntry> headers = new List<ContactEntry>();
				List<ContactEntry> contents = new List<ContactEntry>();
				// With subfolders, a header's Indentation equals the number of '/' in its
				// FolderName, and a file sits one level deeper. For example, folder "Case/Mail"
				// has Indentation 1, and its files have 2. Without subfolders, only levels 0 and 1
				// are used.
				if (NAVServiceRepository.NAVService.GetShowSubFolders())
				{
					headers = records.Where(x => x.Indentation == x.FolderName.Count(c => c == '/')).ToList();
					contents = records.Where(x => x.Indentation == x.FolderName.Count(c => c == '/') + 1).ToList();
				}
				else
				{
					headers = records.Where(x => x.Indentation == 0).ToList();
					contents = records.Where(x => x.Indentation == 1).ToList();
				}
				UpdateDocumentUI(headers, contents, tvAddDocuments.tvDocumentEntries, string.Empty);
			}
			catch (Exception ex)
			{
				Cyvanor.Pritenia.Shared.Data.Helpers.Helpers.TrackEvent("Error 003", ex.Message);
				Cyvanor.Pritenia.Outlook.AddIn.Utilities.Logging.Error(ex.Message + ex.StackTrace);
				System.Windows.Forms.MessageBox.Show(ex.Message, "Message ID:003 - " + Cyvanor.Pritenia.Outlook.AddIn.Language.Language.msg_error_caption);
			}
		}

		private void UpdateDocumentUI(IList<ContactEntry> headers, IList<ContactEntry> contents, TreeView tv, string searchString)
		{
			// Calls from a non-UI thread are posted to the dispatcher with the same arguments and
			// run asynchronously there.
			if (!tv.Dispatcher.CheckAccess())
			{
				tv.Dispatcher.BeginInvoke(new UpdateDocumentUIDelegate(UpdateDocumentUI), headers, contents, tv, searchString);
				return;
			}
			tv.Visibility = Visibility.Visible;
			tv.Items.Clear();
			int itemCounter = 0;
			IOrderedEnumerable<ContactEntry> orderedHeaders = headers.OrderBy(header => header.FolderName + "/");
			// In subfolder mode, only top-level headers start recursion; the return skips the flat
			// build below.
			if (NAVServiceRepository.NAVService.GetShowSubFolders())
			{
				foreach (ContactEntry item in orderedHeaders.Where(i => i.Indentation == 0))
				{
					AddChildNodes(item, headers, contents, tv, searchString, itemCounter);
				}
				return;
			}
			foreach (ContactEntry record in orderedHeaders)
			{
				// Matching uses the exact folder path and a case-insensitive substring of
				// Description; an empty searchString matches every file with a non-null
				// Description.
				List<ContactEntry> contentsInFolder = contents.Where(c => c.FolderName == record.FolderName).Where(c => c.Description != null && c.Description.ToLower().Contains(searchString.ToLower()))
					.ToList();
				// A folder with no matches is hidden only while a search is active; with no
				// search, empty folders still appear with "(0)".
				if (contentsInFolder.Count <= 0 && !string.IsNullOrEmpty(searchString))
				{
					continue;
				}
				// TabIndex numbers run in tree order across headers and files: header 1, its two
				// files 2 and 3, next header 4.
				itemCounter++;
				string headerFolderName = record.Description + " (" + contentsInFolder.Count + ")";
				string headerDescriptionForCsharpFilter = string.Empty;
				string headerFolderNameForLookup = record.FolderName;
				if (!string.IsNullOrEmpty(record.Description))
				{
					// Spaces and hyphens are removed, so "Client - Letters" becomes
					// "ClientLetters".
					headerDescriptionForCsharpFilter = record.Description.Replace(" ", string.Empty).Replace("-", string.Empty);
				}
				Helpers.AbaTreeViewItem header = MainObjectHub.Main.CreateTreeViewItem(headerFolderName, "Blank Folder.png", headerDescriptionForCsharpFilter, headerFolderNameForLookup, "");
				header.TabIndex = itemCounter;
				tv.Items.Add(header);
				foreach (ContactEntry entry in contentsInFolder)
				{
					string itemName = "";
					string url = "";
					string image = "";
					string source = "";
					DateTime? lastEditedDtTm = null;
					string fileExtension = string.Empty;
					string timestamp = "";
					itemCounter++;
					if (NAVServiceRepository.NAVService.GetTimestampBeforeFilename())
					{
						itemName = entry.Description;
						// When the timestamp goes before the file name, the date text is passed
						// separately in timestamp and the name stays bare; otherwise the date is
						// appended to the name.
						timestamp = "(" + entry.CreationTime.ToLocalTime().ToString("dd-MM-yyy HH:mm") + ")";
					}
					else
					{
						itemName = entry.Description + " (" + entry.CreationTime.ToLocalTime().ToString("dd-MM-yyy HH:mm") + ")";
					}
					lastEditedDtTm = entry.CreationTime;
					url = entry.Url;
					if (!string.IsNullOrEmpty(entry.Url))
					{
						// The file extension is used only to pick the icon.
						fileExtension = Path.GetExtension(entry.Url).ToLower();
					}
					if (!string.IsNullOrEmpty(entry.DataSourceFile))
					{
						source = entry.DataSourceFile;
					}
					image = Cyvanor.Pritenia.Outlook.AddIn.Utilities.Utilities.GetResourceFileNameForFileExtension(fileExtension);
					// The node keeps the entry's Url and source file, which AttachItemToMail later
					// reads back from the node.
					Helpers.AbaTreeViewItem item = MainObjectHub.Main.CreateTreeViewItem(itemName, image, entry.Description, url, source, lastEditedDtTm, isFileNode: true, timestamp, headerFolderNameForLookup, entry.ExternalDocumentId);
					item.TabIndex = itemCounter;
					item.ContactEntryNo = entry.EntryNo;
					header.Items.Add(item);
				}
			}
		}

		/// <summary>
		/// Builds one folder node, its files, then recurses into its direct subfolders with the new
		/// node as parent. itemCounter is passed by value, so each call numbers from the value it
		/// receives.
		/// </summary>
		private void AddChildNodes(ContactEntry record, IList<ContactEntry> headers, IList<ContactEntry> contents, TreeView tv, string searchString, int itemCounter, TreeViewItem parentItem = null)
		{
			List<ContactEntry> contentsInFolder = (from c in contents
				where c.FolderName == record.FolderName
				select c).Where(c => c.Description != null && c.Description.ToLower().Contains(searchString.ToLower())).ToList();
			// A direct subfolder has the path parentPath + "/" + its own Description and is one
			// level deeper. For example, "Case/Mail" at level 1 has "Case/Mail/In" at level 2.
			List<ContactEntry> headersInFolder = (from c in headers
				where c.FolderName == record.FolderName + "/" + c.Description
				where c.Indentation == record.Indentation + 1
				select c).ToList();
			// Files whose path starts with this folder's path, including nested ones, give the
			// count shown in the header label.
			List<ContactEntry> filterList = (from c in contents
				where c.FolderName.StartsWith(record.FolderName)
				select c).Where(c => c.Description != null && c.Description.ToLower().Contains(searchString.ToLower())).ToList();
			int filterListCount = 0;
			if (filterList != null)
			{
				filterListCount = filterList.Count();
			}
			// During a search, a folder is skipped only if it has no direct matches and no
			// subfolders at all.
			if (contentsInFolder.Count <= 0 && !string.IsNullOrEmpty(searchString) && headersInFolder.Count <= 0)
			{
				return;
			}
			itemCounter++;
			string headerFolderName = record.Description + " (" + filterListCount + ")";
			string headerDescriptionForCsharpFilter = string.Empty;
			string headerFolderNameForLookup = record.FolderName;
			if (!string.IsNullOrEmpty(record.Description))
			{
				headerDescriptionForCsharpFilter = record.Description.Replace(" ", string.Empty).Replace("-", string.Empty);
			}
			Helpers.AbaTreeViewItem header = MainObjectHub.Main.CreateTreeViewItem(headerFolderName, "Blank Folder.png", headerDescriptionForCsharpFilter, headerFolderNameForLookup, "");
			header.TabIndex = itemCounter;
			if (parentItem == null)
			{
				tv.Items.Add(header);
			}
			else
			{
				parentItem.Items.Add(header);
			}
			foreach (ContactEntry entry in contentsInFolder)
			{
				string itemName = "";
				string url = "";
				string image = "";
				string source = "";
				DateTime? lastEditedDtTm = null;
				string fileExtension = string.Empty;
				string timestamp = "";
				itemCounter++;
				if (NAVServiceRepository.NAVService.GetTimestampBeforeFilename())
				{
					itemName = entry.Description;
					// As in UpdateDocumentUI, timestamp holds the date text and fileExtension holds
					// the file extension.
					timestamp = "(" + entry.CreationTime.ToLocalTime().ToString("dd-MM-yyy HH:mm") + ")";
				}
				else
				{
					itemName = entry.Description + " (" + entry.CreationTime.ToLocalTime().ToString("dd-MM-yyy HH:mm") + ")";
				}
				lastEditedDtTm = entry.CreationTime;
				url = entry.Url;
				if (!string.IsNullOrEmpty(entry.Url))
				{
					fileExtension = Path.GetExtension(entry.Url).ToLower();
				}
				if (!string.IsNullOrEmpty(entry.DataSourceFile))
				{
					source = entry.DataSourceFile;
				}
				image = Cyvanor.Pritenia.Outlook.AddIn.Utilities.Utilities.GetResourceFileNameForFileExtension(fileExtension);
				Helpers.AbaTreeViewItem item = MainObjectHub.Main.CreateTreeViewItem(itemName, image, entry.Description, url, source, lastEditedDtTm, isFileNode: true, timestamp, headerFolderNameForLookup, entry.ExternalDocumentId);
				item.TabIndex = itemCounter;
				item.ContactEntryNo = entry.EntryNo;
				header.Items.Add(item);
			}
			foreach (ContactEntry subHeader in headersInFolder)
			{
				itemCounter++;
				// The new header is passed as parent, so subfolders nest under it instead of under
				// the tree root.
				AddChildNodes(subHeader, headers, contents, tv, searchString, itemCounter, header);
			}
		}

		private void btnAdd_Click(object sender, RoutedEventArgs e)
		{
			AttachItemsToMail();
		}

		private void tv_PreviewKeyUp(object sender, KeyEventArgs e)
		{
			// The equality test means only Shift may be held; Ctrl+Shift+M does not attach.
			if (e.Key == Key.M && Keyboard.Modifiers == ModifierKeys.Shift)
			{
				AttachItemsToMail();
			}
		}

		private void AttachItemsToMail()
		{
			// With nothing selected, the window just closes.
			if (tvAddDocuments.SelectedItems.Count == 0)
			{
				btnCancel_Click(null, null);
				return;
			}
			try
			{
				// An exception on one item stops the remaining items. It is reported as message
				// 005, and the finally block still deselects and closes the window.
				foreach (Helpers.AbaTreeViewItem item in tvAddDocuments.SelectedItems)
				{
					AttachItemToMail(item);
				}
				tvAddDocuments.DeselectAllItems();
			}
			catch (Exception ex)
			{
				Cyvanor.Pritenia.Shared.Data.Helpers.Helpers.TrackEvent("Error 005", ex.Message);
				MessageBox.Show(ex.Message, "Message ID:005 " + Cyvanor.Pritenia.Outlook.AddIn.Language.Language.msg_error_caption);
			}
			finally
			{
				btnCancel_Click(null, null);
			}
			try
			{
				// The temporary download folder is removed after the window closes; failures here
				// are ignored.
				string tempFolder = Path.GetTempPath() + "PriteniaOutlookTemp";
				if (Directory.Exists(tempFolder))
				{
					Directory.Delete(tempFolder, recursive: true);
				}
			}
			catch (Exception)
			{
			}
		}

		private void AttachItemToMail(Helpers.AbaTreeViewItem item)
		{
			// Nodes without a Tag are not attachable and are skipped silently.
			if (item.Tag == null)
			{
				return;
			}
			string fullPath = item.FullPathAndName;
			string fileName = item.ShortSafeFileName;
			if (string.IsNullOrEmpty(fullPath))
			{
				MessageBox.Show(Cyvanor.Pritenia.Outlook.AddIn.Language.Language.Documents_DocNotFound, "Message ID:006 " + Cyvanor.Pritenia.Outlook.AddIn.Language.Language.msg_error_caption);
				return;
			}
			// http paths are downloaded using the matter number; the result must be an existing
			// local file before it is attached.
			fullPath = (fullPath.StartsWith("http") ? Main.getFileFromSharePoint(item, _curJobNo) : fullPath);
			if (string.IsNullOrEmpty(fullPath) || !File.Exists(fullPath))
			{
				MessageBox.Show(Cyvanor.Pritenia.Outlook.AddIn.Language.Language.Documents_FileNotFound + "\n" + fileName, "Message ID:007 " + Cyvanor.Pritenia.Outlook.AddIn.Language.Language.msg_error_caption);
				return;
			}
			// The attachment name comes from the resolved local file, replacing the node's short
			// name; an unset checkbox counts as no conversion.
			fileName = Path.GetFileName(fullPath);
			_currentMailPanel.AddAttachement(fullPath, fileName, chbConvertWordDocs.IsChecked.GetValueOrDefault());
		}

		private void bgw_RunWorkerCompleted(object sender, RunWorkerCompletedEventArgs e)
		{
		}

		private void bgw_Disposed(object sender, EventArgs e)
		{
		}

		private void bgw_DoWork(object sender, DoWorkEventArgs e)
		{
			while (bgw.IsBusy)
			{
				if (bgw.CancellationPending)
				{
					e.Cancel = true;
					break;
				}
			}
		}

		private void chbConvertWordDocs_Checked(object sender, RoutedEventArgs e)
		{
			CheckBox chb = (CheckBox)sender;
			if (this.ConvertDocumentsToPdf != null)
			{
				// The event's sender is the checkbox's nullable bool value, not the window, so
				// handlers must cast it as such.
				this.ConvertDocumentsToPdf(chb.IsChecked, new EventArgs());
			}
		}
	}
}

/*
 * Stages items for later upload in a local cache under the user's roaming application data folder,
 * with one subfolder per queue id. The Queue methods write an attachment, file, report or mail
 * into that subfolder; all except QueueReport record the written path in the item's TempFileName.
 * PersistQueueItem and PersistQueue write queue state as XML beside those subfolders.
 * SaveFromQueue passes a queued item to SharePointAsynch for upload, and ClearTempFolders and
 * DeleteDirectory remove subfolders afterwards.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Xml;
using System.Xml.Serialization;
using Cyvanor.Pritenia.Outlook.AddIn.Language;
using Cyvanor.Pritenia.Outlook.AddIn.Repository;
using Cyvanor.Pritenia.Outlook.Service;
using Cyvanor.Pritenia.Shared.Data;
using Cyvanor.Pritenia.Shared.Data.Helpers;
using Microsoft.Office.Interop.Outlook;

namespace Cyvanor.Pritenia.Outlook.AddIn.Utilities.Journalization
{
	public class LocalCache
	{
		/// <summary>
		/// The file name comes from Description when it is set, otherwise from OriginalTxt. When
		/// ExtensionExists does not report success for Description, the extension of OriginalTxt is
		/// appended, so Description "Invoice" with OriginalTxt "scan.pdf" gets the pdf extension.
		/// </summary>
		internal static OperationResult QueueAttachement(JournalizationItem journalizationItem, string queueId)
		{
			OperationResult operationResult = new OperationResult();
			Utilities utilities = new Utilities();
			string fileName = string.Empty;
			if (!string.IsNullOrEmpty(journalizationItem.Description))
			{
				operationResult = utilities.ExtensionExists(journalizationItem.Description);
				if (!operationResult.Succes)
				{
					fileName = journalizationItem.Description + WPFutil.GetExtensionFromFileName(journalizationItem.OriginalTxt);
				}
				else
				{
					fileName = journalizationItem.Description;
				}
			}
			else
			{
				fileName = journalizationItem.OriginalTxt;
			}
			fileName = utilities.RemoveIllegalCharacters(fileName);
			// Object must be an Attachment: any other type fails at the cast, and a null throws
			// ArgumentNullException before any folder is created.
			Microsoft.Office.Interop.Outlook.Attachment attachment = (Microsoft.Office.Interop.Outlook.Attachment)journalizationItem.Object;
			if (attachment == null)
			{
				throw new ArgumentNullException("oAttachement");
			}
			string queueFolder = LocalCache.LocalCacheDirectory + "\\" + queueId;
			if (!Directory.Exists(queueFolder))
			{
				Directory.CreateDirectory(queueFolder);
			}
			string filePath = queueFolder + "\\" + fileName;
			// TrimFilePathAndName may rewrite the path, so it runs before the save and
			// TempFileName keeps the trimmed value.
			utilities.TrimFilePathAndName(ref filePath);
			attachment.SaveAsFile(filePath);
			journalizationItem.TempFileName = filePath;
			operationResult.Succes = true;
			return operationResult;
		}

		internal static OperationResult QueueFile(JournalizationItem journalizationItem, string orgFileFullName, string fileName, string contactNo, bool saveOnMatter, DateTime receivedTime, string folderName, string queueId)
		{
			OperationResult operationResult = new OperationResult();
			Utilities utilities = new Utilities();
			string queueFolder = LocalCache.LocalCacheDirectory + "\\" + queueId;
			string targetPath = queueFolder + "\\" + fileName;
			utilities.TrimFilePathAndName(ref targetPath);
			if (!Directory.Exists(queueFolder))
			{
				Directory.CreateDirectory(queueFolder);
			}
			// TempFileName is set before the copy, so it holds the target path even when the user
			// declines to overwrite below.
			journalizationItem.TempFileName = targetPath;
			FileInfo sourceFileInfo = new FileInfo(orgFileFullName);
			FileInfo targetFileInfo = new FileInfo(targetPath);
			// A file already in the queue folder is replaced only when the user answers Yes; No
			// returns a failed result and leaves the old file in place.
			if (targetFileInfo.Exists)
			{
				if (System.Windows.Forms.MessageBox.Show(Language.Language.OutlookNavInteraction_QuestionDialog1 + targetFileInfo.Name + Language.Language.OutlookNavInteraction_QuestionDialog2, "Message ID:158 " + Language.Language.msg_information_caption, System.Windows.Forms.MessageBoxButtons.YesNo, System.Windows.Forms.MessageBoxIcon.Question) == System.Windows.Forms.DialogResult.Yes)
				{
					sourceFileInfo.CopyTo(targetPath, true);
					targetFileInfo.CreationTime = sourceFileInfo.CreationTime;
				}
				else
				{
					operationResult.Succes = false;
					operationResult.AddMessage("Error saving file");
					return operationResult;
				}
			}
			else
			{
				sourceFileInfo.CopyTo(targetPath, false);
				targetFileInfo.CreationTime = sourceFileInfo.CreationTime;
			}
			operationResult.Succes = true;
			return operationResult;
		}

		/// <summary>
		/// Names the .msg from the current tick count and the contact number, so ticks
		/// 638000000000000000 with contact "C100" give "638000000000000000_C100.msg" and repeated
		/// saves for one contact stay apart. An empty contact number fails before any folder is
		/// created.
		/// </summary>
		internal static OperationResult QueueReport(ReportItem objReport, string contactNo, bool saveOnMatter, string queueId)
		{
			OperationResult operationResult = new OperationResult();
			Utilities utilities = new Utilities();
			if (string.IsNullOrEmpty(contactNo))
			{
				operationResult.Succes = false;
				operationResult.AddMessage(Language.Language.OutlookNavInteractionErrorMessage4);
				return operationResult;
			}
			string queueFolder = LocalCache.LocalCacheDirectory + "\\" + queueId;
			if (!Directory.Exists(queueFolder))
			{
				Directory.CreateDirectory(queueFolder);
			}
			string filePath = queueFolder + "\\" + DateTime.Now.Ticks.ToString() + "_" + contactNo + ".msg";
			utilities.TrimFilePathAndName(ref filePath);
			objReport.SaveAs(filePath, OlSaveAsType.olMSG);
			operationResult.Succes = true;
			return operationResult;
		}

		/// <summary>
		/// The name is the cleaned description, or the cleaned subject when that is empty, or the
		/// localized empty-subject text when the subject is null; the sender name is also copied
		/// onto the item.
		/// </summary>
		internal static OperationResult QueueMail(JournalizationItem journalizationItem, MailItem oMail, string description, string contactNo, bool saveOnMatter, string folderName, string queueId)
		{
			OperationResult operationResult = new OperationResult();
			if (oMail == null)
			{
				operationResult.Succes = false;
				operationResult.AddMessage("Mail Item is empty.");
				return operationResult;
			}
			string queueFolder = LocalCache.LocalCacheDirectory + "\\" + queueId;
			if (!Directory.Exists(queueFolder))
			{
				Directory.CreateDirectory(queueFolder);
			}
			Utilities utilities = new Utilities();
			// Cleaning runs before the emptiness check, so a description made only of characters
			// it removes also falls back to the subject.
			description = utilities.RemoveIllegalCharacters(description);
			if (string.IsNullOrEmpty(description))
			{
				if (oMail.Subject != null)
				{
					description = utilities.RemoveIllegalCharacters(oMail.Subject);
				}
				else
				{
					description = Language.Language.MailEmptySubject;
				}
			}
			string fileName = description;
			// Trailing dots are removed one at a time, so "Minutes.." becomes "Minutes" before any
			// ".msg" is added.
			while (fileName.EndsWith("."))
			{
				fileName = fileName.Substring(0, fileName.Length - 1);
			}
			string filePath = queueFolder + "\\" + fileName;
			// Only Email items get the .msg extension; other item types are saved under the bare
			// name.
			if (journalizationItem.Type == JournalizationItem.ItemType.Email)
			{
				filePath += ".msg";
			}
			utilities.TrimFilePathAndName(ref filePath);
			journalizationItem.TempFileName = filePath;
			journalizationItem.AuthorFullName = oMail.SenderName;
			oMail.SaveAs(filePath, Type.Missing);
			new OutlookUtilies().NoOfEmailAttachments(oMail);
			operationResult.Succes = true;
			return operationResult;
		}

		/// <summary>
		/// Writes one queue item as qitem.xml in its own subfolder, replacing any earlier copy, by
		/// passing the serializer output through a MemoryStream into an XmlDocument. Errors are
		/// only tracked as "Error 525", and a fresh OperationResult is returned either way.
		/// </summary>
		internal static OperationResult PersistQueueItem(JournalizationQueueItem queueItem)
		{
			OperationResult operationResult = new OperationResult();
			string queueFolder = LocalCache.LocalCacheDirectory + "\\" + queueItem.QueueId;
			if (!Directory.Exists(queueFolder))
			{
				Directory.CreateDirectory(queueFolder);
			}
			string filePath = queueFolder + "\\qitem.xml";
			try
			{
				XmlDocument xmlDocument = new XmlDocument();
				XmlSerializer xmlSerializer = new XmlSerializer(queueItem.GetType());
				using (MemoryStream memoryStream = new MemoryStream())
				{
					xmlSerializer.Serialize(memoryStream, queueItem);
					memoryStream.Position = 0L;
					xmlDocument.Load(memoryStream);
					xmlDocument.Save(filePath);
					memoryStream.Close();
				}
			}
			catch (System.Exception ex)
			{
				Helpers.TrackEvent("Error 525", ex.Message);
			}
			return operationResult;
		}

		/// <summary>
		/// Writes the singleton JournalizationQueue.Instance as queue.xml; AppDataCacheDirectory is
		/// the same folder as LocalCacheDirectory. CreateDirectory does nothing when the folder
		/// exists, and errors are only tracked as "Error 526".
		/// </summary>
		internal static OperationResult PersistQueue()
		{
			OperationResult operationResult = new OperationResult();
			string filePath = LocalCache.AppDataCacheDirectory + "\\queue.xml";
			Directory.CreateDirectory(LocalCache.AppDataCacheDirectory);
			try
			{
				XmlDocument xmlDocument = new XmlDocument();
				XmlSerializer xmlSerializer = new XmlSerializer(JournalizationQueue.Instance.GetType());
				using (MemoryStream memoryStream = new MemoryStream())
				{
					xmlSerializer.Serialize(memoryStream, JournalizationQueue.Instance);
					memoryStream.Position = 0L;
					xmlDocument.Load(memoryStream);
					xmlDocument.Save(filePath);
					memoryStream.Close();
				}
			}
			catch (System.Exception ex)
			{
				Helpers.TrackEvent("Error 526", ex.Message);
			}
			return operationResult;
		}

		/// <summary>
		/// Copies the first result message into Destination. An empty message list makes First
		/// throw, and that, like any exception from the upload, becomes a failed result carrying
		/// the exception text.
		/// </summary>
		internal static OperationResult SaveFromQueue(JournalizationQueueItem qItem)
		{
			OperationResult operationResult = new OperationResult();
			try
			{
				operationResult = new SharePointAsynch().SaveFromQueue(qItem.CurrentItem);
				qItem.CurrentItem.Destination = operationResult.MessageList.First();
			}
			catch (System.Exception ex)
			{
				operationResult.Succes = false;
				operationResult.MessageList.Add(ex.Message);
			}
			return operationResult;
		}

		/// <summary>
		/// A subfolder is deleted when its name matches no QueueId in items, when items is null, or
		/// when an item with that QueueId has status Transferred, so null or empty items removes
		/// every subfolder. Only directories are listed, so queue.xml in the same folder stays. Any
		/// exception, including a missing cache folder, ends the cleanup silently.
		/// </summary>
		public static void ClearTempFolders(List<JournalizationQueueItem> items)
		{
			try
			{
				string[] directories = Directory.GetDirectories(LocalCache.LocalCacheDirectory);
				List<string> queueIds = new List<string>();
				if (items != null && items.Count() > 0)
				{
					queueIds = (from i in items
					select i.QueueId).ToList();
				}
				foreach (string directory in directories)
				{
					string directoryName = Path.GetFileName(directory);
					if (!queueIds.Contains(directoryName) || items == null || items.Where(i => i.QueueId == directoryName && i.Status == QueueItemStatus.Transferred).Count() > 0)
					{
						if (Directory.Exists(directory))
						{
							Directory.Delete(directory, true);
						}
					}
				}
			}
			catch
			{
			}
		}

		/// <summary>
		/// Removes one item's queue subfolder with all its contents; unlike ClearTempFolders,
		/// errors reach the caller.
		/// </summary>
		internal static void DeleteDirectory(JournalizationQueueItem qItem)
		{
			string queueFolder = LocalCache.LocalCacheDirectory + "\\" + qItem.QueueId;
			if (Directory.Exists(queueFolder))
			{
				Directory.Delete(queueFolder, true);
			}
		}

		/// <summary>
		/// Roaming ApplicationData folder that holds one subfolder per queue id.
		/// </summary>
		public static string LocalCacheDirectory = string.Concat(Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData), "\\Pritenia");

		public static string AppDataCacheDirectory = string.Concat(Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData), "\\Pritenia");
	}
}

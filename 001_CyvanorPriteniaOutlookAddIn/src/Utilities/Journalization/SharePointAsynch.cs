/*
 * Uploads one queued journalization item through NAVService.CreateContactEntryInDMS and removes
 * the local copies when the upload succeeds. File items are first copied from their queue path
 * into a temp folder. For mails, the Message-ID is taken from the mail's header text. Text fields
 * are trimmed or defaulted and the queue is saved to disk before the file is sent as base64 with
 * its metadata. SaveReport returns a failed result in every case.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using Cyvanor.Pritenia.Outlook.AddIn.Language;
using Cyvanor.Pritenia.Outlook.AddIn.Repository;
using Cyvanor.Pritenia.Outlook.Service;
using Cyvanor.Pritenia.Shared.Data;
using Cyvanor.Pritenia.Shared.Data.Helpers;
using Microsoft.Office.Interop.Outlook;

namespace Cyvanor.Pritenia.Outlook.AddIn.Utilities.Journalization
{
	internal class SharePointAsynch
	{
		internal OperationResult SaveFromQueue(JournalizationItem item)
		{
			OperationResult operationResult = new OperationResult();
			if (item == null)
			{
				operationResult.Succes = false;
				operationResult.AddMessage("Mail Item is empty.");
				return operationResult;
			}
			Utilities utilities = new Utilities();
			string queuedFilePath = "";
			if (item.Type == JournalizationItem.ItemType.File)
			{
				// File items are first copied into the temp folder. The old queue path is kept in
				// queuedFilePath so its folder can be removed after a successful upload.
				string tempFilePath = utilities.GetTempPriteniaDirectory() + utilities.GetJournalizationItemFilename(item);
				utilities.TrimFilePathAndName(ref tempFilePath);
				queuedFilePath = item.TempFileName;
				FileInfo sourceFileInfo = new FileInfo(item.TempFileName);
				FileInfo targetFileInfo = new FileInfo(tempFilePath);
				item.TempFileName = tempFilePath;
				if (targetFileInfo.Exists && string.Equals(sourceFileInfo.FullName, targetFileInfo.FullName, StringComparison.OrdinalIgnoreCase))
				{
					// The file is already in place.
				}
				else if (targetFileInfo.Exists)
				{
					// An existing, different file at the temp path is replaced only on Yes; No
					// fails with a message naming the file, and TempFileName already points at the
					// temp path.
					if (System.Windows.Forms.MessageBox.Show(Language.Language.OutlookNavInteraction_QuestionDialog1 + targetFileInfo.Name + Language.Language.OutlookNavInteraction_QuestionDialog2, Language.Language.msg_information_caption, System.Windows.Forms.MessageBoxButtons.YesNo, System.Windows.Forms.MessageBoxIcon.Question) == System.Windows.Forms.DialogResult.Yes)
					{
						sourceFileInfo.CopyTo(tempFilePath, true);
						targetFileInfo.CreationTime = sourceFileInfo.CreationTime;
					}
					else
					{
						operationResult.Succes = false;
						operationResult.AddMessage(Language.Language.OutlookNavInteraction_QuestionDialog1 + targetFileInfo.Name + Language.Language.OutlookNavInteractionErrorMessage3);
						return operationResult;
					}
				}
				else
				{
					sourceFileInfo.CopyTo(tempFilePath);
					targetFileInfo.CreationTime = sourceFileInfo.CreationTime;
				}
			}
			string internetMessageId = "";
			// Reading the header property can throw; the empty catch leaves the identifier empty
			// so the stored-mail lookup below can still supply it.
			try
			{
				if (item.Type == JournalizationItem.ItemType.Email)
				{
					MailItem mailItem = (MailItem)item.Object;
					if (mailItem != null)
					{
						internetMessageId = (string)mailItem.PropertyAccessor.GetProperty("http://schemas.microsoft.com/mapi/proptag/0x007D001E");
					}
				}
			}
			catch
			{
			}
			// When the live mail gave nothing and the repository treats the item as a
			// journalization mail, the header text is read from the stored mail item instead.
			if (string.IsNullOrEmpty(internetMessageId) && item.Type == JournalizationItem.ItemType.Email && JournalizationRepository.IsJournalizationMail(item))
			{
				MailItem storedMailItem = JournalizationRepository.GetMailItem(item);
				if (storedMailItem != null)
				{
					internetMessageId = (string)storedMailItem.PropertyAccessor.GetProperty("http://schemas.microsoft.com/mapi/proptag/0x007D001E");
				}
			}
			if (!string.IsNullOrEmpty(internetMessageId))
			{
				// Example: "x\r\nMessage-ID: <abc@host>\r\nX-Id: 1" loses its line breaks, is cut
				// after the marker to "abc@host>X-Id: 1", and the split on '>' leaves "abc@host".
				internetMessageId = internetMessageId.Replace("\n", "").Replace("\r", "");
				// Keeps only the text after "Message-ID: <" up to the next ">". If the marker is
				// missing, the identifier is left empty.
				int markerIndex = internetMessageId.IndexOf("Message-ID: <", StringComparison.OrdinalIgnoreCase);
				internetMessageId = (markerIndex < 0) ? "" : internetMessageId.Substring(markerIndex + "Message-ID: <".Length);
				internetMessageId = internetMessageId.Split(new char[]
				{
					'>'
				})[0];
			}
			// Description must not be null, because its Length is read outside any try; it and the
			// subject are capped at 248 characters.
			if (item.Description.Length > 248)
			{
				item.Description = item.Description.Substring(0, 248);
			}
			if (item.SenderEmailAddress == null)
			{
				item.SenderEmailAddress = "";
			}
			if (item.To == null)
			{
				item.To = "";
			}
			if (item.CC == null)
			{
				item.CC = "";
			}
			if (item.BCC == null)
			{
				item.BCC = "";
			}
			if (item.ConversationtionTopic == null)
			{
				item.ConversationtionTopic = "";
			}
			// The queue is saved after these adjustments, so the stored copy holds the trimmed and
			// defaulted values.
			LocalCache.PersistQueue();
			try
			{
				// The whole file is read into memory; a missing file throws and ends in the
				// generic upload failure below.
				string contentB64 = Convert.ToBase64String(File.ReadAllBytes(item.TempFileName));
				NAVService navservice = new NAVService();
				if (item.Subject == null)
				{
					item.Subject = "";
				}
				string subject = item.Subject;
				if (subject.Length > 248)
				{
					subject = subject.Substring(0, 248);
				}
				DateTime dateTime = item.ReceivedDateTime.ToLocalTime();
				// Formatting to "dd-MM-yy HH:mm:ss" and parsing back drops sub-second precision
				// and leaves Kind unspecified, so 14:05:09.750 becomes 14:05:09. Received time is
				// converted to local time first, while SentOn is used as stored.
				DateTime receivedTime = DateTime.ParseExact(dateTime.ToString("dd-MM-yy HH:mm:ss", CultureInfo.InvariantCulture), "dd-MM-yy HH:mm:ss", CultureInfo.InvariantCulture);
				dateTime = item.SentOn;
				DateTime sentOn = DateTime.ParseExact(dateTime.ToString("dd-MM-yy HH:mm:ss", CultureInfo.InvariantCulture), "dd-MM-yy HH:mm:ss", CultureInfo.InvariantCulture);
				operationResult = navservice.CreateContactEntryInDMS(item.ContactNo, item.SenderEmailAddress, subject, item.TempFileName, receivedTime, item.ContactFolder, sentOn, item.To, item.BCC, item.CC, item.NoOfEmailAttachments, item.ConversationtionTopic, contentB64, internetMessageId);
			}
			catch (System.Exception ex)
			{
				Helpers.TrackEvent("Error 527", ex.Message);
				operationResult = new OperationResult();
				operationResult.Succes = false;
				operationResult.AddMessage("We experienced an error. The file was not uploaded to sharepoint.");
			}
			if (operationResult.Succes)
			{
				item.Destination = operationResult.MessageList.First();
				try
				{
					// Deletes the whole folder that holds TempFileName, not just the file. If this
					// fails, the successful result is replaced with a failed one, though
					// Destination is already set.
					Directory.GetParent(item.TempFileName).Delete(true);
				}
				catch (System.Exception ex)
				{
					Helpers.TrackEvent("Error 528", ex.Message);
					operationResult = new OperationResult();
					operationResult.Succes = false;
					operationResult.AddMessage("Can't delete temp file local, file has been uploaded to sharepoint.");
				}
				// For file items the original queue folder is removed as well; errors here are
				// ignored and leave the result unchanged.
				if (!string.IsNullOrEmpty(queuedFilePath))
				{
					try
					{
						Directory.GetParent(queuedFilePath).Delete(true);
					}
					catch { }
				}
			}
			return operationResult;
		}

		internal OperationResult SaveReport(ReportItem objReport, string contactNo)
		{
			OperationResult operationResult = new OperationResult();
			if (string.IsNullOrEmpty(contactNo))
			{
				operationResult.Succes = false;
				operationResult.AddMessage(Language.Language.OutlookNavInteractionErrorMessage4);
				return operationResult;
			}
			operationResult.Succes = false;
			operationResult.AddMessage(Language.Language.OutlookNavInteraction_ErrorMessage3);
			return operationResult;
		}
	}
}

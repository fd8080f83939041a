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
		/// <summary>
		/// Uploads a queued item to the document store. On success, the folders holding the
		/// uploaded file are deleted.
		/// </summary>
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
			string text = "";
			if (item.Type == JournalizationItem.ItemType.File)
			{
				// File items are first copied into the temp folder. The old queue path is kept in
				// text so its folder can be removed after a successful upload.
				string text2 = utilities.GetTempPriteniaDirectory() + utilities.GetJournalizationItemFilename(item);
				utilities.TrimFilePathAndName(ref text2);
				text = item.TempFileName;
				FileInfo fileInfo = new FileInfo(item.TempFileName);
				FileInfo fileInfo2 = new FileInfo(text2);
				item.TempFileName = text2;
				if (fileInfo2.Exists && string.Equals(fileInfo.FullName, fileInfo2.FullName, StringComparison.OrdinalIgnoreCase))
				{
					// The file is already in place.
				}
				else if (fileInfo2.Exists)
				{
					if (System.Windows.Forms.MessageBox.Show(Language.Language.OutlookNavInteraction_QuestionDialog1 + fileInfo2.Name + Language.Language.OutlookNavInteraction_QuestionDialog2, Language.Language.msg_information_caption, System.Windows.Forms.MessageBoxButtons.YesNo, System.Windows.Forms.MessageBoxIcon.Question) == System.Windows.Forms.DialogResult.Yes)
					{
						fileInfo.CopyTo(text2, true);
						fileInfo2.CreationTime = fileInfo.CreationTime;
					}
					else
					{
						operationResult.Succes = false;
						operationResult.AddMessage(Language.Language.OutlookNavInteraction_QuestionDialog1 + fileInfo2.Name + Language.Language.OutlookNavInteractionErrorMessage3);
						return operationResult;
					}
				}
				else
				{
					fileInfo.CopyTo(text2);
					fileInfo2.CreationTime = fileInfo.CreationTime;
				}
			}
			string text3 = "";
			try
			{
				if (item.Type == JournalizationItem.ItemType.Email)
				{
					MailItem mailItem = (MailItem)item.Object;
					if (mailItem != null)
					{
						// This reads the transport headers. Failures are ignored, and the stored
						// mail item is then tried as a fallback.
						text3 = (string)mailItem.PropertyAccessor.GetProperty("http://schemas.microsoft.com/mapi/proptag/0x007D001E");
					}
				}
			}
			catch
			{
			}
			if (string.IsNullOrEmpty(text3) && item.Type == JournalizationItem.ItemType.Email && JournalizationRepository.IsJournalizationMail(item))
			{
				MailItem mailItem2 = JournalizationRepository.GetMailItem(item);
				if (mailItem2 != null)
				{
					text3 = (string)mailItem2.PropertyAccessor.GetProperty("http://schemas.microsoft.com/mapi/proptag/0x007D001E");
				}
			}
			if (!string.IsNullOrEmpty(text3))
			{
				text3 = text3.Replace("\n", "").Replace("\r", "");
				// Keeps only the text after "Message-ID: <" up to the next ">". If the marker is
				// missing, the identifier is left empty.
				int num = text3.IndexOf("Message-ID: <", StringComparison.OrdinalIgnoreCase);
				text3 = (num < 0) ? "" : text3.Substring(num + "Message-ID: <".Length);
				text3 = text3.Split(new char[]
				{
					'>'
				})[0];
			}
			// Description and subject are capped at 248 characters.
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
			// The queue is persisted before the upload so the normalised fields survive a crash
			// during it.
			LocalCache.PersistQueue();
			try
			{
				string text4 = Convert.ToBase64String(File.ReadAllBytes(item.TempFileName));
				NAVService navservice = new NAVService();
				if (item.Subject == null)
				{
					item.Subject = "";
				}
				string text5 = item.Subject;
				if (text5.Length > 248)
				{
					text5 = text5.Substring(0, 248);
				}
				DateTime dateTime = item.ReceivedDateTime.ToLocalTime();
				// Formatting and then parsing the date drops sub-second precision. For example,
				// 10:15:30.750 becomes 10:15:30.
				DateTime dateTime2 = DateTime.ParseExact(dateTime.ToString("dd-MM-yy HH:mm:ss", CultureInfo.InvariantCulture), "dd-MM-yy HH:mm:ss", CultureInfo.InvariantCulture);
				dateTime = item.SentOn;
				DateTime dateTime3 = DateTime.ParseExact(dateTime.ToString("dd-MM-yy HH:mm:ss", CultureInfo.InvariantCulture), "dd-MM-yy HH:mm:ss", CultureInfo.InvariantCulture);
				operationResult = navservice.CreateContactEntryInDMS(item.ContactNo, item.SenderEmailAddress, text5, item.TempFileName, dateTime2, item.ContactFolder, dateTime3, item.To, item.BCC, item.CC, item.NoOfEmailAttachments, item.ConversationtionTopic, text4, text3);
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
				item.Destination = operationResult.MessageList.First<string>();
				try
				{
					// Removes the whole parent folder of the uploaded file, not just the file. A
					// failure here makes the result fail even though the upload succeeded.
					Directory.GetParent(item.TempFileName).Delete(true);
				}
				catch (System.Exception ex2)
				{
					Helpers.TrackEvent("Error 528", ex2.Message);
					operationResult = new OperationResult();
					operationResult.Succes = false;
					operationResult.AddMessage("Can't delete temp file local, file has been uploaded to sharepoint.");
				}
				if (!string.IsNullOrEmpty(text))
				{
					try
					{
						Directory.GetParent(text).Delete(true);
					}
					catch { }
				}
			}
			return operationResult;
		}

		/// <summary>
		/// This always returns a failure. With a contact number, the message is ErrorMessage3.
		/// </summary>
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

/*
 * Outlook interop helpers for mail. They resolve a sender's SMTP address, add and remove
 * recipients, attach files with optional PDF conversion, compare an attachment against a file in
 * the configured message folder, and count real attachments. The methods share no instance state.
 * The message folder comes from the setup repository through CreateCompleteFilePath, and
 * attachment checks go through AttachmentNotEmbedded and GetMapiPropertyfromAttachement.
 */
using Cyvanor.Pritenia.Outlook.AddIn.Utilities.OfficeInteraction;
using Cyvanor.Pritenia.Outlook.AddIn.Language;
using Cyvanor.Pritenia.Shared.Data;
using Microsoft.Office.Interop.Outlook;
using System;
using System.IO;
using AddinHelpers = Cyvanor.Pritenia.Shared.Data.Helpers.Helpers;
using PriteniaSetupRepository = Cyvanor.Pritenia.Outlook.AddIn.Repository.PriteniaOutlookSetupRepository;
using System.Runtime.InteropServices;
using System.Linq;
using System.Windows;


namespace Cyvanor.Pritenia.Outlook.AddIn.Utilities
{
    public class OutlookUtilies
    {


        /// <summary>
        /// Never returns null: a null mail or a missing address yields an empty string.
        /// </summary>
        public string GetSenderEmailAddress(MailItem oMail)
        {
            string SenderEmailAddress = string.Empty;

            if (oMail == null)
            {
                return SenderEmailAddress;
            }

            // For Exchange senders, the address is read from the MAPI property that
            // RemoveRecepient calls PR_SMTP_ADDRESS. If that read throws, SenderEmailAddress is
            // used instead, as it is for other sender types.
            if (string.Equals(oMail.SenderEmailType, "EX")) 
            {
                try 
                {
                    SenderEmailAddress = (string)oMail.Sender.PropertyAccessor.GetProperty("http://schemas.microsoft.com/mapi/proptag/0x39FE001E");
                }
                catch
                {
                    SenderEmailAddress = oMail.SenderEmailAddress;
                }


            }
            else 
            {


                SenderEmailAddress = oMail.SenderEmailAddress;
            }
            
            
            if (string.IsNullOrEmpty(SenderEmailAddress))
            {


                SenderEmailAddress = string.Empty;
            }

             return SenderEmailAddress;
        
        }



      

        /// <summary>
        /// Returns false when no file of that name exists in the message folder. Otherwise it saves
        /// the attachment to a GUID-named .tmp file there and reports a difference only when the
        /// byte lengths differ.
        /// </summary>
        public bool AttachmentExistandIsDifferent(string filename, Attachment oAttachement,out string errorMessage)
        {

            Logging.Info("Attexistandisdifferent");
            Logging.Info("filename" + filename);

            errorMessage=string.Empty;


            // CreateCompleteFilePath throws when the folder setting is empty. This call sits
            // outside the try, so that exception reaches the caller instead of errorMessage.
            string newfilename = CreateCompleteFilePath(filename);

            Logging.Info("newfilename" + newfilename);

            string tempattachmentfilename = CreateCompleteFilePath(Guid.NewGuid() + ".tmp");

            Logging.Info("tempattachmentfilename" + tempattachmentfilename);
            


            if (File.Exists(newfilename))
            {
                try
                {
                    Logging.Info("save attachement to newfilename");

                    oAttachement.SaveAsFile(tempattachmentfilename);
                    FileInfo savedAttachmentInfo = new FileInfo(tempattachmentfilename);
                    FileInfo existingFileInfo = new FileInfo(newfilename);

                    // Only sizes are compared: two 10240-byte files with different contents count
                    // as the same and return false.
                    bool ret = savedAttachmentInfo.Length != existingFileInfo.Length;


                    if (File.Exists(tempattachmentfilename))
                    {

                        File.Delete(tempattachmentfilename);
                    }


                    return ret;


                }
                catch (System.Exception ex)
                {
                    // Any failure while saving or inspecting counts as different, returning true
                    // with the exception text in errorMessage.
                    AddinHelpers .TrackEvent("Error 535", ex.Message);
                    errorMessage = ex.Message;
                    return true;

                }
            }
            else
            {
                return false;

            }


        }

      

        /// <summary>
        /// A null or empty address is ignored; otherwise the recipient is added with the given type
        /// and then resolved.
        /// </summary>
        public void AddRecepient(string mailAddress, MailItem oMail, OlMailRecipientType oRecepientType )
        {
            if (string.IsNullOrEmpty(mailAddress))
            {
                return;
            }

            Recipient rec = oMail.Recipients.Add(mailAddress);
            rec.Type = (int)oRecepientType;
            rec.Resolve();


        }

        /// <summary>
        /// Removes at most one recipient: the first whose SMTP address equals mailAddress exactly,
        /// case included, and whose type matches.
        /// </summary>
        public void RemoveRecepient(string mailAddress, MailItem oMail, OlMailRecipientType oRecepientType)
        {
            Logging.Info("remove receipient");
            string PR_SMTP_ADDRESS = "http://schemas.microsoft.com/mapi/proptag/0x39FE001E";
            string address=string.Empty;
               
           
            foreach (Recipient recipient in oMail.Recipients)
            {
                try
                {
                address = (string)recipient.PropertyAccessor
                    .GetProperty(PR_SMTP_ADDRESS);


                if (string.Equals(mailAddress, address) & (int)oRecepientType == recipient.Type)
                    {
                        // Returning right after Delete keeps the foreach from continuing over the
                        // changed Recipients collection.
                        recipient.Delete();

                        return;
                  
                    }

                }
                catch (System.Exception ex)
                {
                    // A recipient whose address cannot be read is logged and skipped, and the
                    // search goes on.
                    AddinHelpers .TrackEvent("Error 536", ex.Message);
                    Logging.Error("removerecipient error:" + ex.Message);

                    continue;
                }
                
            }

        }

        /// <summary>
        /// Copies the file to a temp location and optionally converts Word or Excel copies to PDF.
        /// It then attaches the result under displayName and deletes the temp files and the source
        /// file itself. A failed copy shows message 179 and attaches nothing.
        /// </summary>
        public void AddAttachmentToMail(MailItem oMail, string fileName, string displayName,bool convertToPdf)
        {

            Utilities util = new Utilities();

            // Save file as tempfile before attaching it.
            OperationResult result = util.CopyFileToTempFolder(fileName, displayName);

            if (result.Succes)
            {
                string newFilename = result.MessageList.First();

                // If conversion is requested for a file that is neither Word nor Excel, result is
                // still the copy result. The copy is attached unchanged, but displayName becomes
                // the copy's file name.
                if (convertToPdf)

                {

                    if (util.IsWordDoc(newFilename))
                    {

                        WordInteraction word = new WordInteraction();
                        result = word.SaveWordDocAsPdf(newFilename);

                    }
                    else if (util.IsExcelDoc(newFilename))
                    {

                        ExcelInteraction excel = new ExcelInteraction();
                        result = excel.SaveExcelDocAsPdf(newFilename);

                    }

                    if (result.Succes)
                    {
                        string temppdfFile = result.MessageList.First();
                        FileInfo finf=new FileInfo(newFilename);
                        newFilename=temppdfFile;

                        displayName = Path.GetFileName( temppdfFile);

 

                    }
                    else
                    {

                        // A failed conversion shows message 178, and the unconverted copy is still
                        // attached under the original displayName.
                        MessageBox.Show(result.MessageList.First(), "Message ID:178 " + Language.Language.msg_error_caption);

                    }

                }
           

                object missing = Type.Missing;

                oMail.Attachments.Add(newFilename, missing, missing, displayName);

                // This clears only the local parameter; the caller's MailItem reference is
                // untouched.
                oMail = null;

                //delete filename inside tempfolder
                try
                {
                    if (File.Exists(fileName))
                    {
                        File.Delete(fileName);

                    }

                    if (File.Exists(newFilename))
                    {
                        File.Delete(newFilename);

                    }

                    // After a conversion, this deletes the pre-conversion copy, found by replacing
                    // the .pdf text with the source extension. For example, C:\t\doc.pdf with
                    // source x.docx gives C:\t\doc.docx.
                    if (newFilename.Contains(".pdf"))
                    {
                        string tempFile = newFilename.Replace(".pdf", "") + Path.GetExtension(fileName);

                     
                        if (File.Exists(tempFile))
                        {
                            File.Delete(tempFile);

                        }

                    }
                }
                catch (System.Exception) { }
            }
            else
            {
                MessageBox.Show(result.MessageList.First(), "Message ID:179 " + Language.Language.msg_error_caption);


            
            }
        }


     


        /// <summary>
        /// Joins the configured folder and fileName with a backslash, so C:\Msg and a.msg give
        /// C:\Msg\a.msg. An empty setting throws an ApplicationException with a localized message.
        /// </summary>
        private string CreateCompleteFilePath(string fileName)
        {
            string path = PriteniaSetupRepository.PriteniaOutlookSetup.OutlookMsgFileFolder;

            if (string.IsNullOrEmpty(path))
            {
                throw new ApplicationException(Language.Language.OutlookNavInteraction_ErrorMessage3);
            }

            return path + "\\" + fileName;
        }


        // dragging does not work in Outlook versions before 2013, this seems to fix it
        public void FixDragAndDropBug()
        {
            Version vers = new Version(Globals.ThisAddIn.AddinApplication.Version);

            if (vers.Major<15)
            {
                Logging.Info("FixDragdropbug");

                

                Explorer explorer = null;
                MAPIFolder sentItemsFolder = null;
                MAPIFolder inboxItemsFolder = null;
                MAPIFolder activeFolder = null;

                try
                {
                    explorer = Globals.ThisAddIn.AddinApplication.ActiveExplorer();
                    // The current folder is fetched by EntryID and StoreID before switching away,
                    // so the explorer can be pointed back at it.
                    activeFolder = Globals.ThisAddIn.AddinNamespace.GetFolderFromID(explorer.CurrentFolder.EntryID, explorer.CurrentFolder.StoreID);

                    string currentfoldername = explorer.CurrentFolder.Name;

                    sentItemsFolder = Globals.ThisAddIn.AddinNamespace.GetDefaultFolder(OlDefaultFolders.olFolderSentMail);
                    inboxItemsFolder = Globals.ThisAddIn.AddinNamespace.GetDefaultFolder(OlDefaultFolders.olFolderInbox);

                    // Switches to whichever of Inbox and Sent Items differs by name from the
                    // current folder, so the view really changes, then at once restores the
                    // original folder.
                    explorer.CurrentFolder = string.Equals(currentfoldername, inboxItemsFolder.Name) ? sentItemsFolder : inboxItemsFolder;
                    explorer.CurrentFolder = activeFolder;
                }
                catch
                {

                }
                finally
                {

                    Logging.Info("FixDragDrop - releasing folders");

                }


            }

        }


        //helper functions

        //bug in NoOfAttachements (2003 version), doesn't count the attachements which were embedded in outlook message
        //refer http://stackoverflow.com/questions/25231762/attachment-count-when-reading-email-in-vsto-not-working/4296507
        public int NoOfEmailAttachments(MailItem oMail)
        {

            // Counts attachments that AttachmentNotEmbedded accepts, plus any whose extension is
            // exactly .msg, so embedded .msg items are still counted.
            int attNo = 0;

            foreach (Attachment att in oMail.Attachments)
            {

                if (AttachmentNotEmbedded(att) || Path.GetExtension(att.FileName) == ".msg")
                {

                    attNo ++;
                }


            }

            return attNo;

        }

        /// <summary>
        /// By-reference, embedded-item and OLE attachments are rejected at once. Others count as
        /// real unless they carry a content ID, an attach method of 6 or attachment flags of 4.
        /// </summary>
        public bool AttachmentNotEmbedded(Attachment attachment)
        {

            if (attachment.Type != OlAttachmentType.olByReference &&
            attachment.Type != OlAttachmentType.olEmbeddeditem && attachment.Type != OlAttachmentType.olOLE)
            {

                string PR_ATTACH_CONTENT_ID = "http://schemas.microsoft.com/mapi/proptag/0x3713001E";
                string PR_ATTACH_METHOD = "http://schemas.microsoft.com/mapi/proptag/0x37050003";
                string PR_ATTACHMENT_FLAGS = "http://schemas.microsoft.com/mapi/proptag/0x37140003";


                // A property that cannot be read comes back null from the helper and is treated as
                // absent, so such attachments pass these checks.
                if (!string.IsNullOrEmpty((string)GetMapiPropertyfromAttachement(PR_ATTACH_CONTENT_ID, attachment)))
                {

                    return false;
                }


                object propValue = GetMapiPropertyfromAttachement(PR_ATTACH_METHOD, attachment);


                if (propValue != null && (int)propValue == 6)
                {


                    return false;
                }


                propValue = GetMapiPropertyfromAttachement(PR_ATTACHMENT_FLAGS, attachment);


                if (propValue != null && (int)propValue == 4)
                {



                    return false;
                }



                return true;

            }

            return false;



        }

        /// <summary>
        /// Any exception from PropertyAccessor, such as a property the attachment lacks, becomes
        /// null.
        /// </summary>
        private object GetMapiPropertyfromAttachement(string propertyname, Attachment attachment)
        {

            try
            {

                return attachment.PropertyAccessor.GetProperty(propertyname);

            }
            catch
            {

                return null;

            }




        }
    }
}

using System;
using Cyvanor.Pritenia.Outlook.AddIn;
using Cyvanor.Pritenia.Tests.BusinessCentral;
using Microsoft.Office.Interop.Outlook;
using Microsoft.Office.Tools.Outlook;
using Microsoft.VisualStudio.Tools.Applications.Runtime;

// One add-in and one in-memory Outlook per test run: VSTO's Globals take one add-in per process,
// and the add-in hooks the Outlook session it starts in.
[assembly: Xunit.CollectionBehavior(DisableTestParallelization = true)]

namespace Cyvanor.Pritenia.Tests.AddIn
{
    /// <summary>
    /// Starts the add-in once, as VSTO does, in the in-memory Outlook, signed in to the
    /// Business Central stand-in of the fixture.
    /// </summary>
    public static class AddInHost
    {
        private static ThisAddIn addIn;

        public static ThisAddIn Start(BusinessCentralFixture fixture)
        {
            if (addIn == null)
            {
                Application.ResetSession();
                addIn = new ThisAddIn(new DefaultFactory(), null);
                var entryPoint = (IEntryPoint)addIn;
                entryPoint.Initialize(null);
                entryPoint.InitializeDataBindings();
                entryPoint.FinishInitialization();
            }
            return addIn;
        }

        public static Application Outlook
        {
            get { return new Application(); }
        }

        public static MAPIFolder Folder(OlDefaultFolders folder)
        {
            return Outlook.Session.GetDefaultFolder(folder);
        }

        /// <summary>
        /// A received mail in the Inbox.
        /// </summary>
        public static MailItem ReceivedMail(string subject, string senderAddress = "post@hansen-entreprise.example")
        {
            var mail = new MailItem { Subject = subject, SenderName = senderAddress, SenderEmailAddress = senderAddress, ReceivedTime = DateTime.Now, SentOn = DateTime.Now, Body = subject };
            mail.Recipients.Add("jd@cronus-advokater.example");
            Folder(OlDefaultFolders.olFolderInbox).AddItem(mail);
            return mail;
        }
    }
}

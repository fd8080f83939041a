/*
 * Handles several parts of the Main control: the contact info expander, the matter timer icon,
 * creating, moving and renaming document folders and files, editing relations, and the matter
 * shortcuts in My Matters and Latest Matters. SetupTabEventHandlers is where the event handlers
 * below are attached to their pane controls and to the two background workers. Each matter
 * shortcut looks the matter up with NAVService.SearchMatter, stores the first hit in
 * _currentSelectedSearchItem and a tab name in _showTab, and then starts bgwLoadPanes. The timer
 * methods keep the timerRunnning flag, the btnTimer image and the cached "timerEntryNo" in step.
 * Each document action collapses its Documents panel and reloads the entries.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Configuration;
using System.Globalization;
using System.Linq;
using System.Threading;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Input;
using System.Windows.Media;
using Cyvanor.Pritenia.Outlook.AddIn.Language;
using Cyvanor.Pritenia.Outlook.AddIn.Repository;
using Cyvanor.Pritenia.Outlook.AddIn.Utilities;
using Cyvanor.Pritenia.Shared.Data;
using Cyvanor.Pritenia.Shared.Data.Cache;
using Cyvanor.Pritenia.Shared.Data.Helpers;
using Cyvanor.Pritenia.Shared.Data.Model;
using System.ComponentModel.Design;
using Cyvanor.Pritenia.Outlook.AddIn.UI.Helpers;
using Cyvanor.Pritenia.Outlook.AddIn.UI.PopOutWindows.ClientInfo;
using Cyvanor.Pritenia.Outlook.Service;
using Newtonsoft.Json;
using UserControl = System.Windows.Controls.UserControl;
using NAVService = Cyvanor.Pritenia.Outlook.Service.NAVService;
using DataHelpers = Cyvanor.Pritenia.Shared.Data.Helpers.Helpers;

namespace Cyvanor.Pritenia.Outlook.AddIn.UI {
  /// <summary>
  /// Code-behind for Main UI view (MainView).
  /// </summary>
  public partial class Main : UserControl {
    #region Methods

    /// <summary>
    /// Swiutches between expanded and collapsed
    /// </summary>
    internal void SwitchContactInfoExpander() {
      // Off the UI thread, the call is queued with BeginInvoke and this method returns at once, so
      // the toggle happens later. The queued call enters this method again on the expander's own
      // thread, where CheckAccess passes and the toggle runs.
      if (!ContactInfoExpander.Dispatcher.CheckAccess()) {
        ContactInfoExpander.Dispatcher.BeginInvoke(
                         new SimpleDelegate(SwitchContactInfoExpander));
        return;
      }
      // This is a plain toggle: an expanded expander is collapsed and a collapsed one is expanded.
      if (ContactInfoExpander.IsExpanded) {
        ContactInfoExpander.IsExpanded = false;
        return;
      }
      ContactInfoExpander.IsExpanded = true;
    }

    /// <summary>
    /// Expands
    /// </summary>
    internal void ExpandContactInfoExpander() {
      // This uses the same re-queue as SwitchContactInfoExpander, so IsExpanded is only ever set
      // on the expander's own thread.
      if (!ContactInfoExpander.Dispatcher.CheckAccess()) {
        ContactInfoExpander.Dispatcher.BeginInvoke(
                         new SimpleDelegate(ExpandContactInfoExpander));
        return;
      }
      ContactInfoExpander.IsExpanded = true;
    }

    /// <summary>
    /// Collapses
    /// </summary>
    internal void CollapsContactInfoExpander() {
      // This is the collapsing counterpart of ExpandContactInfoExpander and uses the same
      // dispatcher re-queue.
      if (!ContactInfoExpander.Dispatcher.CheckAccess()) {
        ContactInfoExpander.Dispatcher.BeginInvoke(
                         new SimpleDelegate(CollapsContactInfoExpander));
        return;
      }
      ContactInfoExpander.IsExpanded = false;
    }

    /// <summary>
    /// Method to set system lanuege
    /// </summary>
    public bool SetLanguage(CultureInfo ci) {
      // The user is asked a Yes/No question first. With No, nothing is saved and the method
      // returns false.
      var restartTheApp = MessageBox.Show(Cyvanor.Pritenia.Outlook.AddIn.Language.Language.Main_QuestionDialog, "Message ID:035 " + Cyvanor.Pritenia.Outlook.AddIn.Language.Language.msg_information_caption, MessageBoxButton.YesNo, MessageBoxImage.Information);
      if(restartTheApp== MessageBoxResult.Yes)
      {
        try {
          // The culture is stored by its IETF tag, so a CultureInfo for "en-US" is saved as
          // "en-US". Quit runs only after this call returns. If the call throws, the add-in keeps
          // running and the catch block handles it.
          UserSetupRepository.UserSetupHandler.SetLanguage(ci.IetfLanguageTag);
          Globals.ThisAddIn.Quit();
          return true;
        } catch (Exception ex) {
          // The failure is tracked as "Error 523". A new Exception with the same message text is
          // then thrown, so callers get the text but not the original exception type.
          string message = ex.Message;
          DataHelpers.TrackEvent("Error 523", message);
          throw new Exception(message);
        }
      }
      return false;

    }

    #region Press button Startup
      /// <summary>
      /// Setting up eventhandlers for the panes and their controls
      /// </summary>
    private void SetupTabEventHandlers() {
      // Contact Information
      ContactInfoPanel.btnFavorite.MouseDown += btnFavorite_MouseDown;
      // Each += adds another subscription. Calling this method a second time would make every
      // handler below run twice for each event.
      ContactInfoPanel.btnClientInfo.MouseDown += btnClientInfo_MouseDown;
      ContactInfoPanel.btnNotes.MouseDown += btnNotes_MouseDown;
      // btnTimer is a control of Main itself, not of ContactInfoPanel. Clicks on it reach
      // btnTimerMouseDown.
      btnTimer.MouseDown += this.btnTimer_MouseDown;
      // New Interaction
      NewInteraction.btnCreateDoc.Click += btnCreateDoc_Click;
      // PreviewKeyUp tunnels, so lbRecipients_PreviewKeyUp sees the space key before the
      // ListView's own KeyUp handling does.
      NewInteraction.lbRecipients.PreviewKeyUp += lbRecipients_PreviewKeyUp;
      // My Tasks
      MyTasks.btnCreateTask.Click += btnCreateTask_Click;
      MyTasks.cmiDelTask.Click += cmiDelTask_Click;
      MyTasks.dgTasks.KeyUp += dgTasks_KeyUp;
      MyTasks.dgTasks.Sorting += dgTasks_Sorting;
      MyTasks.dgTasks.SelectedCellsChanged += dgTasks_Selection;
      // Time Registration
      TimeRegistration.cbUsageTypeCategory.SelectionChanged += cbUsageTypeCategory_SelectionChanged;
      TimeRegistration.cbWorkTypeCategory.SelectionChanged += cbWorkType_SelectionChanged;
      TimeRegistration.btnCancel.Click += btnTimeRegCancel_Click;
      TimeRegistration.btnOK.Click += btnTimeRegOK_Click;
      // My Relations
      MyRelations.dgRelations.KeyUp += dgRelations_KeyUp;
      MyRelations.cmiAddAsTo.Click += menuItemMailTo_Click;
      MyRelations.cmiAddAsCC.Click += menuItemMailCc_Click;
      MyRelations.cmiAddAsBCC.Click += menuItemMailBcc_Click;
      MyRelations.btnNewParty.Click += btnNewParty_Click;
      MyRelations.cmiRemoveRelation.Click += cmiRemoveRelation_Click;
      MyRelations.cmiAddRelation.Click += cmiAddRelation_Click;
      MyRelations.cmiEditRelation.Click += cmiEditRelation_Click;

      // documents
      Documents.KeyUp += PanMoreFilters_KeyUp;
      Documents.cmiDocumentsAddToMail.Click += cmiDocumentsAddToMail_Click;
      Documents.cmiDocumentsZipAndAddToMail.Click += cmiDocumentsZipAndAddToMail_Click;
      Documents.cmiOpenDocument.Click += cmiOpenDocument_Click;
      Documents.cmiCreateCopy.Click += cmiCreateCopy_Click;
      Documents.cmiMoveRename.Click += cmiMoveRename_Click;
      Documents.cmiDocumentsFileLocation.Click += cmiDocumentsFileLocation_Click;
      Documents.cmiDeleteDocument.Click += cmiDeleteDocument_Click;
      Documents.cmiCreateFolder.Click += cmiCreateFolder_Click;
      Documents.tvDocumentEntries.KeyUp += tvDocuments_KeyUp;
      Documents.MoreFilterVisibilityChanged += Documents_MoreFilterVisibilityChanged;
      Documents.PreviewKeyUp += Documents_PreviewKeyUp;
      // Keyboard entry and buttons share one path: Return or Tab in the folder name box and Return
      // in the move-to box call the same methods as btnCreateFolder and btnDoMove.
      Documents.txtFolderName.PreviewKeyDown += txtFolderName_PreviewKeyDown;
      Documents.cbMoveToFolderName.PreviewKeyDown += cbMoveToFolderName_PreviewKeyDown;
      Documents.btnCreateFolder.Click += btnCreateFolder_Click;
      Documents.btnCreateFolderCancel.Click += btnCreateFolderCancel_Click;
      Documents.btnDoMove.Click += btnDoMove_Click;
      Documents.btnDoMoveCancel.Click += btnDoMoveCancel_Click;
      Documents.btnRenameFile.Click += btnRenameFile_Click;
      Documents.btnRenameFileCancel.Click += btnRenameFileCancel_Click;

      //Copy doc 
      CopyDoc.btnCopyDocCancel.Click += btnCopyDocCancel_Click;
      CopyDoc.btnCopyDocOK.Click += btnCopyDocOK_Click;

      //Move Doc
      MoveDoc.btnMoveDocCancel.Click += btnMoveDocCancel_Click;
      MoveDoc.btnMoveDocOK.Click += btnMoveDocOK_Click;


      //Create Mail Panel
      CreateMailPanel.CreateMailGridIsEmpty += MyCreateMailPanel_CreateMailGridIsEmpty;
      CreateMailPanel.btnCancel.Click += btnCancelCreateMail_Click;
      CreateMailPanel.btnOK.Click += btnOKCreateMail_Click;

      //Journalize Tab
      JournalizeButton.pDragDrop.Drop += OnDrop;
      JournalizeButton.pDragDrop.DragOver += OnDragOver;
      JournalizeButton.pDragDrop.DragLeave += OnDragLeave;

      // Two buttons lead to two separate handlers: plain journalizing and journalize-and-move.
      JournalizePanel.btnJournalize.Click += btnJournalize_Click;
      JournalizePanel.btnJournalizeAndMove.Click += btnJournalizeAndMove;
      JournalizePanel.btnCancelJournalize.Click += btnCancelJournalize_Click;
      //If the user press Alt+G the archiving will be done
      JournalizePanel.JournalizePanelGrid.KeyDown += JournalizePanel_KeyDown;

      // MyMatters
      cmiMyMattersTimeReg.Click += cmiMyMattersTimeReg_Click;
      cmiMyMattersDocuments.Click += cmiMyMattersDocuments_Click;
      MyMatters.KeyUp += MyMatters_KeyUp;
     
      // LatestMatters
      LatestMatters.KeyUp += LatestMatters_KeyUp;
      cmiLatestMattersTimeReg.Click += cmiLatestMattersTimeReg_Click;
      cmiLatestMattersDocuments.Click += cmiLatestMattersDocuments_Click;

      // BackgroundWorker
      bgw.DoWork += bgw_DoWork;
      bgw.Disposed += bgw_Disposed;
      bgw.RunWorkerCompleted += bgw_RunWorkerCompleted;

      // bgwLoadPanes is started by the matter handlers below only after they have set
      // _currentSelectedSearchItem and _showTab.
      bgwLoadPanes.DoWork += new DoWorkEventHandler(bgwLoadPanes_DoWork);
      bgwLoadPanes.RunWorkerCompleted += new RunWorkerCompletedEventHandler(bgwLoadPanes_RunWorkerCompleted);
    }

      #endregion Press button Startup

      #region Contactinformation
      void btnClientInfo_MouseDown(object sender, MouseButtonEventArgs e)
      {
        var picHelper = new PictureHelper();
        // Without client info and without a role on the client there is nothing to show, so the
        // click is ignored. The PictureHelper is only used after the dialog closes.
        if (!_contactItem.ClientInfoExist && !_contactItem.HasRoleOnClient)
          return;
        var clientInformation = new ClientInformation(_contactItem.CompanyNo, _contactItem.HasRoleOnClient);
        clientInformation.ShowDialog();
        // ShowDialog blocks until the window closes. The icon then shows the state the dialog
        // ended with: gray when its text is empty and the normal icon otherwise.
        if (clientInformation.TextIsEmpty)
          ContactInfoPanel.btnClientInfo.Source = picHelper.LoadBitmapFromResource("Info_Gray.png");
        else
          ContactInfoPanel.btnClientInfo.Source = picHelper.LoadBitmapFromResource("Info.png");
      }

      void btnNotes_MouseDown(object sender, MouseButtonEventArgs e)
      {
        List<NotesObject> notes = new List<NotesObject>();
        try
        {
          // Json.NET throws on a null or malformed string, and the empty catch keeps the empty
          // list from the line above. The JSON text "null" deserializes to null, hence the null
          // check below. For "[]" the count is 0, so no window opens.
          notes = JsonConvert.DeserializeObject<List<NotesObject>>(_contactItem.Notes);
        }
        catch { }
        if (notes != null && notes.Count > 0)
        {
          var notesWindow = new PopOutWindows.Notes(_contactItem.CompanyNo, notes);
          notesWindow.ShowDialog();
        }
      } 
      #endregion
      #region Timer Events
      void btnTimer_MouseDown(object sender, MouseButtonEventArgs e)
      {
        btnTimerMouseDown();
      }

      private void btnTimerMouseDown()
      {
        // The timer only reacts for contacts whose ContactType is "SAG". For any other type a
        // click does nothing.
        if (ContactType != "SAG")
        {
          return;
        }
        // timerRunnning is set only by StartTimerIcon and StopTimerIcon, so a click stops when the
        // icon shows the active state and starts otherwise.
        if (timerRunnning)
        StopTimerForPrevMatter();
        else
        StartTimerForMatter(true);
        }

        public void UpdateTimerIcon()
        {
          // This re-queues onto btnTimer's thread in the same way as the expander methods, because
          // the code below changes btnTimer.
          if (!btnTimer.Dispatcher.CheckAccess())
          {
            btnTimer.Dispatcher.BeginInvoke(new SimpleDelegate(UpdateTimerIcon));
            return;
          }
          if (ContactType != "SAG")
          {
            return;
          }

          // A cached value of 0 counts as no running timer, so the icon is switched off and no
          // service call is made.
          int latestEntryNo = MemoryCacheForAddin.Instance.Get<int>("timerEntryNo");
          if (latestEntryNo == 0)
          {
            StopTimerIcon();
            return;
          }

          // The timer line is fetched from NAV by its entry number as a string, so entry 42 is
          // requested as "42". When the line is active, nothing changes: this method only ever
          // switches the icon off, never on.
          var nav = new NAVService();
          TimerLine timerLine = nav.GetTimerLine(latestEntryNo.ToString());
          if (timerLine == null || !timerLine.Active)
          {
            StopTimerIcon();
            // Resetting the cache to 0 for sixty minutes makes later calls stop at the 0 check
            // above, without asking NAV again.
            MemoryCacheForAddin.Instance.Set("timerEntryNo", 0, DataHelpers.GetExpireTime(ExpireTime.SixtyMinutes));
          }
        }

        /// <summary>
        /// Starts time registration timer
        /// </summary>
        public void StartTimerIcon()
        {
          // Unlike UpdateTimerIcon, this does no dispatcher check, so it must be called on
          // btnTimer's thread. The tooltip switches to the stop text because the next click will
          // stop the timer.
          PictureHelper ph = new PictureHelper();
          NAVService nav = new NAVService();
          btnTimer.Source = ph.LoadBitmapFromResource("TimerActive.png");
          btnTimer.ToolTip = Cyvanor.Pritenia.Outlook.AddIn.Language.Language.StopTimer;
          timerRunnning = true;
        }

        /// <summary>
        /// Stops time registration timer
        /// </summary>
        public void StopTimerIcon()
        {
          // This mirrors StartTimerIcon and must also run on btnTimer's thread. Setting the flag
          // to false makes the next btnTimer click start a timer.
          PictureHelper ph = new PictureHelper();
          NAVService nav = new NAVService();
          btnTimer.Source = ph.LoadBitmapFromResource("Timer.png");
          btnTimer.ToolTip = Cyvanor.Pritenia.Outlook.AddIn.Language.Language.StartTimer;
          timerRunnning = false;
        }

        #endregion
        #region Documents, Tasks, Tags

        private void cmiOpenDocument_Click(object sender, RoutedEventArgs e)
      {
        OpenDocumentWrapper();

      }
      #endregion
      #region Private Methods

      #region Press button NewInteraction and it's controls

      /// <summary>
      ///   Toggles the selected recipient with the space key
      /// </summary>
      /// <param name="sender"></param>
      /// <param name="e"></param>
      private void lbRecipients_PreviewKeyUp(object sender, KeyEventArgs e) {
        // Only the space key toggles, and only with an item selected. The selected item must be
        // a RelationCheckBoxItem.
        if (e.Key == Key.Space) {
          // The handler is attached only to lbRecipients, so sender is that ListView. Without a
          // selection, rcbi is null and the key is ignored.
          ListView lv = (ListView)sender;
          RelationCheckBoxItem rcbi = (RelationCheckBoxItem)lv.SelectedItem;
          if (rcbi != null) rcbi.IsChecked = !rcbi.IsChecked;
        }
      }
      #endregion Press button NewInteraction and it's controls

      #region Documents

      /// <summary>
      /// Clearing the name means the next rename starts with an empty box.
      /// </summary>
      private void btnRenameFileCancel_Click(object sender, RoutedEventArgs e) {
        Documents.txtNewFilename.Text = "";
        Documents.panRenameFile.Visibility = Visibility.Collapsed;
      }

      private void btnRenameFile_Click(object sender, RoutedEventArgs e) {
        // The selection is copied into a list so that the count checks and the [0] index work on
        // one snapshot. A rename needs exactly one item: with none, message 037 appears, and with
        // two or more, message 038.
        List<AbaTreeViewItem> selectedItems = new List<AbaTreeViewItem>();
        selectedItems.AddRange(Documents.SelectedItems);

        if (selectedItems.Count == 0) {
          MessageBox.Show(Cyvanor.Pritenia.Outlook.AddIn.Language.Language.main_ErrorMessage30,"Message ID:037 " + Cyvanor.Pritenia.Outlook.AddIn.Language.Language.msg_error_caption,MessageBoxButton.OK,MessageBoxImage.Hand);
          return;
        }
        if (selectedItems.Count > 1) {
            MessageBox.Show(Cyvanor.Pritenia.Outlook.AddIn.Language.Language.main_ErrorMessage31,"Message ID:038 " + Cyvanor.Pritenia.Outlook.AddIn.Language.Language.msg_error_caption,MessageBoxButton.OK,MessageBoxImage.Hand);
          return;
        }
        RenameFile(selectedItems[0]);
      }

      private void cmiCreateFolder_Click(object sender, RoutedEventArgs e) {
        CreateFolderWrapper();
      }

      private void cbMoveToFolderName_PreviewKeyDown(object sender, KeyEventArgs e) {
        // Return in the move-to combo box does the same as the move button.
        if (e.Key == Key.Return) {
          MoveItemsToFolder();
        }
      }

      private void txtFolderName_PreviewKeyDown(object sender, KeyEventArgs e) {
        // Either key submits the typed folder name in the same way as the OK button.
        if (e.Key == Key.Return | e.Key == Key.Tab) {
          CreateFolder();
        }
      }

      private void btnDoMoveCancel_Click(object sender, RoutedEventArgs e) {
        // The panel is hidden and the folder choice goes back to the first entry, so the next move
        // starts from there.
        Documents.panMoveSelectedFilesToFolder.Visibility = Visibility.Collapsed;
        Documents.cbMoveToFolderName.SelectedIndex = 0;
      }

      private void btnDoMove_Click(object sender, RoutedEventArgs e) {
        MoveItemsToFolder();
      }

      private void MoveItemsToFolder() {
        // An empty choice, or text equal to the ChooseWithDots prompt, counts as no folder chosen.
        // Message 039 is shown and nothing is moved.
        if (string.IsNullOrEmpty(Documents.cbMoveToFolderName.Text) | Documents.cbMoveToFolderName.Text == Cyvanor.Pritenia.Outlook.AddIn.Language.Language.ChooseWithDots) {
          MessageBox.Show(Cyvanor.Pritenia.Outlook.AddIn.Language.Language.main_ErrorMessage32,"Message ID:039 " + Cyvanor.Pritenia.Outlook.AddIn.Language.Language.msg_error_caption,MessageBoxButton.OK,MessageBoxImage.Hand);
          return;
        }
        // The move happens first, then the panel closes and the contact's entries are reloaded, so
        // the tree shows the new locations.
        MoveSelectedDocumentsToFolder(Documents.cbMoveToFolderName.Text);
        Documents.panMoveSelectedFilesToFolder.Visibility = Visibility.Collapsed;
        Documents.GetContactEntries(ContactNo, "");
        Documents.cbMoveToFolderName.SelectedIndex = 0;
      }

      private void RenameFile(AbaTreeViewItem item) {
        // Only an empty name is rejected (message 040). Text of spaces only passes on to
        // RenameDocument.
        if (string.IsNullOrEmpty(Documents.txtNewFilename.Text)) {
          MessageBox.Show(Cyvanor.Pritenia.Outlook.AddIn.Language.Language.main_ErrorMessage33,"Message ID:040 " + Cyvanor.Pritenia.Outlook.AddIn.Language.Language.msg_error_caption,MessageBoxButton.OK,MessageBoxImage.Hand);
          return;
        }
        RenameDocument(item, Documents.txtNewFilename.Text);
        // The reload follows the rename so the tree shows the new name. The box is then cleared
        // and the panel hidden.
        Documents.GetContactEntries(ContactNo, "");
        Documents.txtNewFilename.Text = "";
        Documents.panRenameFile.Visibility = Visibility.Collapsed;
      }

      /// <summary>
      /// Cancel button is hit
      /// </summary>
      /// <param name="sender"></param>
      /// <param name="e"></param>
      private void btnCreateFolderCancel_Click(object sender, RoutedEventArgs e) {
        // Cancelling hides the panel and refreshes the documents but leaves txtFolderName as
        // typed. Only the success path below clears it.
        Documents.panCreateFolder.Visibility = Visibility.Collapsed;
        Documents.RefreshDocuments();
      }

      /// <summary>
      /// OK Button is hit
      /// </summary>
      /// <param name="sender"></param>
      /// <param name="e"></param>
      private void btnCreateFolder_Click(object sender, RoutedEventArgs e) {
        CreateFolder();
      }

      /// <summary>
      /// Creates the folder in the DMS
      /// </summary>
      private void CreateFolder() {
        NAVService nav = new NAVService();
        string folderName = Documents.txtFolderName.Text;
        // When subfolders are shown, one leading and one trailing "/" are removed and the selected
        // folder path is put in front. Example: "/Contracts/" with "Clients/Active" selected
        // becomes "Clients/Active/Contracts", and with "Clients/" selected it becomes
        // "Clients/Contracts". "//x" loses only one slash and becomes "/x". Otherwise the text is
        // sent as typed.
        if (NAVServiceRepository.NAVService.GetShowSubFolders()) {
          if (folderName.StartsWith("/"))
            folderName = folderName.Remove(0, 1); //Remove '/' from start
          if (folderName.EndsWith("/"))
            folderName = folderName.Remove(folderName.Length - 1, 1);//Remove '/' from end

          FolderCbItem fci = (FolderCbItem)Documents.cbFolderPath.SelectedItem;
          // With no selected folder, or one with an empty path, the stripped name is sent without
          // any prefix.
          if (fci != null && !string.IsNullOrEmpty(fci.FolderNameAndPath)) {
            if (fci.FolderNameAndPath.EndsWith("/")) //If ending with a '/' there is no need for adding one
              folderName = fci.FolderNameAndPath + folderName;
            else
              folderName = fci.FolderNameAndPath + "/" + folderName;
          }
        }
        // The folder is created for the current ContactNo under the name built above.
        var result = nav.CreateFolderInDMS(ContactNo, folderName);
        if (result.Succes) {
          // Both branches do the same five steps. With UseAsynchJournalization, an exception in
          // them is tracked as "Error 4512" and shown to the user instead of propagating.
          if(PriteniaOutlookSetupRepository.PriteniaOutlookSetup.UseAsynchJournalization)
          {
            try 
            {
              Documents.panCreateFolder.Visibility = Visibility.Collapsed;
              Documents.GetContactEntries(ContactNo, "");
              Documents.txtFolderName.Text = "";
              GetInteractionContactFolder();
              GetJournalizeContactFolder();
            } 
            catch (Exception ex) 
            {
              DataHelpers.TrackEvent("Error 4512", ex.Message);
              MessageBox.Show(Cyvanor.Pritenia.Outlook.AddIn.Language.Language.foldercreationfailed,"Error 4512 " ,MessageBoxButton.OK,MessageBoxImage.Hand);
            }
          }
          else {
          Documents.panCreateFolder.Visibility = Visibility.Collapsed;
          Documents.GetContactEntries(ContactNo, "");
          Documents.txtFolderName.Text = "";
          GetInteractionContactFolder();
          GetJournalizeContactFolder();
          }
        } else {
            // On failure, only the first message from the service is shown, as message 042. The
            // panel stays open with the typed name.
            MessageBox.Show(result.MessageList.First(),"Message ID:042 "+ Cyvanor.Pritenia.Outlook.AddIn.Language.Language.msg_error_caption,MessageBoxButton.OK,MessageBoxImage.Hand);
        }
      }

      #endregion Documents
      #region My Matters
      /// <summary>
      ///   Opens the documents pane for the selected matter
      /// </summary>
      /// <param name="sender"></param>
      /// <param name="e"></param>
      private void cmiMyMattersDocuments_Click(object sender, RoutedEventArgs e) {
        // The selected matter is searched again by its MatterNo with the job and archived job
        // contact types, and the first hit becomes the current item. _showTab "Document" and the
        // search item must be set before RunWorkerAsync. BackgroundWorker throws
        // InvalidOperationException if bgwLoadPanes is still busy.
        MyMatter mat = (MyMatter)MyMatters.SelectedItem;
        if (mat != null) {
          var nav = new NAVService();
          var result = nav.SearchMatter(mat.MatterNo, false, PriteniaSetupRepository.PriteniaSetup.JobContactType, PriteniaSetupRepository.PriteniaSetup.ArchivedJobContactType);
          _currentSelectedSearchItem = result[0];
          _showTab = "Document";
          bgwLoadPanes.RunWorkerAsync();
        } else
          SetContactInfoExpanderHeader("", new object());
      }
      #endregion
      #region Latest Matters

      private void cmiLatestMattersDocuments_Click(object sender, RoutedEventArgs e) {

        // This is the same flow as cmiMyMattersDocuments_Click, but the selection in LatestMatters
        // is cast to LastMatters.
        LastMatters mat = (LastMatters)LatestMatters.SelectedItem;
        if (mat != null) {
          var nav = new NAVService();
          var result = nav.SearchMatter(mat.MatterNo, false, PriteniaSetupRepository.PriteniaSetup.JobContactType, PriteniaSetupRepository.PriteniaSetup.ArchivedJobContactType);
          _currentSelectedSearchItem = result[0];
          _showTab = "Document";
          bgwLoadPanes.RunWorkerAsync();
        } else
          SetContactInfoExpanderHeader("", new object());
      }


      #endregion

      #region Relations, Tasks

      private void cmiEditRelation_Click(object sender, RoutedEventArgs e) {
        EditRelation();
      }

      private void EditRelation() {
        // Editing needs exactly one selected row; any other count shows message 043 and opens
        // nothing.
        if (MyRelations.dgRelations.SelectedItems.Count != 1) {
          MessageBox.Show(Cyvanor.Pritenia.Outlook.AddIn.Language.Language.main_ErrorMessage36,"Message ID:043 "+ Cyvanor.Pritenia.Outlook.AddIn.Language.Language.Fail,MessageBoxButton.OK,MessageBoxImage.Asterisk);
        } else {
          // The PartCreation window opens in edit mode, prefilled from the row (attention,
          // relation type, contact and relation number) and from the current matter and company.
          var dgRowEdit = (ContactRelations)MyRelations.dgRelations.SelectedItem;
          PopOutWindows.PartCreation createContact = new PopOutWindows.PartCreation {
            CurrentMatterNo = ContactNo,
            currentSelectedCompanyNo = CompanyNo,
            currentSelectedContactPersonNo = dgRowEdit.AttentionNo,
            currentSelectedRelationType = dgRowEdit.Relation,
            currentSelectedContactNo = dgRowEdit.Contact2,
            currentSelectedRelationNo = dgRowEdit.RelationNo,
            openInEditMode = true
          };
          createContact.ShowDialog();
        }
      }

      private void cmiAddRelation_Click(object sender, RoutedEventArgs e) {
        // Only the matter number is given and openInEditMode stays unset, so the window opens for
        // a new relation.
        PopOutWindows.PartCreation createContact = new PopOutWindows.PartCreation {
          CurrentMatterNo = ContactNo
        };
        createContact.ShowDialog();
      }

      private void cmiRemoveRelation_Click(object sender, RoutedEventArgs e) {
        NAVService nav = new NAVService();

        // Each selected relation is deleted on its own. A failure shows message 044 for that item
        // and the loop goes on with the rest. The list is reloaded once, after all deletions.
        foreach (ContactRelations selectedItem in MyRelations.dgRelations.SelectedItems) {
          OperationResult result = nav.DeleteRelation(selectedItem.RelationNo);
          if (!result.Succes) {
              MessageBox.Show(result.MessageList.First(), "Message ID:044 " + Cyvanor.Pritenia.Outlook.AddIn.Language.Language.msg_information_caption,MessageBoxButton.OK,MessageBoxImage.Asterisk);
          }
        }
        GetRelationContent(ContactNo, CompanyNo, ContactType);
      }

      private void btnNewParty_Click(object sender, RoutedEventArgs e) {
        // This does the same as cmiAddRelation_Click: a new party window tied only to the current
        // matter.
        PopOutWindows.PartCreation createContact = new PopOutWindows.PartCreation {
          //gives the PartCreation the info it needs if it is a matter relation
          CurrentMatterNo = ContactNo
        };
        createContact.ShowDialog();
      }
      #endregion
      #region Time Registration
      /// <summary>
      ///   Opens the time reg pane for the selected matter 
      /// </summary>
      /// <param name="sender"></param>
      /// <param name="e"></param>
      private void cmiLatestMattersTimeReg_Click(object sender, RoutedEventArgs e) {
        // This follows the same search and start flow as the documents shortcut, but with _showTab
        // "AddAppointment" so the time registration pane is the one shown.
        LastMatters mat = (LastMatters)LatestMatters.SelectedItem;
        if (mat != null) {
          var nav = new NAVService();
          var result = nav.SearchMatter(mat.MatterNo, false, PriteniaSetupRepository.PriteniaSetup.JobContactType, PriteniaSetupRepository.PriteniaSetup.ArchivedJobContactType);
          _currentSelectedSearchItem = result[0];
          _showTab = "AddAppointment";
          bgwLoadPanes.RunWorkerAsync();
        } else
          SetContactInfoExpanderHeader("", new object());
      }

      /// <summary>
      ///   Opens the time reg pane for the selected matter on Ctrl+T
      /// </summary>
      /// <param name="sender"></param>
      /// <param name="e"></param>
      private void LatestMatters_KeyUp(object sender, KeyEventArgs e) {
        // The modifiers must be exactly Control, so Ctrl+T opens time registration while
        // Ctrl+Shift+T or Alt+Ctrl+T is ignored.
        if (e.Key == Key.T && Keyboard.Modifiers == (ModifierKeys.Control)) {
          LastMatters mat = (LastMatters)LatestMatters.SelectedItem;
          if (mat != null) {
            var nav = new NAVService();
            var result = nav.SearchMatter(mat.MatterNo, false, PriteniaSetupRepository.PriteniaSetup.JobContactType, PriteniaSetupRepository.PriteniaSetup.ArchivedJobContactType);
            _currentSelectedSearchItem = result[0];
            _showTab = "AddAppointment";
            bgwLoadPanes.RunWorkerAsync();
          } else
            SetContactInfoExpanderHeader("", new object());
        }
      }

      /// <summary>
      ///   Opens the time reg pane for the selected matter on Ctrl+T
      /// </summary>
      /// <param name="sender"></param>
      /// <param name="e"></param>
      private void MyMatters_KeyUp(object sender, KeyEventArgs e) {
        // This is the same Ctrl+T rule as LatestMatters_KeyUp, but for the MyMatters list and its
        // MyMatter items.
        if (e.Key == Key.T && Keyboard.Modifiers == (ModifierKeys.Control)) {
          MyMatter mat = (MyMatter)MyMatters.SelectedItem;
          if (mat != null) {
            var nav = new NAVService();
            var result = nav.SearchMatter(mat.MatterNo, false, PriteniaSetupRepository.PriteniaSetup.JobContactType, PriteniaSetupRepository.PriteniaSetup.ArchivedJobContactType);
            _currentSelectedSearchItem = result[0];
            _showTab = "AddAppointment";
            bgwLoadPanes.RunWorkerAsync();
          } else
            SetContactInfoExpanderHeader("", new object());
        }
      }

      /// <summary>
      ///   Opens the time reg pane for the selected matter
      /// </summary>
      /// <param name="sender"></param>
      /// <param name="e"></param>
      private void cmiMyMattersTimeReg_Click(object sender, RoutedEventArgs e) {
        // This is the menu equivalent of Ctrl+T in MyMatters_KeyUp, with the same search, _showTab
        // "AddAppointment" and worker start.
        MyMatter mat = (MyMatter)MyMatters.SelectedItem;
        if (mat != null) {
          var nav = new NAVService();
          var result = nav.SearchMatter(mat.MatterNo, false, PriteniaSetupRepository.PriteniaSetup.JobContactType, PriteniaSetupRepository.PriteniaSetup.ArchivedJobContactType);
          _currentSelectedSearchItem = result[0];
          _showTab = "AddAppointment";
          bgwLoadPanes.RunWorkerAsync();
        } else
          SetContactInfoExpanderHeader("", new object());
      }
      #endregion
      #endregion Private Methods
    #endregion Methods 
  }
}

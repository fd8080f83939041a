/*
 * Fills the lists, grids and labels of the Main control's tabs with data from NAVService: tasks,
 * daily timesheet minutes, interaction templates, contact folders, journalize folders, document
 * signers, salespersons, time dimension values and employees. Most methods first check whether
 * they run on the control's dispatcher thread and, if not, post themselves back to it. The void
 * methods use BeginInvoke without waiting, while the Task methods await InvokeAsync twice so
 * callers wait until the inner load has finished. Several methods read shared state of the
 * control, such as ContactNo, _contactItem, showAllTemplates and the stored task sort column and
 * direction. A timer tick keeps the queue-loading and journalization-error strips in step with the
 * add-in's queue state.
 */
using Cyvanor.Pritenia.Outlook.AddIn.Language;
using Cyvanor.Pritenia.Outlook.AddIn.Repository;
using Cyvanor.Pritenia.Outlook.AddIn.UI.MainParts;
using Cyvanor.Pritenia.Outlook.AddIn.Utilities;
using Cyvanor.Pritenia.Outlook.AddIn.Utilities.Journalization;
using Cyvanor.Pritenia.Outlook.Service;
using Cyvanor.Pritenia.Outlook.Service.Factory;
using Cyvanor.Pritenia.Shared.Data.Helpers;
using Cyvanor.Pritenia.Shared.Data.Model;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;
using Telerik.Windows.Controls;
using DataHelpers = Cyvanor.Pritenia.Shared.Data.Helpers.Helpers;

namespace Cyvanor.Pritenia.Outlook.AddIn.UI
{
  public partial class Main : System.Windows.Controls.UserControl
  {
    /// <summary>
    /// Off the grid's dispatcher thread, the method posts itself with the same two arguments and
    /// returns at once, so the grid is filled later on the UI thread.
    /// </summary>
    private void UpdateTodoUI(ToDo[] content, object dummy)
    {
      if (!MyTasks.dgTasks.Dispatcher.CheckAccess())
      {
        MyTasks.dgTasks.Dispatcher.BeginInvoke(new UpdateTodoUIDelegate(UpdateTodoUI), new object[] { content, dummy });
      }
      else
      {
        // A null or empty array is bound as it is; otherwise tasks are ordered by ascending Date,
        // and OrderBy keeps the service order for equal dates.
        if (content != null && content.Count() > 0)
        {
          content = content
                    .OrderBy(i => i.Date)
                    .ToArray();
        }

        MyTasks.dgTasks.ItemsSource = content;
        MyTasks.dpTaskDate.SelectedDate = DateTime.Now;

        // Sets the stored sort direction on the column whose SortMemberPath matches the stored
        // path, provided a direction was stored.
        if (!String.IsNullOrEmpty(tasksSortMemberPath))
        {
          foreach (var column in MyTasks.dgTasks.Columns)
          {
            if (column.SortMemberPath == tasksSortMemberPath && tasksSortDirection != null)
              column.SortDirection = tasksSortDirection;
          }
        }
      }
    }

    /// <summary>
    /// Reads a pair of counts for the current short user id, where Item1 is the total minutes and
    /// Item2 the chargeable minutes, and hands them to UpdateTimesheetDailyMinutes, which moves the
    /// label update onto the UI thread.
    /// </summary>
    public async Task GetDailyMinutes()
    {
      var navService = new NAVService();

      try
      {
        int totalMinutes = 0;
        int chargeableMinutes = 0;

        var dailyMinutes = await navService.GetDailyMinutesAsync(navService.ShortUserId);
        totalMinutes = dailyMinutes.Item1;
        chargeableMinutes = dailyMinutes.Item2;

        UpdateTimesheetDailyMinutes(totalMinutes, chargeableMinutes, new object());
      }
      catch (Exception exc)
      {
        // An error whose message contains this text ends the call silently, with no message box
        // and no tracking; any other error is shown under ID 057 and tracked.
        if (exc.Message.Contains("Item has already been added."))
          return;

        System.Windows.Forms.MessageBox.Show(exc.Message, "Message ID:057 " + Cyvanor.Pritenia.Outlook.AddIn.Language.Language.msg_error_caption);
        DataHelpers.TrackEvent("Error 057", exc.Message);
      }
    }

    /// <summary>
    /// Uses the total-minutes label's dispatcher to decide whether to re-post; both labels are then
    /// set on that thread as plain integer text.
    /// </summary>
    public void UpdateTimesheetDailyMinutes(int totalMinutes, int chargeableMinutes, object dummy)
    {
      if (!TimeRegistration.lblTotalMinutes.Dispatcher.CheckAccess())
      {
        TimeRegistration.lblTotalMinutes.Dispatcher.BeginInvoke(new UpdateTimesheetDailyMinutesDelegate(UpdateTimesheetDailyMinutes), new object[] { totalMinutes, chargeableMinutes, dummy });
      }
      else
      {
        TimeRegistration.lblTotalMinutes.Content = totalMinutes.ToString();
        TimeRegistration.lblChargeableMinutes.Content = chargeableMinutes.ToString();
      }
    }

    private async Task GetInteractionTemplate()
    {
      var pictureHelper = new PictureHelper();

      // Off the UI thread the load is re-posted to the dispatcher and awaited to its end.
      if (!NewInteraction.cbInteractionType.Dispatcher.CheckAccess())
        await await NewInteraction.cbInteractionType.Dispatcher.InvokeAsync(new Func<Task>(GetInteractionTemplate));
      else
      {
        try
        {
          ObservableCollection<DocumentTemplate> templates = new ObservableCollection<DocumentTemplate>();

          String minText = string.Empty;
          String hourText = string.Empty;
          int hourInt, minInt;

          string imageText = string.Empty;

          var navService = new NAVService();

          // showAllTemplates selects the query: a null filter with the flags false and true, or
          // the current contact's MergeGroupFilter with the flags true and false. Both branches
          // map results the same way.
          if (showAllTemplates)
          {
            var templateResult = await navService.GetInteractionTemplateAsync(null, false, true);

            foreach (var template in templateResult)
            {
              // DefaultTime holds fractional hours and is split into whole hours and minutes,
              // truncating toward zero. For example, 1.75 gives 1 and 45, shown as "1" and "45",
              // while 0.5 gives 0 and 30, shown as "" and "30" because zero parts become empty
              // strings.
              hourInt = (int)template.DefaultTime;
              minInt = (int)((template.DefaultTime - hourInt) * 60);

              hourText = hourInt != 0 ? hourInt.ToString() : string.Empty;

              minText = minInt != 0 ? minInt.ToString() : string.Empty;

              // The icon URI comes from the resource file name for the template's file type, and
              // the file type's name is kept as the image text.
              String image = pictureHelper.GetResourceUriFromName(Utilities.Utilities.GetResourceFileNameForFileType(template.FileType), null);
              imageText = template.FileType.ToString();

              DocumentTemplate t = new DocumentTemplate(template.Code, hourText, minText, template.DmDescription, image, imageText, template.DefaultFolder);

              templates.Add(t);
            }
          }
          else
          {
            var templateResult = await navService.GetInteractionTemplateAsync(_contactItem.MergeGroupFilter, true, false);

            foreach (var template in templateResult)
            {
              hourInt = (int)template.DefaultTime;
              minInt = (int)((template.DefaultTime - hourInt) * 60);

              hourText = hourInt != 0 ? hourInt.ToString() : string.Empty;

              minText = minInt != 0 ? minInt.ToString() : string.Empty;

              String image = pictureHelper.GetResourceUriFromName(Utilities.Utilities.GetResourceFileNameForFileType(template.FileType), null);
              imageText = template.FileType.ToString();

              DocumentTemplate t = new DocumentTemplate(template.Code, hourText, minText, template.DmDescription, image, imageText, template.DefaultFolder);

              templates.Add(t);
            }
          }

          // Both combo boxes receive the same collection instance, so they show identical items.
          this.NewInteraction.cbInteractionType.ItemsSource = templates;
          this.NewInteraction.cbInteractionTypeAll.ItemsSource = templates;
        }
        catch (Exception ex)
        {
          DataHelpers.TrackEvent("Error 058", ex.Message);
          System.Windows.Forms.MessageBox.Show(ex.Message, "Message ID:058 " + Cyvanor.Pritenia.Outlook.AddIn.Language.Language.msg_error_caption);
        }
      }
    }

    /// <summary>
    /// Synchronous variant: the service calls run on the UI thread, and the re-post through
    /// BeginInvoke is not awaited by the caller.
    /// </summary>
    private void GetInteractionContactFolder()
    {
      if (!NewInteraction.cbFolder.Dispatcher.CheckAccess())
        NewInteraction.cbFolder.Dispatcher.BeginInvoke(new SimpleDelegate(GetInteractionContactFolder));
      else
      {
        var navService = new NAVService();

        this.NewInteraction.cbFolder.DisplayMemberPath = "Name";
        this.NewInteraction.cbFolder.SelectedValuePath = "Name";

        // This folder array is replaced whenever the contact has top-level entries (Indentation
        // 0); otherwise it is what gets listed.
        var result = navService.GetContactFolder(ContactNo);

        this.NewInteraction.cbFolder.SelectedValue = PriteniaOutlookSetupRepository.PriteniaOutlookSetup.DefaultDocCreationFolder;


        // Where is deferred, so each Count() call and the foreach loop re-run the filter over the
        // returned entries.
        IEnumerable<ContactEntry> folderNamesList = navService.GetContactEntries(ContactNo).Where(x => x.Indentation == 0);

        if (folderNamesList != null && folderNamesList.Count() > 0)
        {
          ContactFolder[] entryFolders = new ContactFolder[folderNamesList.Count()];

          int i = 0;

          foreach (var ce in folderNamesList)
          {
            ContactFolder cf = new ContactFolder();

            cf.Name = ce.FolderName;
            cf.ContactNo = ce.ContactNo;

            entryFolders[i] = cf;
            i++;
          }

          result = entryFolders;
        }

        if (result != null)
        {
          // Appending "/" to the key makes a parent's key a prefix of its children's keys, so
          // "Docs/" sorts ahead of "Docs/Sub/".
          result = result
                    .OrderBy(i => i.Name + "/")
                    .ToArray();
        }


        // count tracks retries. Adding the items is tried up to four times with a two-second pause
        // between tries, and after the fourth failure the exception is thrown to the caller.
        int count = 0;

        while (true)
        {
          try
          {
            foreach (var folder in result ?? new ContactFolder[0])
            {
              this.NewInteraction.cbFolder.Items.Add(folder);
            }

            break;
          }
          catch (Exception ex)
          {
            if (count < 3)
            {
              count++;
              System.Threading.Thread.Sleep(2000);
              continue;
            }
            else
              throw ex;
          }
        }

        // If the default folder set earlier did not match any added item, the first folder is
        // selected.
        if (this.NewInteraction.cbFolder.SelectedValue == null && this.NewInteraction.cbFolder.Items != null && this.NewInteraction.cbFolder.Items.Count > 0)
          this.NewInteraction.cbFolder.SelectedIndex = 0;
      }
    }

    private async Task GetInteractionContactFolderAsync()
    {
      if (!NewInteraction.cbFolder.Dispatcher.CheckAccess())
        await await NewInteraction.cbFolder.Dispatcher.InvokeAsync(new Func<Task>(GetInteractionContactFolderAsync));
      else
      {
        var navService = new NAVService();

        // One service call returns both the contact's folder array (Item1) and all of its folder
        // entries (Item2).
        var folderData = await navService.GetContactFolderAndEntriesAsync(ContactNo);
        var result = folderData.Item1;
        var folderNamesListAll = folderData.Item2;

        List<ContactEntry> folderNamesList = new List<ContactEntry>();

        // When subfolders are shown, the code keeps entries whose Indentation equals the number of
        // '/' in FolderName, so "Docs/Sub" with Indentation 1 is kept, and sorts them parent-first
        // with the "/" key. Otherwise only top-level entries are kept.
        if (NAVServiceRepository.NAVService.GetShowSubFolders())
        {
          folderNamesList = folderNamesListAll.Where(x => x.Indentation == x.FolderName.Count(f => f == '/')).ToList();
          folderNamesList = folderNamesList
                            .OrderBy(x => x.FolderName + "/")
                            .ToList();
        }
        else
        {
          folderNamesList = folderNamesListAll.Where(x => x.Indentation == 0).ToList();
        }

        // When no entries remain after filtering, the folder array returned by the service is
        // kept. The array is then sorted only when it is not null.
        ContactFolder[] entryFolders = new ContactFolder[folderNamesList.Count];

        if (folderNamesList.Count > 0)
        {

          int i = 0;

          foreach (var ce in folderNamesList)
          {
            ContactFolder cf = new ContactFolder();

            cf.Name = ce.FolderName;
            cf.ContactNo = ce.ContactNo;

            entryFolders[i] = cf;
            i++;
          }

          result = entryFolders;
        }

        if (result != null)
          result = result
                    .OrderBy(i => i.Name + "/")
                    .ToArray();

        // FindIndex returns -1 when no folder name equals the default folder. If result is null,
        // ToList throws, the exception is swallowed, and the index stays 0.
        int selectedItemIndex = 0;
        try
        {
          selectedItemIndex = result.ToList().FindIndex(i => i.Name == PriteniaOutlookSetupRepository.PriteniaOutlookSetup.DefaultDocCreationFolder);
        }
        catch
        { }

        if (result != null)
        {
          this.NewInteraction.cbFolder.Items.Clear();

          // In subfolder mode the items are FolderCbItem objects showing FolderDescription and
          // using FolderNameAndPath as their value. In the other mode plain name strings are added
          // and the display and value paths are left unchanged.
          if (NAVServiceRepository.NAVService.GetShowSubFolders())
          {
            this.NewInteraction.cbFolder.IsEnabled = true;
            this.NewInteraction.cbFolder.DisplayMemberPath = "FolderDescription";
            this.NewInteraction.cbFolder.SelectedValuePath = "FolderNameAndPath";
          }

          foreach (var folderName in result)
          {
            if (NAVServiceRepository.NAVService.GetShowSubFolders() == true)
            {              
              // Each '/' adds three spaces of indent before the last path segment. For example,
              // "Docs/Sub/Old" has two slashes, giving level 6 and "Old" padded to nine
              // characters; the level is stored as text.
              int folderLevel = folderName.Name.Count(f => f == '/') * 3;
              string folderDescription = folderName.Name.Split('/').Last();
              folderDescription = folderDescription.PadLeft(folderLevel + folderDescription.Length, char.Parse(" "));

              this.NewInteraction.cbFolder.Items.Add(new FolderCbItem() { FolderNameAndPath = folderName.Name, FolderDescription = folderDescription, Level = folderLevel.ToString() });
            }
            else
            {
              this.NewInteraction.cbFolder.Items.Add(folderName.Name);
            }
          }

          // If the default folder is not among the items, SelectedValue stays null and the index
          // found earlier is used; when that index is -1, nothing is selected.
          this.NewInteraction.cbFolder.SelectedValue = PriteniaOutlookSetupRepository.PriteniaOutlookSetup.DefaultDocCreationFolder;

          if (this.NewInteraction.cbFolder.SelectedValue == null && this.NewInteraction.cbFolder.Items.Count > 0)
            this.NewInteraction.cbFolder.SelectedIndex = selectedItemIndex;
        }
      } ;
    }

    /// <summary>
    /// After moving to the dispatcher, the current contact's folder is set before the panel's
    /// folder list is refreshed, both for the same ContactNo.
    /// </summary>
    private async Task GetJournalizeContactFolder()
    {
      if (!JournalizePanel.cbFolderShared.Dispatcher.CheckAccess())
        await await JournalizePanel.cbFolderShared.Dispatcher.InvokeAsync(new Func<Task>(GetJournalizeContactFolder));
      else
      {
        JournalizePanel.SetFolder(ContactNo);
        JournalizePanel.RefreshFolders(ContactNo);
      }
    }

    /// <summary>
    /// Employees are shown by full name and selected by No, starting with the Outlook user's id; if
    /// that id matches no employee, the value 0 is assigned instead.
    /// </summary>
    private async Task GetDocSigner()
    {
      var navService = new NAVService();

      if (!NewInteraction.cbDocSigner.Dispatcher.CheckAccess())
        await await NewInteraction.cbDocSigner.Dispatcher.InvokeAsync(new Func<Task>(GetDocSigner));
      else
      {
        this.NewInteraction.cbDocSigner.DisplayMemberPath = "EmpFullName";
        this.NewInteraction.cbDocSigner.SelectedValuePath = "No";
        this.NewInteraction.cbDocSigner.ItemsSource = await navService.GetEmployeesAsync();
        this.NewInteraction.cbDocSigner.SelectedValue = navService.OutlookUserId;

        if (NewInteraction.cbDocSigner.SelectedValue == null)
          NewInteraction.cbDocSigner.SelectedValue = 0;
      }
    }
    /// <summary>
    /// The same salesperson sequence bound to the combo box is also bound to the salesperson grid.
    /// </summary>
    private async Task GetSalesPerson()
    {
      var navService = new NAVService();

      if (!MyTasks.cbSalesPerson.Dispatcher.CheckAccess())
        await await MyTasks.cbSalesPerson.Dispatcher.InvokeAsync(new Func<Task>(GetSalesPerson));
      else
      {
        this.MyTasks.cbSalesPerson.DisplayMemberPath = "DmDescription";
        this.MyTasks.cbSalesPerson.SelectedValuePath = "VmCode";
        this.MyTasks.cbSalesPerson.ItemsSource = await navService.GetSalespersonsAsync();
        this.MyTasks.dgSalesPerson.ItemsSource = MyTasks.cbSalesPerson.ItemsSource;
      }
    }

    /// <summary>
    /// There is no dispatcher check here, so the method must be called on the UI thread because it
    /// sets control properties directly. The list always starts with a placeholder entry whose Code
    /// is empty.
    /// </summary>
    private void GetDimensionValue()
    {
      try
      {
        var dimensionValuesList = new List<DimensionValues>();

        dimensionValuesList.Add(new DimensionValues { Code = "", Name = Cyvanor.Pritenia.Outlook.AddIn.Language.Language.ChooseWithDots });

        var dimensionValues = NAVServiceRepository.NAVService.TimeDimensionValue();

        this.TimeRegistration.cbDimensionValue.DisplayMemberPath = "Name";
        this.TimeRegistration.cbDimensionValue.SelectedValuePath = "Code";

        var timeDimensionValue = NAVServiceRepository.NAVService.GetTimeDimensionDefault();

        // With no configured default or no dimension values, the combo box is disabled and hidden,
        // holding only the placeholder as its selection.
        if (String.IsNullOrEmpty(timeDimensionValue) || dimensionValues.Count() < 1)
        {
          this.TimeRegistration.cbDimensionValue.IsEnabled = false;
          this.TimeRegistration.cbDimensionValue.Visibility = Visibility.Hidden;
          this.TimeRegistration.cbDimensionValue.ItemsSource = dimensionValuesList;
          this.TimeRegistration.cbDimensionValue.SelectedIndex = 0;
        }
        else
        {
          this.TimeRegistration.cbDimensionValue.IsEnabled = true;
          this.TimeRegistration.cbDimensionValue.Visibility = Visibility.Visible;
          dimensionValuesList.AddRange(dimensionValues);
          this.TimeRegistration.cbDimensionValue.ItemsSource = dimensionValuesList;

          int i = 0;
          bool defaultValueExists = false;

          // i counts entries until the one whose Name equals the default, and becomes that entry's
          // index. Each entry before it except the placeholder gets a "Code: " prefix, and the
          // Contains check prevents a name from getting the prefix twice. For example, with
          // placeholder, A/"Alpha" and B/"Beta" and default "Beta", the second entry becomes "A:
          // Alpha" and index 2 is selected.
          foreach (var dv in dimensionValuesList)
          {
            if (dv.Name == timeDimensionValue)
            {
              defaultValueExists = true;
              break;
            }
            else
            {
              if (i > 0 && !dv.Name.Contains(dv.Code + ": "))
                dv.Name = dv.Code + ": " + dv.Name;
              i++;
            }
          }
          if (defaultValueExists)
          {
            this.TimeRegistration.cbDimensionValue.SelectedIndex = i;
          }
          else
            this.TimeRegistration.cbDimensionValue.SelectedIndex = 0;

        }
      }
      catch (Exception exc)
      {
        // Failures are tracked as error 524, and the full exception text, including the stack
        // trace, is shown.
        DataHelpers.TrackEvent("Error 524", exc.Message);
        MessageBox.Show(exc.ToString(), "DimensionValue error");
      }
    }
    /// <summary>
    /// Employees are shown by initials and full name and selected by Initials, starting with the
    /// short user id; the time-registration date is then set to now.
    /// </summary>
    private async Task GetResNo()
    {
      var navService = new NAVService();

      if (!TimeRegistration.cbResNo.Dispatcher.CheckAccess())
        await await TimeRegistration.cbResNo.Dispatcher.InvokeAsync(new Func<Task>(GetResNo));
      else
      {
        this.TimeRegistration.cbResNo.DisplayMemberPath = "EmpInitialsAndFullName";
        this.TimeRegistration.cbResNo.SelectedValuePath = "Initials";
        this.TimeRegistration.cbResNo.ItemsSource = await navService.GetEmployeesAsync();
        this.TimeRegistration.cbResNo.SelectedValue = navService.ShortUserId;

        if (TimeRegistration.cbResNo.SelectedValue == null)
          TimeRegistration.cbResNo.SelectedValue = 0;

        TimeRegistration.dpTimeReg.SelectedDate = DateTime.Now;
      }
    }

    /// <summary>
    /// Hidden keeps a control's layout space in WPF, so each strip also gets height 0 when hidden
    /// and 18 when shown. The loading strip shows until the queue is loaded, and after that the
    /// error strip follows whether the journalization queue reports errors.
    /// </summary>
    private void dispatcherTimer_Tick(object sender, EventArgs e)
    {
      if (ThisAddIn.QueueLoaded)
      {
        if (QueueIsLoading.Visibility == System.Windows.Visibility.Visible)
        {
          QueueIsLoading.Visibility = System.Windows.Visibility.Hidden;
          QueueIsLoading.Height = 00;
        }

        if (JournalizationQueue.Instance.Errors > 0)
        {
          if (JournalizationErrorMessage.Visibility == System.Windows.Visibility.Hidden)
          {
            JournalizationErrorMessage.Visibility = System.Windows.Visibility.Visible;
            JournalizationErrorMessage.Height = 18;
          }
        }
        else if (JournalizationErrorMessage.Visibility == System.Windows.Visibility.Visible)
        {
          JournalizationErrorMessage.Visibility = System.Windows.Visibility.Hidden;
          JournalizationErrorMessage.Height = 0;
        }
      }
      else if (QueueIsLoading.Visibility == System.Windows.Visibility.Hidden)
      {
        QueueIsLoading.Visibility = System.Windows.Visibility.Visible;
        QueueIsLoading.Height = 18;
      }
    }
  }
}

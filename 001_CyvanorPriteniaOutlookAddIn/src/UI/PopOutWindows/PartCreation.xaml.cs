/*
 * A WPF window that searches for a contact (a party), shows and edits its details and contact
 * persons, saves them through NAVServiceRepository.NAVService, and links the contact to a matter
 * with a relation type. Control flows from DoSearch to SelectSearchedPart, which fills the form
 * and loads the contact persons. Edits set the UpdatePart flag, and CreateUpdatePartyInfo then
 * creates or updates the party before saving the contact persons. btnCreateUpdateRelation_Click
 * saves whatever is still pending, picks the contact person number and then creates or updates the
 * relation. The handlers share state through currentContactObj, _currentContactPersons and
 * currentSelectedContactPerson, and the edit-mode properties must be set before the window loads.
 */
using Cyvanor.Pritenia.Outlook.AddIn.Language;
using System;
using System.ComponentModel;
using System.Data;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;
using System.Windows.Input;
using Cyvanor.Pritenia.Shared.Data.Model;
using Cyvanor.Pritenia.Outlook.Service.Factory;
using Cyvanor.Pritenia.Shared.Data.Helpers;
using Cyvanor.Pritenia.Outlook.AddIn.Repository;
using System.Collections.ObjectModel;
using Cyvanor.Pritenia.Outlook.AddIn.Utilities;
using DataHelpers = Cyvanor.Pritenia.Shared.Data.Helpers.Helpers;

namespace Cyvanor.Pritenia.Outlook.AddIn.UI.PopOutWindows
{
    /// <summary>
    /// Interaction logic for PartCreation.xaml
    /// </summary>
    public partial class PartCreation : Window
    {
        /// <summary>
        /// Records whether the selected contact already has a contact number; it is assigned in
        /// SelectSearchedPart.
        /// </summary>
        enum ContactStatus { New, Existing }
        /// <summary>
        /// The numeric value of this enum (Own 0, DataWatch 1, Employees 2) is what DoSearch passes
        /// to SearchContact as the search scope.
        /// </summary>
        enum SearchSwitch { Own, DataWatch, Employees }
        /// <summary>
        /// new SearchSwitch() yields the zero value, Own, until DoSearch reads the radio buttons.
        /// </summary>
        private SearchSwitch searchSwitch = new SearchSwitch();
        /// <summary>
        /// Backing field for currentContactObj; a null here makes the next read build a fresh blank
        /// contact.
        /// </summary>
        private ContactSearch _currentContactObj;
        /// <summary>
        /// Backing field that is passed by ref to HandleContactPersons, so the service call may
        /// replace the collection instance.
        /// </summary>
        private ObservableCollection<ContactPerson> _currentContactPersons;

        //isEdit
        public bool openInEditMode { get; set; }
        /// <summary>
        /// Window_Loaded reads openInEditMode, currentSelectedContactNo,
        /// currentSelectedContactPersonNo and currentSelectedRelationType, so the opener must set
        /// them before the window is shown.
        /// </summary>
        public string currentSelectedContactPersonNo { get; set; }
        public string currentSelectedCompanyNo { get; set; }
        public string currentSelectedRelationType { get; set; }
        public string currentSelectedContactNo { get; set; }
        /// <summary>
        /// Identifies the existing relation that UpdateContactRelation changes in edit mode.
        /// </summary>
        public int currentSelectedRelationNo { get; set; }
        /// <summary>
        /// Contact number of the chosen contact person, sent with the relation. It is an empty
        /// string after DeselectContactPerson, and holds the contact's own number after an employee
        /// search.
        /// </summary>
        private string currentSelectedContactPerson { get; set; }
        /// <summary>
        /// Kept as an object so that, after HandleContactPersons, the same person can be found
        /// again by its field values in btnCreateUpdateRelation_Click.
        /// </summary>
        private ContactPerson currentSelectedContactPersonObject { get; set; }
        private ContactStatus currentContactStatus { get; set; }

        /// <summary>
        /// Placeholder text put into the search box by the constructor.
        /// </summary>
        internal string Default_SearchBox_Text = global::Cyvanor.Pritenia.Outlook.AddIn.Language.Language.EnterTextPlusEnterForSerch;
        /// <summary>
        /// Fallback country used by CreateUpdatePartyInfo when no country is selected.
        /// </summary>
        internal string defaultCountryCode = "DK";
        internal string defaultSelectedContactPersonText = global::Cyvanor.Pritenia.Outlook.AddIn.Language.Language.defaultSelectedPersonText;
        internal string defaultSelectedContactText = global::Cyvanor.Pritenia.Outlook.AddIn.Language.Language.defaultSelectedContactText;
        internal string defaultCreateButtonText = global::Cyvanor.Pritenia.Outlook.AddIn.Language.Language.Create;
        internal string defaultUpdateButtonText = global::Cyvanor.Pritenia.Outlook.AddIn.Language.Language.SaveChanges;



        // Set default contact object if now ContactSearch type objects or NULL objects are added
        private ContactSearch currentContactObj
        {
            // Builds a blank ContactSearch on demand, stamped with the current Outlook user id. An
            // empty ContactNo on it therefore means the party has not been saved yet, which both
            // save paths test.
            get
            {
                if (_currentContactObj == null)
                {
                    //Default - create Create new            
                    _currentContactObj = new ContactSearch();
                    _currentContactObj.UserId = NAVServiceRepository.NAVService.OutlookUserId;
                }
                return _currentContactObj;

            }
            set { _currentContactObj = value; }
        }

        /// <summary>
        /// Never returns null, because the getter creates an empty collection on first read.
        /// </summary>
        public ObservableCollection<ContactPerson> currentContactPersons
        {
            get
            {
                //Default - create Create new
                if (_currentContactPersons == null)
                    _currentContactPersons = new ObservableCollection<ContactPerson>();
                return _currentContactPersons;

            }
            set { _currentContactPersons = value; }
        }

        public string CurrentMatterNo { get; set; }

        /// <summary>
        /// Company number that AddContactPerson gives new contact persons; it is only set when an
        /// existing party is selected.
        /// </summary>
        private string CurrentContachPersonCompanyNo { get; set; }
        /// <summary>
        /// Dirty flag for the party fields. Text, checkbox and country changes set it. It is
        /// cleared after a successful save and at the end of SelectSearchedPart, because filling
        /// the boxes there raises the same change events.
        /// </summary>
        private bool UpdatePart { get; set; }
        
        /// <summary>
        /// Fills both comboboxes from the service and puts the selection panel into its empty
        /// state.
        /// </summary>
        public PartCreation()
        {
            InitializeComponent();

            SearchBoxText.Text = Default_SearchBox_Text;

            // Get the country codes and binding combobox
            cbCountryCode.ItemsSource = NAVServiceRepository.NAVService.GetCountryCodes();
            // The combobox displays and selects by Code, so SelectSearchedPart can set
            // SelectedValue straight from a contact's CountryCode string.
            cbCountryCode.DisplayMemberPath = "Code";
            cbCountryCode.SelectedValuePath = "Code";

            // Get the relation types and binding combobox
            cbRelationType.ItemsSource = NAVServiceRepository.NAVService.GetRelationTypes();
            // Shows Description but uses Code as the value; that code is what the relation calls
            // receive and what edit mode matches against currentSelectedRelationType.
            cbRelationType.DisplayMemberPath = "Description";
            cbRelationType.SelectedValuePath = "Code";

            txtSelectedContactName.Text = defaultSelectedContactText;
            txtSelectedContactPersonName.Text = defaultSelectedContactPersonText;
            // Stays hidden until SelectContactPersonInGrid shows it.
            btnRemoveContactPerson.Visibility = Visibility.Collapsed;

            // Starts as Create; SelectSearchedPart switches it to the save-changes text.
            btnCreateUpdatePartyInfo.Content = defaultCreateButtonText;

        }

        private void btnSearch_Click(object sender, RoutedEventArgs e)
        {
            DoSearch();
        }

        /// <summary>
        /// Enter in the result grid selects its current item; a null item is ignored by
        /// SelectSearchedPart.
        /// </summary>
        private void SearchResult_PreviewKeyDown(object sender, KeyEventArgs e)
        {
            if (e.Key == System.Windows.Input.Key.Return)
            {
                SelectSearchedPart((ContactSearch)SearchResult.CurrentItem);
            }

        }

        private void SearchResult_PreviewMouseDoubleClick(object sender, MouseButtonEventArgs e)
        {
            SelectSearchedPart((ContactSearch)SearchResult.CurrentItem);
        }

        private void ContactSearchExpander_Expanded(object sender, RoutedEventArgs e)
        {
            // The handler runs when the search expander opens, so IsExpanded is true and the two
            // other sections collapse.
            PartyInformation.IsExpanded = !ContactSearchExpander.IsExpanded;
            RelationExpander.IsExpanded = !ContactSearchExpander.IsExpanded;
        }

        private void Window_Loaded(object sender, RoutedEventArgs e)
        {

            // Cleared here so the form starts out unchanged.
            UpdatePart = false;

            // Edit mode hides searching and loads the contact named by currentSelectedContactNo,
            // with its contact person and relation type.
            if (openInEditMode)
            {
                //Openeded in edit mode

                Title = global::Cyvanor.Pritenia.Outlook.AddIn.Language.Language.PartCreation_Ttile;

                btnCreateUpdateRelation.Content = global::Cyvanor.Pritenia.Outlook.AddIn.Language.Language.RefreshRelationship;
                SearchResultPanel.Visibility = Visibility.Collapsed;
                SearchPanel.Visibility = Visibility.Collapsed;

                PartyInformation.IsExpanded = true;
                RelationExpander.IsExpanded = true;

                //Setting searched contact object
                var c = NAVServiceRepository.NAVService.GetContactSearch(currentSelectedContactNo);
                // If the lookup returns null, SelectSearchedPart does nothing, and the assignment
                // below stores null, so currentContactObj falls back to a new blank contact.
                SelectSearchedPart(c);
                currentContactObj = c;

                if (!string.IsNullOrEmpty(currentSelectedContactPersonNo))
                {
                    // Searches the persons just loaded by SelectSearchedPart; no match gives null,
                    // which SelectContactPersonInGrid ignores.
                    var contactPerson = currentContactPersons.FirstOrDefault(o => o.ContactNo == currentSelectedContactPersonNo);

                    SelectContactPersonInGrid(contactPerson);
                }

                if (!string.IsNullOrEmpty(currentSelectedRelationType))
                {

                    // Matched against Code because SelectedValuePath is Code.
                    cbRelationType.SelectedValue = currentSelectedRelationType;
                }

            }
            else
            {
                // Opened in New Mode
                if (CurrentMatterNo != null)
                {

                    // The relation section is only shown when a matter number was supplied.
                    RelationExpander.Visibility = Visibility.Visible;
                }
                else
                {
                    // Hidden keeps the section's layout space, whereas Collapsed would remove it.
                    RelationExpander.Visibility = Visibility.Hidden;
                }

            }

        }

        /// <summary>
        /// Copies the form into the current contact, then creates the party when it has no
        /// ContactNo or updates it when UpdatePart is set. It then saves the contact persons and
        /// reloads them from the service.
        /// </summary>
        private void CreateUpdatePartyInfo()
        {
            var c = currentContactObj;

            c.ContactName = txtContactName.Text;
            // The company name is always written as empty.
            c.CompanyName = "";
            c.Address = txtAddress.Text;
            c.Address2 = txtAddress2.Text;
            c.PostCode = txtPostCode.Text;
            c.City = txtCity.Text;

            // SelectedItem is cast to CountriesRegions, the item type that GetCountryCodes
            // supplies; with nothing selected the country becomes DK.
            if (cbCountryCode.SelectedItem != null)
            {
                var countryCode = (CountriesRegions)cbCountryCode.SelectedItem;
                c.CountryCode = countryCode.Code;
            }
            else
            {
                c.CountryCode = defaultCountryCode;
            }


            c.Email = txtEmail.Text;
            c.PhoneNo = txtTelephoneNo.Text;
            c.CivilRegistrationNo = txtSSNo.Text;
            c.VatNo = txtVATNo.Text;
            c.DataWatch = chbDataWatch.IsChecked.Value;

            string errorMessageBuilder = "";
            bool updateCheck = false;

            // The single | evaluates both sides. For example, with UpdatePart false and ContactNo
            // "C001" the party save is skipped and only the contact persons are handled, while a
            // contact with an empty ContactNo is always created.
            if ((UpdatePart | (string.IsNullOrEmpty(c.ContactNo))))
            {
                //Create party records

                if (string.IsNullOrEmpty(c.ContactNo))
                {
                    // c goes by ref so the service can hand back the saved contact with its new
                    // ContactNo. On failure the method ends before any contact person is saved.
                    if (!NAVServiceRepository.NAVService.CreatePartyInformation(ref c, out errorMessageBuilder))
                    {
                        MessageBox.Show(global::Cyvanor.Pritenia.Outlook.AddIn.Language.Language.partCreation_ErrorMessage5, "Message ID:393 " + global::Cyvanor.Pritenia.Outlook.AddIn.Language.Language.Fail, MessageBoxButton.OK, MessageBoxImage.Error);
                        return;
                    }
                    else
                    {
                        MessageBox.Show(global::Cyvanor.Pritenia.Outlook.AddIn.Language.Language.partCreation_ErrorMessage1, global::Cyvanor.Pritenia.Outlook.AddIn.Language.Language.Part, MessageBoxButton.OK, MessageBoxImage.Information);

                        UpdatePart = false;

                        // Stores the returned object so the steps below use the new ContactNo.
                        currentContactObj = c;
                        txtSelectedContactName.Text = currentContactObj.ContactName;
                        
                    }

                }
                else
                {
                    // The update is keyed by the contact's LineNo.
                    if (NAVServiceRepository.NAVService.UpdatePartyInformation(c, c.LineNo, out errorMessageBuilder))
                    {
                        MessageBox.Show(global::Cyvanor.Pritenia.Outlook.AddIn.Language.Language.PartCreation_ErrorMessage2, global::Cyvanor.Pritenia.Outlook.AddIn.Language.Language.Part, MessageBoxButton.OK, MessageBoxImage.Information);
                        UpdatePart = false;
                    }
                    else
                    {
                        // A failed update is reported, but the method still goes on to save the
                        // contact persons.
                        MessageBox.Show(errorMessageBuilder, global::Cyvanor.Pritenia.Outlook.AddIn.Language.Language.Fail, MessageBoxButton.OK, MessageBoxImage.Error);
                    }
                }
            }

            //Setting current company no to all in current Contact 
            if (_currentContactPersons != null)
            {
                // Persons added before the party existed have no CompanyNo (see AddContactPerson),
                // so they get the party's contact number here; persons that already have one are
                // left as they are.
                foreach (ContactPerson contactPerson in _currentContactPersons)
                {

                    if (string.IsNullOrEmpty(contactPerson.CompanyNo))
                        contactPerson.CompanyNo = currentContactObj.ContactNo;
                }
            }

            //Create Record Contact Person(s)
            if (!NAVServiceRepository.NAVService.HandleContactPersons(ref _currentContactPersons, out updateCheck, out errorMessageBuilder))
            {
                // HandleContactPersons reports through updateCheck whether anything was written.
                // On failure the method returns before the grid is reloaded.
                MessageBox.Show(errorMessageBuilder, "Message ID:095 " + global::Cyvanor.Pritenia.Outlook.AddIn.Language.Language.Fail, MessageBoxButton.OK, MessageBoxImage.Error);
                return;
            }

            // The & evaluates both sides, and the message appears only when the service reported a
            // change.
            if ((_currentContactPersons != null) & updateCheck)
            {

                MessageBox.Show(global::Cyvanor.Pritenia.Outlook.AddIn.Language.Language.PartCreation_ErrorMessage3, "Message ID:096 " + global::Cyvanor.Pritenia.Outlook.AddIn.Language.Language.ContactPerson, MessageBoxButton.OK, MessageBoxImage.Information);
            }

            // Update the contact list
            GetContactPersons(currentContactObj.ContactNo);

        }

        private void btnCreateUpdatePartyInfo_Click(object sender, RoutedEventArgs e)
        {
            CreateUpdatePartyInfo();
        }

        private void ContactPersons_PreviewKeyDown(object sender, KeyEventArgs e)
        {
            // Only Ctrl+N (add) and Ctrl+Delete (delete) are handled; other keys pass on to the
            // grid.
            if (e.KeyboardDevice.Modifiers == ModifierKeys.Control)
            {

                switch (e.Key)
                {

                    // Add a contact person
                    case System.Windows.Input.Key.N:
                        AddContactPerson();
                        break;

                    //Delete Contact
                    case System.Windows.Input.Key.Delete:
                        DeleteContactPerson();
                        break;
                }
            }

        }

        private void ContactPersons_PreviewMouseDoubleClick(object sender, MouseButtonEventArgs e)
        {

            // SelectedItem is null when nothing is selected, and SelectContactPersonInGrid returns
            // early in that case.
            var c = (ContactPerson)ContactPersons.SelectedItem;
            SelectContactPersonInGrid(c);

        }

        /// <summary>
        /// Records the person that the next relation will use and shows its name next to the party
        /// name.
        /// </summary>
        private void SelectContactPersonInGrid(ContactPerson contactPerson)
        {
            if (contactPerson == null) return;

            currentSelectedContactPersonObject = contactPerson;
            currentSelectedContactPerson = contactPerson.ContactNo;

            txtSelectedContactPersonName.Text = contactPerson.Name;
            txtSelectedContactName.Text = currentContactObj.ContactName;

            btnRemoveContactPerson.Visibility = Visibility.Visible;

        }

        /// <summary>
        /// Checks that a relation type is chosen and makes sure the party and its contact persons
        /// are saved. It then settles which contact person number to send, creates or updates the
        /// relation, and finally clears the selected person.
        /// </summary>
        private void btnCreateUpdateRelation_Click(object sender, RoutedEventArgs e)
        {
            string result = "";
            bool updateCheck = false;

            // The relation type is required; the user is sent back to the combobox without
            // anything being saved.
            if (cbRelationType.SelectedValue == null || string.IsNullOrEmpty(cbRelationType.SelectedValue.ToString()))
            {
                MessageBox.Show(global::Cyvanor.Pritenia.Outlook.AddIn.Language.Language.PartCreation_ErrorMessage4, "Message ID:097 " + global::Cyvanor.Pritenia.Outlook.AddIn.Language.Language.msg_information_caption, MessageBoxButton.OK, MessageBoxImage.Information);
                cbRelationType.Focus();
                return;
            }

            // For a new party, CreateUpdatePartyInfo also saves the contact persons. If ContactNo
            // is still empty afterwards, the creation failed and no relation is attempted.
            if (string.IsNullOrEmpty(currentContactObj.ContactNo))
            {
                // Create records if new.                
                CreateUpdatePartyInfo();
                if (string.IsNullOrEmpty(currentContactObj.ContactNo))
                    return;

            }
            else
            {
                //Create or update ContactPersons      
                try
                {
                    //Create Record Contact Person(s)
                    if (NAVServiceRepository.NAVService.HandleContactPersons(ref _currentContactPersons, out updateCheck, out result))
                    {

                        // Select the contact person that was modified
                        try
                        {
                            // Any exception here, including First finding no match or no selected
                            // person, lands in the catch below, which falls back to the party's
                            // own contact number.
                            var p = currentContactPersons.Where(o => o.ContactNo == currentSelectedContactPersonObject.ContactNo).First();
                            SelectContactPersonInGrid(p);

                            if (currentSelectedContactPersonObject != null)
                            {
                                // Matches on Name, Name2, Address and Email rather than on the
                                // number, so a person whose number was only assigned by the save
                                // can still be found; the & operators evaluate every comparison.
                                currentSelectedContactPerson = _currentContactPersons.Where(o => o.Name == currentSelectedContactPersonObject.Name &
                                                                                                 o.Name2 == currentSelectedContactPersonObject.Name2 &
                                                                                                 o.Address == currentSelectedContactPersonObject.Address &
                                                                                                 o.Email == currentSelectedContactPersonObject.Email).First().ContactNo;

                            }
                        }
                        catch
                        {
                            currentSelectedContactPerson = currentContactObj.ContactNo;
                        }

                    }
                    else
                    {
                        MessageBox.Show(result, "Message ID:098 " + global::Cyvanor.Pritenia.Outlook.AddIn.Language.Language.Fail, MessageBoxButton.OK, MessageBoxImage.Error);
                    }
                }
                catch (Exception ex)
                {
                    // The exception is both tracked and logged before the user sees the failure.
                    DataHelpers.TrackEvent("Error 099", ex.Message);
                    Logging.Error(ex.Message + ex.StackTrace);

                    // result holds whatever the service wrote before the exception, or the initial
                    // empty string.
                    MessageBox.Show(result, "Message ID:099 " + global::Cyvanor.Pritenia.Outlook.AddIn.Language.Language.Fail, MessageBoxButton.OK, MessageBoxImage.Error);
                    return;
                }
            }

            // updated
            if (currentSelectedContactPersonObject != null)
            {
                // With one person, that person is used. With several, the first with the same Name
                // is used. With none, the earlier value stays.
                if (_currentContactPersons.Count() == 1)
                {
                    currentSelectedContactPerson = _currentContactPersons.First().ContactNo;
                }
                //Reset the current contact person
                else if(_currentContactPersons.Count() > 1)
                {
                    currentSelectedContactPerson = _currentContactPersons.Where(o => o.Name == currentSelectedContactPersonObject.Name).First().ContactNo;
                }
            }

            //Create Relation
            try
            {
                // Edit mode updates the relation identified by currentSelectedRelationNo and
                // closes the window. New mode creates a relation and keeps the window open for
                // another one.
                if (openInEditMode)
                {
                    // Update relation

                    if (NAVServiceRepository.NAVService.UpdateContactRelation(CurrentMatterNo, currentContactObj.CompanyNo, currentSelectedContactPerson, cbRelationType.SelectedValue.ToString(), currentSelectedRelationNo, out result))
                    {
                        // Refreshes the main view's relation list using the main object's own
                        // current contact values.
                        MainObjectHub.Main.GetRelationContent(MainObjectHub.Main.ContactNo, MainObjectHub.Main.CompanyNo, MainObjectHub.Main.ContactType);
                        this.Close();
                    }
                    else
                    {
                        MessageBox.Show(result, "Message ID:100 " + global::Cyvanor.Pritenia.Outlook.AddIn.Language.Language.Fail, MessageBoxButton.OK, MessageBoxImage.Error);
                        return;
                    }

                }
                else
                {
                    // Create relation                

                    if (NAVServiceRepository.NAVService.CreateContactRelation(CurrentMatterNo, currentContactObj.ContactNo, currentSelectedContactPerson, cbRelationType.SelectedValue.ToString(), out result))
                    {
                        MainObjectHub.Main.GetRelationContent(MainObjectHub.Main.ContactNo, MainObjectHub.Main.CompanyNo, MainObjectHub.Main.ContactType);

                        // Clears the person selection and relation type so the next relation
                        // starts empty.
                        ContactPersons.UnselectAll();
                        cbRelationType.SelectedIndex = -1;
                    }
                    else
                    {
                        MessageBox.Show(result, "Message ID:100 " + global::Cyvanor.Pritenia.Outlook.AddIn.Language.Language.Fail, MessageBoxButton.OK, MessageBoxImage.Error);
                        return;
                    }
                }

            }
            catch (Exception ex)
            {

                DataHelpers.TrackEvent("Error 100", ex.Message);
                Logging.Error(ex.Message + ex.StackTrace);

                MessageBox.Show(result, "Message ID:100 " + global::Cyvanor.Pritenia.Outlook.AddIn.Language.Language.Fail, MessageBoxButton.OK, MessageBoxImage.Error);
                return;
            }

            // Reached only after a successful create; in edit mode the window has already been
            // closed.
            DeselectContactPerson();

        }


        private void cmiRemoveRelation_Click(object sender, RoutedEventArgs e)
        {
            DeleteContactPerson();
        }

        private void cmiAddContactPerson_Click(object sender, RoutedEventArgs e)
        {
            AddContactPerson();
        }


        /// <summary>
        /// Compares the committed text with the value captured in ContactPersons_BeginningEdit.
        /// Only rows that are not New are flagged Altered, because new rows already carry the New
        /// mark. The cast assumes the editing element is a TextBox.
        /// </summary>
        private void ContactPersons_CellEditEnding(object sender, DataGridCellEditEndingEventArgs e)
        {

            var editedTextBox = (TextBox)e.EditingElement;
            var newValue = editedTextBox.Text;

            if (newValue != _origCellValue)
            {
                var contactPerson = (ContactPerson)e.Row.DataContext;

                if (!contactPerson.New)
                    contactPerson.Altered = true;
            }
            
            // Reset so the next edit starts from a freshly captured value.
            _origCellValue = "";
        }

        private void txtSearch_PreviewKeyDown(object sender, KeyEventArgs e)
        {
            if (e.Key == System.Windows.Input.Key.Return)
            {
                DoSearch();
            }
        }

        /// <summary>
        /// Reads the scope from the radio buttons; if several were checked the last one tested
        /// wins. The search then runs, and the result expander opens only when something was found.
        /// </summary>
        private void DoSearch()
        {

            if (rbtnOwn.IsChecked.Value)
            {
                searchSwitch = SearchSwitch.Own;
                txtSelectedContactName.Text = defaultSelectedContactPersonText;
            }


            if (rbtnDatavagt.IsChecked.Value)
            {
                searchSwitch = SearchSwitch.DataWatch;
                txtSelectedContactName.Text = defaultSelectedContactPersonText;
            }

            if (rbtnEmployees.IsChecked.Value)
            {
                searchSwitch = SearchSwitch.Employees;
                txtSelectedContactName.Text = defaultSelectedContactPersonText;
            }

            // The enum is sent as its integer value.
            var searchResult = NAVServiceRepository.NAVService.SearchContact(txtSearch.Text, (int)searchSwitch);

            // A null result stays null; otherwise the results are ordered with the highest
            // Emphasize values first.
            var orderedResults = searchResult == null ? null : searchResult.ToList().OrderByDescending(o => o.Emphasize).ToList();

            SearchResult.ItemsSource = orderedResults;                        

            if (searchResult != null)
            {
                // An empty result collapses the expander and shows a message, while a null result
                // collapses it silently.
                if (searchResult.Count() > 0)
                {
                    ContactSearchExpander.IsExpanded = true;
                }
                else
                {
                    ContactSearchExpander.IsExpanded = false;
                    MessageBox.Show(global::Cyvanor.Pritenia.Outlook.AddIn.Language.Language.nothingFound, "Message ID:101 " + global::Cyvanor.Pritenia.Outlook.AddIn.Language.Language.main_SearchExpander, MessageBoxButton.OK, MessageBoxImage.Information);
                }                
            }
            else
            {
                ContactSearchExpander.IsExpanded = false;
            }
        }

        /// <summary>
        /// Fills the party form from the chosen contact, makes it current and loads its contact
        /// persons when it already exists. It also adapts the layout for employee searches and
        /// leaves the form marked as unchanged.
        /// </summary>
        private void SelectSearchedPart(ContactSearch contactObj)
        {
            if (contactObj == null) return;

            txtContactName.Text = contactObj.ContactName;
            txtAddress.Text = contactObj.Address;
            txtAddress2.Text = contactObj.Address2;
            txtPostCode.Text = contactObj.PostCode;
            txtCity.Text = contactObj.City;

            // A null country leaves the combobox on its previous selection.
            if (contactObj.CountryCode != null)
            {
                cbCountryCode.SelectedValue = contactObj.CountryCode;
            }

            txtEmail.Text = contactObj.Email;
            txtTelephoneNo.Text = contactObj.PhoneNo;
            txtSSNo.Text = contactObj.CivilRegistrationNo;
            txtVATNo.Text = contactObj.VatNo;

            // Setting the current obj
            currentContactObj = contactObj;

            //Updating Panel
            txtSelectedContactName.Text = contactObj.ContactName;

            // If no contactnumber is set the current status is new
            if (string.IsNullOrEmpty(contactObj.ContactNo))
            {
                // A contact without a number has no stored persons, so the list is emptied.
                currentContactStatus = ContactStatus.New;
                currentContactPersons.Clear();
            }
            else
            {
                currentContactStatus = ContactStatus.Existing;
                // Loads the stored persons and remembers the contact number as the company number
                // for persons added later.
                GetContactPersons(contactObj.ContactNo);
                CurrentContachPersonCompanyNo = contactObj.ContactNo;

                ContactPersons.ItemsSource = currentContactPersons;
            }

            PartyInformation.IsExpanded = true;
            RelationExpander.IsExpanded = true;

            // An employee search hides the contact persons, and the employee's own contact number
            // becomes the relation's person.
            if (rbtnEmployees.IsChecked.Value)
            {
                spContactPersons.Visibility = Visibility.Collapsed;
                currentSelectedContactPerson = contactObj.ContactNo;

                txtSelectedContactName.Text = contactObj.ContactName;
            }
            else
            {
                spContactPersons.Visibility = Visibility.Visible;
            }

            // Collapse search expander
            ContactSearchExpander.IsExpanded = false;

            // Change after search, to update button
            btnCreateUpdatePartyInfo.Content = defaultUpdateButtonText;

            // Reset the Update Party variable to false
            UpdatePart = false;

        }

        /// <summary>
        /// Clears and refills the same collection instance, so the grid binding keeps working. Each
        /// service record is copied into a new object with New, Altered and Delete all false, so
        /// change tracking starts fresh.
        /// </summary>
        private void GetContactPersons(string contactNo)
        {
            // Clear contact list
            currentContactPersons.Clear();

            foreach (var cp in NAVServiceRepository.NAVService.GetContactPersons(contactNo))
            {
                currentContactPersons.Add(new ContactPerson
                {
                    Address = cp.Address,
                    Address2 = cp.Address2,
                    Altered = false,
                    City = cp.City,
                    CompanyNo = cp.CompanyNo,
                    ContactNo = cp.ContactNo,
                    CountryRegionCode = cp.CountryRegionCode,
                    Delete = false,
                    Email = cp.Email,
                    Id = cp.Id,
                    MobilePhoneNo = cp.MobilePhoneNo,
                    Name = cp.Name,
                    Name2 = cp.Name2,
                    New = false,
                    PhoneNo = cp.PhoneNo,
                    PostCode = cp.PostCode
                });
            }

        }

        /// <summary>
        /// Appends a new person marked New, prefilled from the party's address, phone and email,
        /// and starts editing it in the grid.
        /// </summary>
        private void AddContactPerson()
        {
            var c = new ContactPerson();
            // This is null while the party is new; CreateUpdatePartyInfo fills it in once the
            // party has a number.
            c.CompanyNo = CurrentContachPersonCompanyNo;
            c.New = true;
            c.Address = currentContactObj.Address;
            c.Address2 = currentContactObj.Address2;
            c.City = currentContactObj.City;
            c.PostCode = currentContactObj.PostCode;
            c.PhoneNo = currentContactObj.PhoneNo;
            c.MobilePhoneNo = currentContactObj.MobilePhoneNo;
            c.Email = currentContactObj.Email;

            currentContactPersons.Add(c);                        

            ContactPersons.ItemsSource = currentContactPersons;
            // Moves the current item to the new last row so BeginEdit acts on it.
            ContactPersons.Items.MoveCurrentToLast();

            ContactPersons.BeginEdit();

        }

        /// <summary>
        /// Marks the selected row with the Delete flag rather than calling the service.
        /// </summary>
        private void SetContactPersonForDeletion()
        {
            var c = (ContactPerson)ContactPersons.SelectedItem;
            c.Delete = true;
        }

        /// <summary>
        /// After a Yes answer the selected person is deleted through the service at once. A
        /// successful delete reloads the list from the service, which drops any unsaved rows.
        /// </summary>
        private void DeleteContactPerson()
        {
            
            var c = (ContactPerson)ContactPersons.SelectedItem;
            if (c == null) return;

            var result = MessageBox.Show(global::Cyvanor.Pritenia.Outlook.AddIn.Language.Language.PartCreation_DialogMessage1, "Message ID:102 " + global::Cyvanor.Pritenia.Outlook.AddIn.Language.Language.DeleteContact, MessageBoxButton.YesNo, MessageBoxImage.Question);

            if (result == MessageBoxResult.Yes)
            {

                string errorMessage = "";
                if (!NAVServiceRepository.NAVService.DeleteContactPerson(c, out errorMessage))
                {
                    MessageBox.Show(errorMessage, "Message ID:103 " + global::Cyvanor.Pritenia.Outlook.AddIn.Language.Language.ErrorDeleting, MessageBoxButton.OK, MessageBoxImage.Warning);
                }
                else
                {                
                    GetContactPersons(currentContactObj.ContactNo);
                }
            }
        }

        /// <summary>
        /// Text of the cell being edited, set in ContactPersons_BeginningEdit and compared and
        /// reset in ContactPersons_CellEditEnding.
        /// </summary>
        private String _origCellValue ="";

        // use the BeginningEdit event handler
        private void ContactPersons_BeginningEdit(object sender,
                    System.Windows.Controls.DataGridBeginningEditEventArgs e)
        {
            // Captures the cell's value before editing. For example, a Name cell holding "Anna"
            // that is edited to "Anne" later differs and flags the row Altered.
            var dg = (DataGrid)sender;

            // get the DataGridBoundColumn from current cell
            var info = dg.CurrentCell;
            // Columns that are not DataGridBoundColumn, such as template columns, are skipped, so
            // the stored value stays empty.
            var bc = info.Column as DataGridBoundColumn;

            if (bc != null)
            {
                // mock of DataContext and path to property
                var ghost = new FrameworkElement { DataContext = info.Item };
                // Binding a temporary element's Tag to the column's own binding, with the row as
                // DataContext, reads the bound value without knowing the property path.
                BindingOperations.SetBinding(ghost, FrameworkElement.TagProperty, bc.Binding);
                // A null value is stored as an empty string.
                _origCellValue = (ghost.Tag ?? "").ToString();
            }
        }


        /// <summary>
        /// Also fires when SelectSearchedPart fills the boxes, which is why that method resets the
        /// flag last.
        /// </summary>
        private void txtBox_TextChanged(object sender, TextChangedEventArgs e)
        {
            UpdatePart = true;
        }

        private void chbDataWatch_Click(object sender, RoutedEventArgs e)
        {
            UpdatePart = true;
        }

        private void cbCountryCode_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            UpdatePart = true;
        }

        /// <summary>
        /// Enter on a scope radio button runs the search immediately.
        /// </summary>
        private void rbtn_PreviewKeyDown(object sender, System.Windows.Input.KeyEventArgs e)
        {
            if (e.Key == System.Windows.Input.Key.Return)
            {
                DoSearch();
            }
        }

        private void btnRemoveContactPerson_Click(object sender, RoutedEventArgs e)
        {
            DeselectContactPerson();
        }

        /// <summary>
        /// Clears the selected person; unless the relation flow sets another value, an empty string
        /// is then sent as the contact person.
        /// </summary>
        private void DeselectContactPerson()
        {            

            //Deselect
            currentSelectedContactPersonObject = null;
            currentSelectedContactPerson = "";

            txtSelectedContactPersonName.Text = defaultSelectedContactPersonText;
            btnRemoveContactPerson.Visibility = Visibility.Collapsed;
        }
    }
}
